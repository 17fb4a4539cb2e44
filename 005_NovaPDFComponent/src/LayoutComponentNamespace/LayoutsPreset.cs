/*
 * Holds the serializable settings of a layout component as a Preset: six anchors, size, rotation
 * and unit, which pages or form the layout shows on, border and stacking order, scale and
 * stretching factors, and several form and bounding sizes. Default fills in starting values. The
 * copy constructor takes these settings over from another LayoutsPreset after the base Preset
 * constructor has run with the same source. Both constructors tag the preset with the same
 * component Guid, so presets made either way belong to one component. The class only stores values
 * and computes nothing from them.
 */
using System;
using WAFramework;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Serializable so the whole object graph, including the Anchor objects and the ScaleValues
    /// array, can be written by formatters that honor this attribute. Anchor carries the same
    /// attribute, which serializing the anchor fields requires.
    /// </summary>
    [Serializable]
    public class LayoutsPreset : Preset
    {
        /// <summary>
        /// Sets only the component identifier here; the layout settings get their values from the
        /// Default override below or from later assignments.
        /// </summary>
        public LayoutsPreset()
        {
            Component = new Guid("{6B6B828B-C66A-4E4B-855A-602E60A04FA2}");
        }

        public LayoutsPreset(Preset fromPreset)
            : base(fromPreset)
        {
            Component = new Guid("{6B6B828B-C66A-4E4B-855A-602E60A04FA2}");
            // fromPreset must be a LayoutsPreset: the as cast yields null for any other Preset,
            // and the first read below then throws NullReferenceException.
            LayoutsPreset layoutsPreset = fromPreset as LayoutsPreset;            

            // Anchors are class instances assigned by reference, so the new preset shares the same
            // Anchor objects with the source; changing an anchor's Offset through one preset
            // changes it in the other.
            LeftAnchor = layoutsPreset.LeftAnchor;
            RightAnchor = layoutsPreset.RightAnchor;

            TopAnchor = layoutsPreset.TopAnchor;
            BottomAnchor = layoutsPreset.BottomAnchor;

            VerticalAnchor = layoutsPreset.VerticalAnchor;
            HorizontalAnchor = layoutsPreset.HorizontalAnchor;

            UseAspectRatio = layoutsPreset.UseAspectRatio;

            Width = layoutsPreset.Width;
            Height = layoutsPreset.Height;
            Rotation = layoutsPreset.Rotation;
            Unit = layoutsPreset.Unit;

            Pages = layoutsPreset.Pages;
            RangePages = layoutsPreset.RangePages;
            ShowOnFormHeight = layoutsPreset.ShowOnFormHeight;
            ShowOnFormWidth = layoutsPreset.ShowOnFormWidth;
            ShowOnFormID = layoutsPreset.ShowOnFormID;

            UseBorder = layoutsPreset.UseBorder;
            ZIndex = layoutsPreset.ZIndex;
            FormWidth = layoutsPreset.FormWidth;
            FormHeight = layoutsPreset.FormHeight;
            // ScaleValues is an array and is shared the same way, so writing an element in either
            // preset shows in both.
            ScaleValues = layoutsPreset.ScaleValues;

            OriginalWidth = layoutsPreset.OriginalWidth;
            OriginalHeight = layoutsPreset.OriginalHeight;

            BoundingWidth = layoutsPreset.BoundingWidth;
            BoundingHeight = layoutsPreset.BoundingHeight;

            BorderPosition = layoutsPreset.BorderPosition;
            InitialFormWidth = layoutsPreset.InitialFormWidth;
            InitialFormHeight = layoutsPreset.InitialFormHeight;

            AllowStretching = layoutsPreset.AllowStretching;
            XStretching = layoutsPreset.XStretching;
            YStretching = layoutsPreset.YStretching;

            // The rotation stretching values and the initial and temporary bounding sizes are
            // copied even though Default never sets them, so they carry over whatever the source
            // held.
            RotationXStretching = layoutsPreset.RotationXStretching;
            RotationYStretching = layoutsPreset.RotationYStretching;

            InitialBoundingWidth = layoutsPreset.InitialBoundingWidth;
            InitialBoundingHeight = layoutsPreset.InitialBoundingHeight;

            TempInitialBoundingWidth = layoutsPreset.TempInitialBoundingWidth;
            TempInitialBoundingHeight = layoutsPreset.TempInitialBoundingHeight;

            WidthHeightSet = layoutsPreset.WidthHeightSet;
            Orientation = layoutsPreset.Orientation;
        }

        /// <summary>
        /// Creates new Anchor objects instead of resetting the old ones, so a preset that shared
        /// anchors through the copy constructor stops sharing them. RotationXStretching,
        /// RotationYStretching and the initial and temporary bounding sizes are left as they are,
        /// which is 0.0 on a fresh object.
        /// </summary>
        public override void Default()
        {
            // Only the left and top anchors are switched on, each with Offset 0 and UsedPercentage
            // false from the parameterless Anchor constructor; right, bottom, vertical and
            // horizontal start unused.
            LeftAnchor = new Anchor();
            LeftAnchor.IsUsed = true;
            RightAnchor = new Anchor();
            TopAnchor = new Anchor();
            TopAnchor.IsUsed = true;
            BottomAnchor = new Anchor();
            VerticalAnchor = new Anchor();
            HorizontalAnchor = new Anchor();

            UseAspectRatio = false;

            Width = 1;
            Height = 1;
            Rotation = 0.0;
            Unit = MeasurementUnit.Centimeter;

            Pages = 5;
            RangePages = String.Empty;
            ShowOnFormHeight = 0;
            ShowOnFormWidth = 0;
            ShowOnFormID = -1;

            UseBorder = false;
            ZIndex = -1;
            FormWidth = 0.0;
            FormHeight = 0.0;
            BoundingWidth = 1.0;
            BoundingHeight = 1.0;

            // A new array on each call, so a reset preset never shares its ScaleValues with
            // another one.
            ScaleValues = new double[] { 1.0, 0.0, 0.0, 1.0, 0.0, 0.0 };

            OriginalHeight = 297000.0;
            OriginalWidth = 210000.0;

            BorderPosition = BorderPosition.Interior;
            InitialFormWidth = 0.0;
            InitialFormHeight = 0.0;

            AllowStretching = false;
            XStretching = 1.0;
            YStretching = 1.0;

            Orientation = 0;
            // WidthHeightSet goes back to false here, while the copy constructor carries over the
            // source's value instead.
            WidthHeightSet = false;
        }

        #region Properties

        /// <summary>
        /// Every property below is a plain get and set over its private field, with no validation
        /// and no change event, so null or any number is stored as given.
        /// </summary>
        public Anchor LeftAnchor
        {
            get { return _leftAnchor; }
            set { _leftAnchor = value; }
        }

        public Anchor RightAnchor
        {
            get { return _rightAnchor; }
            set { _rightAnchor = value; }
        }

        public Anchor TopAnchor
        {
            get { return _topAnchor; }
            set { _topAnchor = value; }
        }

        public Anchor BottomAnchor
        {
            get { return _bottomAnchor; }
            set { _bottomAnchor = value; }
        }

        public Anchor VerticalAnchor
        {
            get { return _verticalAnchor; }
            set { _verticalAnchor = value; }
        }

        public Anchor HorizontalAnchor
        {
            get { return _horizontalAnchor; }
            set { _horizontalAnchor = value; }
        }

        public bool UseAspectRatio
        {
            get { return _useAspectRatio; }
            set { _useAspectRatio = value; }
        }

        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public double Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public MeasurementUnit Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        public int Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        public string RangePages
        {
            get { return _rangePages; }
            set { _rangePages = value; }
        }

        public double ShowOnFormHeight
        {
            get { return _showOnFormHeight; }
            set { _showOnFormHeight = value; }
        }

        public double ShowOnFormWidth
        {
            get { return _showOnFormWidth; }
            set { _showOnFormWidth = value; }
        }

        public int ShowOnFormID
        {
            get { return _showOnFormID; }
            set { _showOnFormID = value; }
        }

        public bool UseBorder
        {
            get { return _useBorder; }
            set { _useBorder = value; }
        }

        public int ZIndex
        {
            get { return _zIndex; }
            set { _zIndex = value; }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so a caller writing its elements changes
        /// this preset.
        /// </summary>
        public double[] ScaleValues
        {
            get { return _scaleValues; }
            set { _scaleValues = value; }
        }

        public double FormWidth
        {
            get { return _formWidth; }
            set { _formWidth = value; }
        }

        public double FormHeight
        {
            get { return _formHeight; }
            set { _formHeight = value; }
        }

        public double InitialFormWidth
        {
            get { return _initialFormWidth; }
            set { _initialFormWidth = value; }
        }

        public double InitialFormHeight
        {
            get { return _initialFormHeight; }
            set { _initialFormHeight = value; }
        }

        public double BoundingWidth
        {
            get { return _boundingWidth; }
            set { _boundingWidth = value; }
        }

        public double BoundingHeight
        {
            get { return _boundingHeight; }
            set { _boundingHeight = value; }
        }

        public double OriginalWidth
        {
            get { return _originalWidth; }
            set { _originalWidth = value; }
        }

        public double OriginalHeight
        {
            get { return _originalHeight; }
            set { _originalHeight = value; }
        }

        public BorderPosition BorderPosition
        {
            get { return _borderPosition; }
            set { _borderPosition = value; }
        }

        public bool AllowStretching
        {
            get { return _allowStretching; }
            set { _allowStretching = value; }
        }

        public double XStretching
        {
            get { return _xStretching; }
            set { _xStretching = value; }
        }

        public double YStretching
        {
            get { return _yStretching; }
            set { _yStretching = value; }
        }

        public double RotationXStretching
        {
            get { return _rotationXStretching; }
            set { _rotationXStretching = value; }
        }

        public double RotationYStretching
        {
            get { return _rotationYStretching; }
            set { _rotationYStretching = value; }
        }

        public double InitialBoundingWidth
        {
            get { return _initialBoundingWidth; }
            set { _initialBoundingWidth = value; }
        }

        public double InitialBoundingHeight
        {
            get { return _initialBoundingHeight; }
            set { _initialBoundingHeight = value; }
        }

        public double TempInitialBoundingWidth
        {
            get { return _tempInitialBoundingWidth; }
            set { _tempInitialBoundingWidth = value; }
        }

        public double TempInitialBoundingHeight
        {
            get { return _tempInitialBoundingHeight; }
            set { _tempInitialBoundingHeight = value; }
        }

        public int Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        /// <summary>
        /// Set to false by Default.
        /// </summary>
        public bool WidthHeightSet
        {
            get { return _widthHeightSet; }
            set { _widthHeightSet = value; }
        }

        #endregion Properties

        #region Private members

        /// <summary>
        /// The reference fields (anchors, _rangePages, _scaleValues) hold null until something
        /// assigns them; Default assigns all of them, and the copy constructor takes the source's.
        /// </summary>
        private Anchor _leftAnchor;
        private Anchor _rightAnchor;
        private Anchor _topAnchor;
        private Anchor _bottomAnchor;
        private Anchor _verticalAnchor;
        private Anchor _horizontalAnchor;

        private bool _useAspectRatio;

        private double _width;
        private double _height;

        private double _rotation;

        private MeasurementUnit _unit;

        private int _pages;
        private string _rangePages;
        private double _showOnFormHeight;
        private double _showOnFormWidth;
        private int _showOnFormID;

        private bool _useBorder;
        private int _zIndex;

        /// <summary>
        /// After Default this holds six elements; after the copy constructor it is the source's own
        /// array.
        /// </summary>
        private double[] _scaleValues;
        private double _formWidth;
        private double _formHeight;

        private double _initialFormWidth;
        private double _initialFormHeight;

        private double _boundingWidth;
        private double _boundingHeight;

        private double _originalWidth;
        private double _originalHeight;

        private BorderPosition _borderPosition;
        private bool _allowStretching;

        private double _xStretching;
        private double _yStretching;

        /// <summary>
        /// These rotation stretching fields and the bounding fields below them are the ones Default
        /// leaves untouched.
        /// </summary>
        private double _rotationXStretching;
        private double _rotationYStretching;

        private double _initialBoundingWidth;
        private double _initialBoundingHeight;

        private double _tempInitialBoundingWidth;
        private double _tempInitialBoundingHeight;

        private int _orientation;

        private bool _widthHeightSet;

        #endregion Private members
    }
}
