#version 330 core
// Keeps only the pixels brighter than the threshold; the rest go black.
in vec2 vTexCoord;
uniform sampler2D uScene;
uniform float uThreshold;
out vec4 FragColor;
void main() {
    vec3 color = texture(uScene, vTexCoord).rgb;
    FragColor = max(color.r, max(color.g, color.b)) > uThreshold ? vec4(color, 1.0) : vec4(0.0, 0.0, 0.0, 1.0);
}
