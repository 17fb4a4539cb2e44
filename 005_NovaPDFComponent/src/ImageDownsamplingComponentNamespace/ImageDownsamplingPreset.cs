/*
 * Holds the settings for image downsampling in three groups: high colour (HC), indexed (I) and the
 * M group. Each group has an on/off flag, a target resolution and a DownsampleType. Like the
 * conversion preset, both constructors stamp a fixed component Guid, the copy constructor copies
 * each field from another preset of this type, and Default() resets every group to the same
 * values.
 */
using System;
using System.Linq;
using WAFramework;

namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    /// <summary>
    /// Holds preset settings for image downsampling.
    /// </summary>
    [Serializable]
    public class ImageDownsamplingPreset : Preset
    {
        /// <summary>
        /// Defaul costructor.
        /// </summary>
        public ImageDownsamplingPreset()
        {
            // Uses a different Guid from the image conversion preset, which is what marks a preset
            // as belonging to the downsampling component; the copy constructor repeats it.
            this.Component = new Guid("{0646B699-BBC0-41F3-B996-EE8B801FB2B0}");
        }

        /// <summary>
        /// Constructs an object based on another preset.
        /// </summary>
        /// <param name="fromPreset">The other preset to copy settings from.</param>
        public ImageDownsamplingPreset(Preset fromPreset)
            : base(fromPreset)
        {
            this.Component = new Guid("{0646B699-BBC0-41F3-B996-EE8B801FB2B0}");

            // A preset of another type makes the cast return null, so the first copy below throws;
            // fromPreset must be an ImageDownsamplingPreset.
            ImageDownsamplingPreset preset = fromPreset as ImageDownsamplingPreset;
            this.DownsampleHC = preset.DownsampleHC;
            this.ResolutionHC = preset.ResolutionHC;
            this.DownsampleTypeHC = preset.DownsampleTypeHC;

            this.DownsampleI = preset.DownsampleI;
            this.ResolutionI = preset.ResolutionI;
            this.DownsampleTypeI = preset.DownsampleTypeI;

            this.DownsampleM = preset.DownsampleM;
            this.ResolutionM = preset.ResolutionM;
            this.DownsampleTypeM = preset.DownsampleTypeM;
        }

        /// <summary>
        /// Default settings.
        /// </summary>
        public override void Default()
        {
            // All three groups get identical defaults: downsampling off, resolution 72 and the Box
            // method.
            this.DownsampleHC = false;
            this.ResolutionHC = 72;
            this.DownsampleTypeHC = DownsampleType.Box;

            this.DownsampleI = false;
            this.ResolutionI = 72;
            this.DownsampleTypeI = DownsampleType.Box;

            this.DownsampleM = false;
            this.ResolutionM = 72;
            this.DownsampleTypeM = DownsampleType.Box;
        }

        #region properties

        /// <summary>
        /// Plain get/set wrappers with no validation, so a zero or negative resolution is stored
        /// unchanged.
        /// </summary>
        private bool _downsampleHC;
        public bool DownsampleHC
        {
            get { return _downsampleHC; }
            set { _downsampleHC = value; }
        }

        private DownsampleType _downsampleTypeHC;
        public DownsampleType DownsampleTypeHC
        {
            get { return _downsampleTypeHC; }
            set { _downsampleTypeHC = value; }
        }

        private int _resolutionHC;
        public int ResolutionHC
        {
            get { return _resolutionHC; }
            set { _resolutionHC = value; }
        }


        private bool _downsampleI;
        public bool DownsampleI
        {
            get { return _downsampleI; }
            set { _downsampleI = value; }
        }

        private DownsampleType _downsampleTypeI;
        public DownsampleType DownsampleTypeI
        {
            get { return _downsampleTypeI; }
            set { _downsampleTypeI = value; }
        }

        private int _resolutionI;
        public int ResolutionI
        {
            get { return _resolutionI; }
            set { _resolutionI = value; }
        }


        private bool _downsampleM;
        public bool DownsampleM
        {
            get { return _downsampleM; }
            set { _downsampleM = value; }
        }

        private DownsampleType _downsampleTypeM;
        public DownsampleType DownsampleTypeM
        {
            get { return _downsampleTypeM; }
            set { _downsampleTypeM = value; }
        }

        private int _resolutionM;
        public int ResolutionM
        {
            get { return _resolutionM; }
            set { _resolutionM = value; }
        }
        #endregion
    }
}
