#version 120

// The texture in unit 0 tinted by Color. Map pieces far from the point the camera looks at
// (CameraPosition) fade: fully shown within 5000 units, down to a quarter at 20000.

uniform sampler2D MapTexture;

varying vec2 vTexCoord;
varying vec3 vWorld;

void main()
{
    float Fade = clamp(1.25 - distance(vWorld, CameraPosition) / 20000.0, 0.25, 1.0);
    gl_FragColor = texture2D(MapTexture, vTexCoord) * Color * Fade;
}
