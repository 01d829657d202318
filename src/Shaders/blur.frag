#version 330 core
// One direction of a separable Gaussian blur, nine taps.
in vec2 vTexCoord;
uniform sampler2D uImage;
uniform vec2 uTexelSize;
uniform int uHorizontal;
out vec4 FragColor;
const float weights[5] = float[](0.227027, 0.1945946, 0.1216216, 0.054054, 0.016216);
void main() {
    vec2 step = uHorizontal == 1 ? vec2(uTexelSize.x, 0.0) : vec2(0.0, uTexelSize.y);
    vec3 color = texture(uImage, vTexCoord).rgb * weights[0];
    for (int i = 1; i < 5; i++) {
        color += texture(uImage, vTexCoord + step * i).rgb * weights[i];
        color += texture(uImage, vTexCoord - step * i).rgb * weights[i];
    }
    FragColor = vec4(color, 1.0);
}
