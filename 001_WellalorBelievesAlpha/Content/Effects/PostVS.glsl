#version 120

// SceneDrawer's quad covers the whole target and carries texture coordinates 0 and 1 at its
// corners, so those give its clip-space corners directly.

uniform vec4 posFixup;

attribute vec4 vs_v0;   // position in target pixels, Z = 0
attribute vec4 vs_v2;   // texture coordinate

varying vec2 vTexCoord;

void main()
{
    gl_Position = vec4(vs_v2.x * 2.0 - 1.0, 1.0 - vs_v2.y * 2.0, vs_v0.z, 1.0);
    vTexCoord = vs_v2.xy;

    // MonoGame's step from Direct3D to OpenGL clip space.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
