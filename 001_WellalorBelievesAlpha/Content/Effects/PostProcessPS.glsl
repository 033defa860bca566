#version 120
#extension GL_ARB_shading_language_420pack : require

// Grades the scene in unit 0 and, for the transitions, blends it with the image captured before
// the transition (unit 3, already graded) by TransitionWeight, which runs 0 to 1.
// Grading: Power is a gamma-like power; Shadows, Highlights and Tone are colour balance (RGB colour,
// A intensity) for the dark parts, the bright parts and the whole image, shifting hue while keeping
// brightness; then colour * Contrast + Brightness (SceneDrawer's caller scales Contrast to fade).
// Built once per technique with one of POSTPROCESS, FADE, CROSSFADE, WIPE_L_TO_R, WIPE_R_TO_L.

layout(binding = 0) uniform sampler2D Scene;
layout(binding = 3) uniform sampler2D TransitionSource;

varying vec2 vTexCoord;

const vec3 LuminanceWeights = vec3(0.299, 0.587, 0.114);

vec3 Balance(vec3 Color, vec4 Shift, float Weight)
{
    return Color + (Shift.rgb - dot(Shift.rgb, LuminanceWeights)) * Shift.a * Weight;
}

vec3 Grade(vec3 Color)
{
    Color = pow(max(Color, 0.0), vec3(Power));
    float Luminance = dot(Color, LuminanceWeights);
    Color = Balance(Color, Shadows, 1.0 - Luminance);
    Color = Balance(Color, Highlights, Luminance);
    Color = Balance(Color, Tone, 1.0);
    return Color * Contrast + Brightness;
}

void main()
{
    vec3 Current = texture2D(Scene, vTexCoord).rgb;

#if defined(POSTPROCESS)
    // Weight 1 is the fully graded image (always the case outside a transition).
    vec3 Result = mix(Current, Grade(Current), TransitionWeight);
#else
    vec3 Before = texture2D(TransitionSource, vTexCoord).rgb;
    vec3 After = Grade(Current);
#if defined(CROSSFADE)
    vec3 Result = mix(Before, After, TransitionWeight);
#elif defined(FADE)
    // The old image fades to black by the middle, then the new one fades in.
    vec3 Result = TransitionWeight < 0.5 ? Before * (1.0 - 2.0 * TransitionWeight) : After * (2.0 * TransitionWeight - 1.0);
#else
    // The new image pushes in from one side behind a 32-pixel soft edge.
#if defined(WIPE_L_TO_R)
    float X = vTexCoord.x;
#else
    float X = 1.0 - vTexCoord.x;
#endif
    float Band = 32.0 * ScreenResolutionInverse.x;
    float Edge = TransitionWeight * (1.0 + Band);
    vec3 Result = mix(Before, After, clamp((Edge - X) / Band, 0.0, 1.0));
#endif
#endif

    gl_FragColor = vec4(Result, 1.0);
}
