#version 120

// A spot light added to the light buffer. FXLight's cone has texture coordinate Y from 0 at the
// tip to 1 at the far end, and X at 1 on the axis falling to 1 - Y at the sides, so
// (1 - X) / Y runs 0 on the axis to 1 at the sides. The light falls off with distance by the
// hardness power (LightPositionRange.z) and fades towards the sides.

varying vec4 vColor;
varying vec2 vTexCoord;
varying vec2 vScreen;

void main()
{
    float Along = vTexCoord.y;
    float Across = Along > 0.0 ? (1.0 - vTexCoord.x) / Along : 0.0;
    float Falloff = Along < 1.0 ? pow(1.0 - Along, LightPositionRange.z) : 0.0;
    Falloff *= clamp(1.0 - Across, 0.0, 1.0);

    gl_FragColor = vec4(LightColorEnergy.rgb * LightColorEnergy.a * Falloff, 1.0);
}
