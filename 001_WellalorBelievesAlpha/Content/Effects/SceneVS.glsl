#version 120

// Moves world pixels to the screen the way SceneDrawer._TransformPointFromWorldToCamera does:
// translate by the camera, rotate, scale, then recentre.

uniform vec4 posFixup;

attribute vec4 vs_v0;   // position in world pixels, Z = depth
attribute vec4 vs_v1;   // colour
attribute vec4 vs_v2;   // texture coordinate

varying vec4 vColor;
varying vec2 vTexCoord;
varying vec2 vScreen;   // 0..1 across the target from its top-left corner

void main()
{
    vec2 P = vs_v0.xy - CameraPosition;
    float C = cos(CameraRotation);
    float S = sin(CameraRotation);
    P = vec2(P.x * C - P.y * S, P.x * S + P.y * C) * CameraScale;
    vScreen = P * ScreenResolutionInverse + 0.5;

    // Lights carry their -1000..1000 depth in Z; they are drawn without a depth test, so Z only
    // has to stay inside the clip range.
    gl_Position = vec4(vScreen.x * 2.0 - 1.0, 1.0 - vScreen.y * 2.0, clamp(vs_v0.z, 0.0, 1.0), 1.0);
    vColor = vs_v1;
    vTexCoord = vs_v2.xy;

    // MonoGame's step from Direct3D to OpenGL clip space: flip for render targets, pixel offset,
    // depth 0..1 to -1..1.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
