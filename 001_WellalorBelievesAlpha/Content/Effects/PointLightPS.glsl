#version 120

// A point light added to the light buffer. FXLight gives its square texture coordinates -1..1,
// so the light's edge is at distance 1; LightPositionRange.z is the hardness, the power of the
// falloff; LightColorEnergy is the colour and the energy.

varying vec4 vColor;
varying vec2 vTexCoord;
varying vec2 vScreen;

void main()
{
    float Distance = length(vTexCoord);
    float Falloff = Distance < 1.0 ? pow(1.0 - Distance, LightPositionRange.z) : 0.0;

    gl_FragColor = vec4(LightColorEnergy.rgb * LightColorEnergy.a * Falloff, 1.0);
}
