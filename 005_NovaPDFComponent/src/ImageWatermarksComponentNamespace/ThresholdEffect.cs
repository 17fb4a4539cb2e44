/*
 * Applies a compiled pixel shader to an element's rendering through WPF's ShaderEffect. Each
 * dependency property below is wired to a shader register. Setting one of these properties, or
 * binding to it, pushes the new value into the shader.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    public class ThresholdEffect : ShaderEffect
    {
        public ThresholdEffect()
        {
            // This is a pack URI into this assembly's resources, so the .ps file must be present
            // as a resource at exactly that path.
            PixelShader = new PixelShader();
            PixelShader.UriSource = new System.Uri(@"/NovaPDFComponent;component/ImageWatermarksComponent/ThresholdEffect.ps", System.UriKind.RelativeOrAbsolute);
            // Change callbacks fire only when a value changes, so the default values are pushed to
            // the shader explicitly here.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(ThresholdProperty);
            UpdateShaderValue(TransparentColorProperty);
            UpdateShaderValue(EffectEnabledProperty);
            UpdateShaderValue(OpacityProperty);
        }

        /// <summary>
        /// Input is sampler register s0, the image the shader reads its pixels from.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(ThresholdEffect), 0);
        /// <summary>
        /// Threshold goes to constant register c0, TransparentColor to c1, EffectEnabled to c2 and
        /// Opacity to c3, and these indices must match the register declarations in the shader.
        /// </summary>
        public static readonly DependencyProperty ThresholdProperty = DependencyProperty.Register("Threshold", typeof(double), typeof(ThresholdEffect), new UIPropertyMetadata(0.5, PixelShaderConstantCallback(0)));
        public static readonly DependencyProperty TransparentColorProperty = DependencyProperty.Register("TransparentColor", typeof(Color), typeof(ThresholdEffect), new UIPropertyMetadata(Colors.Transparent, PixelShaderConstantCallback(1)));
        /// <summary>
        /// EffectEnabled is a double rather than a bool because shader constants are floating
        /// point; its default is 0.5.
        /// </summary>
        public static readonly DependencyProperty EffectEnabledProperty = DependencyProperty.Register("EffectEnabled", typeof(double), typeof(ThresholdEffect), new UIPropertyMetadata(0.5, PixelShaderConstantCallback(2)));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(ThresholdEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(3)));

        public Brush Input
        {
            get
            {
                return (Brush)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }

        public double Threshold
        {
            get
            {
                return (double)GetValue(ThresholdProperty);
            }
            set
            {
                SetValue(ThresholdProperty, value);
            }
        }

        public Color TransparentColor
        {
            get
            {
                return (Color)GetValue(TransparentColorProperty);
            }
            set
            {
                SetValue(TransparentColorProperty, value);
            }
        }

        public double EffectEnabled
        {
            get
            {
                return (double)GetValue(EffectEnabledProperty);
            }
            set
            {
                SetValue(EffectEnabledProperty, value);
            }
        }

        public double Opacity
        {
            get
            {
                return (double)GetValue(OpacityProperty);
            }
            set
            {
                SetValue(OpacityProperty, value);
            }
        }
    }
}
