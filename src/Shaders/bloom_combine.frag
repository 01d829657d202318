#version 330 core
// Adds the blurred glow onto the scene.
in vec2 vTexCoord;
uniform sampler2D uScene;
uniform sampler2D uBloom;
uniform float uBloomIntensity;
out vec4 FragColor;
void main() {
    FragColor = vec4(texture(uScene, vTexCoord).rgb + texture(uBloom, vTexCoord).rgb * uBloomIntensity, 1.0);
}
