#version 120
#extension GL_ARB_shading_language_420pack : require

// A sprite, tinted by its vertex colour and lit by the ambient light plus the light buffer.
// Textures are read from the units SceneDrawer binds them to (the effect lists no samplers, so
// applying it leaves GraphicsDevice.Textures alone); with no light buffer bound the unit reads black.

layout(binding = 0) uniform sampler2D SpriteTexture;
layout(binding = 2) uniform sampler2D LightBuffer;

varying vec4 vColor;
varying vec2 vTexCoord;
varying vec2 vScreen;

void main()
{
    vec4 Texel = texture2D(SpriteTexture, vTexCoord) * vColor;

    // The centre of this pixel's texel in the light buffer.
    vec2 Pixel = floor(vScreen / ScreenResolutionInverse) * ScreenResolutionInverse + HalfPixel;
    vec3 Light = AmbientLight + texture2D(LightBuffer, Pixel).rgb;

    gl_FragColor = vec4(Texel.rgb * Light, Texel.a);
}
