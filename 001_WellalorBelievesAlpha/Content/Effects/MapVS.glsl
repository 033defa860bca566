#version 120

// Places a map quad by its world matrix and the map camera's view-projection.

uniform vec4 posFixup;

attribute vec4 vs_v0;   // position
attribute vec4 vs_v1;   // texture coordinate

varying vec2 vTexCoord;
varying vec3 vWorld;

void main()
{
    vec4 World = vs_v0 * MatrixWorld;
    gl_Position = World * MatrixViewProjection;
    vWorld = World.xyz;
    vTexCoord = vs_v1.xy;

    // MonoGame's step from Direct3D to OpenGL clip space.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
