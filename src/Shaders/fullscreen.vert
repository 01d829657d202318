#version 330 core
// One triangle that covers the screen, made from gl_VertexID alone: no vertex data is bound.
out vec2 vTexCoord;
void main() {
    vTexCoord = vec2((gl_VertexID << 1) & 2, gl_VertexID & 2);
    gl_Position = vec4(vTexCoord * 2.0 - 1.0, 0.0, 1.0);
}
