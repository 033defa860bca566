#version 120

// Copies the texture in unit 0 as it is.

uniform sampler2D Scene;

varying vec2 vTexCoord;

void main()
{
    gl_FragColor = texture2D(Scene, vTexCoord);
}
