// Pixel shader of the image watermark preview (ThresholdEffect.cs), ps_2_0. No HLSL compiler runs on
// the build machines, so thresholdeffect.py assembles this program into ThresholdEffect.ps by hand.
sampler2D Input : register(s0);
float Threshold : register(c0);         // colour variation, 0 to 1
float4 TransparentColor : register(c1);
float EffectEnabled : register(c2);     // 1 on, 0 off
float Opacity : register(c3);           // 0 to 1

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(Input, uv);
    // A pixel whose every channel is within the threshold of the transparent colour's turns transparent.
    float3 difference = abs(color.rgb - TransparentColor.rgb);
    if (EffectEnabled > 0.5 && max(difference.r, max(difference.g, difference.b)) <= Threshold)
        color = 0;
    return color * Opacity;
}
