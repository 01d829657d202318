#version 330 core
// Neon look: a dim body whose edges, where the surface turns away from the eye, glow brightest.
in vec3 vNormal;
in vec3 vWorld;
uniform vec3 uColor;
uniform vec3 uEye;
out vec4 FragColor;
void main() {
    float rim = 1.0 - abs(dot(normalize(vNormal), normalize(uEye - vWorld)));
    FragColor = vec4(uColor * (0.3 + 1.5 * rim * rim), 1.0);
}
