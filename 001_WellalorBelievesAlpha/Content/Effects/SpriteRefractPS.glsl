#version 120
#extension GL_ARB_shading_language_420pack : require

// A refracting sprite (cloak, colour): it shows the scene behind it (the copy in unit 1), bent by
// the sprite's red and green and tinted by Color2, as much as the sprite's alpha times Color2's.
// Drawn opaque, so where the sprite is clear it writes the scene back unchanged.

layout(binding = 0) uniform sampler2D SpriteTexture;
layout(binding = 1) uniform sampler2D SceneCopy;

varying vec4 vColor;
varying vec2 vTexCoord;
varying vec2 vScreen;

void main()
{
    vec4 Texel = texture2D(SpriteTexture, vTexCoord);
    float Amount = Texel.a * Color2.a;

    vec2 Pixel = floor(vScreen / ScreenResolutionInverse) * ScreenResolutionInverse + HalfPixel;
    vec2 Offset = (Texel.rg * 2.0 - 1.0) * Amount * 16.0 * ScreenResolutionInverse;   // up to 16 pixels

    vec3 Behind = texture2D(SceneCopy, Pixel).rgb;
    vec3 Bent = texture2D(SceneCopy, Pixel + Offset).rgb * Color2.rgb;

    gl_FragColor = vec4(mix(Behind, Bent, Amount), 1.0);
}
