using System;
using System.Linq;
using System.Windows.Data;
using WAFramework;

namespace NovaPDFComponent.ImageConversionComponentNamespace
{
    /// <summary>
    /// Lets a group of radio buttons share one integer property, with each button's
    /// ConverterParameter holding the number that button stands for.
    /// </summary>
    public class RadioBoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Checks the button when the bound int equals the parsed parameter, so with parameter
            // "2" a value of 2 gives true and 1 gives false; a non-int value or non-numeric
            // parameter throws.
            if ((int)value == int.Parse(parameter.ToString()))
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Ignores the incoming bool and writes the button's own number back, so with parameter
            // "2" the source becomes 2.
            return int.Parse(parameter.ToString());
        }
    }

    /// <summary>
    /// Holds preset settings for the image conversion component.
    /// </summary>
    [Serializable]
    public class ImageConversionPreset : Preset
    {
        /// <summary>
        /// Defaul costructor.
        /// </summary>
        public ImageConversionPreset()
        {
            // Tags the preset with the image conversion component's Guid; the copy constructor
            // sets the same value, so copies stay bound to this component.
            this.Component = new Guid("{F16EF539-BD4E-464E-85AA-6E72CA2276DE}");
        }

        /// <summary>
        /// Constructs an object based on another preset.
        /// </summary>
        /// <param name="fromPreset">The other preset to copy settings from.</param>
        public ImageConversionPreset(Preset fromPreset)
            : base(fromPreset)
        {
            this.Component = new Guid("{F16EF539-BD4E-464E-85AA-6E72CA2276DE}");

            // The as-cast yields null when fromPreset is not an ImageConversionPreset, and the
            // next line then throws NullReferenceException, so callers must pass this type.
            ImageConversionPreset preset = fromPreset as ImageConversionPreset;
            this.DitherTypeHC = preset.DitherTypeHC;
            this.ConvertHC = preset.ConvertHC;
            this.DitherHC = preset.DitherHC;
            this.ConvertTypeHC = preset.ConvertTypeHC;
            this.TresholdHC = preset.TresholdHC;

            this.DitherTypeI = preset.DitherTypeI;
            this.ConvertI = preset.ConvertI;
            this.DitherI = preset.DitherI;
            this.ConvertTypeI = preset.ConvertTypeI;
            this.TresholdI = preset.TresholdI;

            // The text-and-graphics group has no dither settings, so only its three fields are
            // copied.
            this.ConvertTG = preset.ConvertTG;
            this.ConvertTypeTG = preset.ConvertTypeTG;
            this.TresholdTG = preset.TresholdTG;
        }

        /// <summary>
        /// Default settings.
        /// </summary>
        public override void Default()
        {
            this.DitherTypeHC = DitherType.Floyd;
            this.ConvertHC = false;
            this.DitherHC = true;
            this.ConvertTypeHC = 0;
            this.TresholdHC = 128;

            this.DitherTypeI = DitherType.Floyd;
            this.ConvertI = false;
            this.DitherI = true;
            this.ConvertTypeI = 0;
            this.TresholdI = 128;

            this.ConvertTG = false;
            this.ConvertTypeTG = 0;
            this.TresholdTG = 128;
        }

        #region properties

        /// <summary>
        /// The properties are plain wrappers over their backing fields, with no range checks or
        /// change notification, so any int is stored as given.
        /// </summary>
        private bool _convertHC;
        public bool ConvertHC
        {
            get { return _convertHC; }
            set { _convertHC = value; }
        }

        private bool _ditherHC;
        public bool DitherHC
        {
            get { return _ditherHC; }
            set { _ditherHC = value; }
        }

        private int _convertTypeHC;
        public int ConvertTypeHC
        {
            get { return _convertTypeHC; }
            set { _convertTypeHC = value; }
        }

        private int _tresholdHC;
        public int TresholdHC
        {
            get { return _tresholdHC; }
            set { _tresholdHC = value; }
        }

        private DitherType _ditherTypeHC;
        public DitherType DitherTypeHC
        {
            get { return _ditherTypeHC; }
            set { _ditherTypeHC = value; }
        }


        // Indexed colors

        private bool _convertI;
        public bool ConvertI
        {
            get { return _convertI; }
            set { _convertI = value; }
        }

        private bool _ditherI;
        public bool DitherI
        {
            get { return _ditherI; }
            set { _ditherI = value; }
        }

        private int _convertTypeI;
        public int ConvertTypeI
        {
            get { return _convertTypeI; }
            set { _convertTypeI = value; }
        }

        private int _tresholdI;
        public int TresholdI
        {
            get { return _tresholdI; }
            set { _tresholdI = value; }
        }

        private DitherType _ditherTypeI;
        public DitherType DitherTypeI
        {
            get { return _ditherTypeI; }
            set { _ditherTypeI = value; }
        }

        // Text and Graphics

        private bool _convertTG;
        public bool ConvertTG
        {
            get { return _convertTG; }
            set { _convertTG = value; }
        }

        private int _convertTypeTG;
        public int ConvertTypeTG
        {
            get { return _convertTypeTG; }
            set { _convertTypeTG = value; }
        }

        private int _tresholdTG;
        public int TresholdTG
        {
            get { return _tresholdTG; }
            set { _tresholdTG = value; }
        }
        #endregion
    }
}
