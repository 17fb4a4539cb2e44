/*
 * Backs a settings component that places one object on a page. It turns a LayoutsPreset into
 * bindable view properties for anchors, size, rotation, measurement unit, target pages, border and
 * stretching, and writes them back. InternalInitView fills the combo lists. InternalLoadData
 * copies the preset in and InternalStoreData copies it out, converting anchor offsets between
 * thousandths of a millimetre and the selected unit, and rotation between radians and degrees. The
 * anchor, size, rotation and unit setters all call UpdateValues, which keeps the edge anchor
 * pairs, the centre anchors, the bounding rectangle and the object size consistent. The shared
 * _finishedUpdate flag is cleared while such a recalculation runs, so the setters it calls do not
 * start the guarded recalculations again; CreateWidthBinding and CreateHeightBinding hand the same
 * state to multi-value converters.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xaml;
using System.IO;

using WAFramework;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Three kinds of length live side by side here. WidthView and HeightView are fractions of the
    /// page, since UpdateValues multiplies them by PageWidthView and PageHeightView. The bounding
    /// rectangle and the page size are in DIP. Anchor values are either percentages or lengths in
    /// the unit chosen in UnitView.
    /// </summary>
    public class LayoutComponent : WAFramework.Component
    {
        /// <summary>
        /// Static, so all instances share it. Each constructor replaces it with a fresh load of the
        /// same XAML, and InternalInitView reads the localised combo texts from whichever copy was
        /// loaded last.
        /// </summary>
        public static ResourceDictionary _resources;

        #region private fields
        /// <summary>
        /// Each edge anchor keeps three values: whether it is in use, its value, and whether that
        /// value is a percentage of the form dimension (0 to 100) or a length in the selected unit.
        /// UpdateValues rewrites the value when the unit or the percentage mode changes, so the
        /// number follows the current mode.
        /// </summary>
        private bool _leftAnchorCheckView;
        private double _leftAnchorValueView;
        private bool _leftAnchorPercentView;
        private bool _rightAnchorCheckView;
        private double _rightAnchorValueView;
        private bool _rightAnchorPercentView;
        private bool _topAnchorCheckView;
        private double _topAnchorValueView;
        private bool _topAnchorPercentView;
        private bool _bottomAnchorCheckView;
        private double _bottomAnchorValueView;
        private bool _bottomAnchorPercentView;
        /// <summary>
        /// The vertical and horizontal anchors place the object's centre relative to the page
        /// centre. UpdateValues keeps the vertical one exclusive with top/bottom and the horizontal
        /// one exclusive with left/right.
        /// </summary>
        private bool _verticalAnchorCheckView;
        private double _verticalAnchorValueView;
        private bool _verticalAnchorPercentView;
        private bool _horizontalAnchorCheckView;
        private double _horizontalAnchorValueView;
        private bool _horizontalAnchorPercentView;
        /// <summary>
        /// When set, a width edit also sets the height (and the reverse) in the ratio
        /// OriginalWidthView/OriginalHeightView, provided both are non-zero. Switching it on also
        /// switches stretching off.
        /// </summary>
        private bool _aspectRatioView;
        /// <summary>
        /// Page fractions: 0.5 means half the page width or height. Rotation is kept in degrees,
        /// while the preset stores radians.
        /// </summary>
        private double _widthView;
        private double _heightView;
        private double _rotationView;
        
        /// <summary>
        /// The unit entries use indexes 0, 1 and 2, and those indexes are cast straight to
        /// MeasurementUnit throughout the class, so the list order must match that enum's values.
        /// </summary>
        private List<ComboData> _unitsListView;
        private ComboData _unitView;

        /// <summary>
        /// Rebuilt on every InternalInitView. Its ResizeTransformView is the transform whose matrix
        /// InternalStoreData saves into ScaleValues.
        /// </summary>
        private TransformGroupData _objectTransformGroupView;
        /// <summary>
        /// These starting instances only serve until InternalInitView replaces them with new ones.
        /// </summary>
        private TransformGroupData _borderTransformGroupView = new TransformGroupData();
        private TransformGroupData _visualTransformGroupView = new TransformGroupData();
        
        //pages
        private PagesType _pagesView;
        /// <summary>
        /// Free text stored to and loaded from the preset as is. It is not parsed here, only
        /// announced under the shared "PagesDistribution" refresh key.
        /// </summary>
        private string _rangePagesView;
        /// <summary>
        /// InternalLoadData indexes this list with (int)PagesView, so entry positions must follow
        /// the PagesType values they stand for.
        /// </summary>
        private List<ComboData> _pagesListView;

        /// <summary>
        /// Each form entry uses the PageSize ID as its index, not its position in the list.
        /// </summary>
        private List<ComboData> _formsListView;
        /// <summary>
        /// The orientation entries carry numeric PagesType values (8 and 7) as their indexes, so
        /// they are found by value rather than by position.
        /// </summary>
        private List<ComboData> _orientationListView;

        /// <summary>
        /// Which selection matters depends on PagesView: a page choice for the page modes, a form
        /// for PagesType.Form, and an orientation for Portrait and Landscape.
        /// </summary>
        private ComboData _selectedShowOnPageView;
        private ComboData _selectedShowOnFormView;
        private ComboData _selectedShowOnOrientationView;
        /// <summary>
        /// ID of a PageSize taken from forms, not a list position. It is stored together with
        /// ShowOnFormWidth and ShowOnFormHeight.
        /// </summary>
        private int _showOnFormID;
        private bool _useBorderView;
        /// <summary>
        /// Form size in the preset's scaled unit. InternalLoadData divides it by 1000 before
        /// treating it as millimetres, the same scaling the anchor offsets use, so 210000 stands
        /// for 210 mm.
        /// </summary>
        private double _formWidthView;
        private double _formHeightView;

        /// <summary>
        /// The preset's object size divided by the form size; InternalStoreData multiplies it back.
        /// The ratio of width to height here is what AspectRatioView preserves.
        /// </summary>
        private double _originalWidthView;
        private double _originalHeightView;
        /// <summary>
        /// Axis-aligned box around the rotated object, in DIP. It is recomputed from WidthView,
        /// HeightView, the page size and RotationView by GetBoundingWidth and GetBoundingHeight.
        /// </summary>
        private double _boundingRectangleWidthView;
        private double _boundingRectangleHeightView;
        /// <summary>
        /// Page size in DIP, the divisor that turns DIP lengths into page fractions. The
        /// centre-anchor checks and the stretching anchor updates do nothing while it is zero.
        /// </summary>
        private double _pagewidthView;
        private double _pageHeightView;
        /// <summary>
        /// Stacking order, only copied to and from the preset.
        /// </summary>
        private int _zIndexView;
        private bool _widthHeightSetView;

        //BorderPositions
        private List<ComboData> _borderPositionsListView;
        /// <summary>
        /// Selected border entry. Its Index is cast to BorderPosition when stored, so
        /// BorderPositionsListView's order must match that enum.
        /// </summary>
        private ComboData _borderPositionView;

        //Percentages
        private bool _widthPercentageCheckView;
        /// <summary>
        /// The width and height percentage checks only switch how the size is presented. Their
        /// setters raise the notification with StoreEnabled turned off.
        /// </summary>
        private bool _heightPercentageCheckView;

        //stretch editor
        private bool _allowStretchingView;
        /// <summary>
        /// Form size at the moment stretching was switched on. CalculateHorizontalSkew and
        /// CalculateVerticalSkew compare the current form size and anchors against it.
        /// </summary>
        private double _initialFormWidthView;
        private double _initialFormHeightView;
        /// <summary>
        /// Stretch factors applied to the bounding rectangle. X/YStretching make the object fill
        /// the span between paired anchors. RotationX/YStretching keep the rotated box at the size
        /// captured when stretching was turned on. AllowStretchingView resets all four to 1 when
        /// stretching is switched off.
        /// </summary>
        private double _xStretchingView;
        private double _yStretchingView;
        private double _rotationXStretchingView;
        private double _rotationYStretchingView;
        /// <summary>
        /// Bounding size captured when stretching is switched on, unless undo-redo is replaying
        /// that change. The rotation stretch factors are computed against it.
        /// </summary>
        private double _initialBoundingRectangleWidth;
        private double _initialBoundingRectangleHeight;
        /// <summary>
        /// Bounding size captured on every switch to stretching. The UpdateSizeWhen* methods divide
        /// the free anchor span by it to get the new stretch factor.
        /// </summary>
        private double _tempInitialBoundingRectangleWidth;
        private double _tempInitialBoundingRectangleHeight;

        private double _widthAtomValue;
        private double _heightAtomValue;     
        #endregion


        #region Data for Undo-Redo
        /// <summary>
        /// Snapshots of earlier values for undo-redo, exposed through the matching Previous*
        /// properties. The setters fill them just before they overwrite the current value.
        /// </summary>
        public double _previousRotationXStretching;
        public double _previousRotationYStretching;
        public double _previousXStretching;
        public double _previousYStretching;
        public double _previousResizeXStretching;
        public double _previousResizeYStretching;
        public double _previousInitialBoundingRectangleWidth;
        public double _previousInitialBoundingRectangleHeight;
        /// <summary>
        /// While true, switching stretching on keeps the existing InitialBoundingRectangle values
        /// rather than recapturing them from the current box.
        /// </summary>
        public bool _undoRedoStretching;
        /// <summary>
        /// Orientation value that only round-trips to the preset; its property raises no change
        /// notification.
        /// </summary>
        public int _orientation;
        private double _previousWidth;
        private double _previousHeight;
        private double _previousLeftAnchorValue;
        private double _previousRightAnchorValue;
        private double _previousTopAnchorValue;
        private double _previousBottomAnchorValue;
        private double _previousVerticalAnchorValue;
        private double _previousHorizontalAnchorValue;
        private double _previousAngle;
        #endregion


        #region utilitary fields
        /// <summary>
        /// Bounding size just before the last rotation change. UpdateValues shifts each checked
        /// edge anchor by half the growth measured against it.
        /// </summary>
        private double _beforeRotationBoundingWidth;
        private double _beforeRotationBoundingHeight;
        /// <summary>
        /// Bounding size just before the last width or height change. UpdateValues passes the
        /// shrink against it to UpdateAnchorsValuesByPairs.
        /// </summary>
        private double _beforeBoundingHeight;
        private double _beforeBoundingWidth;
        /// <summary>
        /// Value of whichever edge anchor (left, right, top or bottom) was assigned last, as it was
        /// before that assignment. The UpdateSizeWhen* methods measure the move from it, and put it
        /// back when the resulting size would not be positive. One field serves all four anchors,
        /// so it only describes the latest edge-anchor change.
        /// </summary>
        private double _beforeAnchorValue;

        /// <summary>
        /// Scratch group reused by InternalStoreData. That method empties it and adds only the
        /// resize transform, so its Value matrix belongs to that transform alone.
        /// </summary>
        private TransformGroup transform = new TransformGroup();
        /// <summary>
        /// While true, UpdateValues skips the anchor-driven resizes and the width/height
        /// propagation. In that state UpdateAnchorsValuesByPairs and
        /// UpdateAnchorsValuesByPairsAfterNoStretching do nothing, and AddNewUndoRedoAction raises
        /// no refresh.
        /// </summary>
        public bool _modifyInWorkspace;

        /// <summary>
        /// One-shot request. The next UpdateValues call that begins with _finishedUpdate true
        /// clears it, then re-derives the bottom anchor from the top one and the right anchor from
        /// the left one.
        /// </summary>
        public bool ToBeUpdated;
        /// <summary>
        /// While true, the XStretchingView and YStretchingView setters leave the paired anchors
        /// alone instead of refitting them to the new factor.
        /// </summary>
        public bool ChangingFormStretching;
        /// <summary>
        /// Set to true whenever AllowStretchingView actually changes value.
        /// </summary>
        public bool StretchingModeChanged;
        /// <summary>
        /// Set to false only while AspectRatioView and AllowStretchingView switch each other off,
        /// then back to true.
        /// </summary>
        public bool OKToAddUndoRedoStretchingAction;
        public bool OKToAddUndoRedoAspectRatioAction;
        public bool PreviousAspectRatio;
        /// <summary>
        /// While false, the stretching setters leave the Previous* stretching snapshots untouched.
        /// AllowStretchingView clears it while resetting the factors to 1, so the values saved just
        /// before by SetPreviousStretchingValues survive.
        /// </summary>
        public bool okToSetPreviousStretch;
        public bool undoRedoStretching;

        /// <summary>
        /// Width and height recorded by InternalLoadData right after loading.
        /// </summary>
        public double PreviousObjectWidth;
        public double PreviousObjectHeight;
        public bool LoadedEnded;

        /// <summary>
        /// Unit selected before the latest UnitView assignment. UpdateValues converts anchor
        /// lengths from it to the new unit.
        /// </summary>
        public ComboData PreviousUnit;

        /// <summary>
        /// Page sizes read once by InternalInitView. InternalLoadData looks a form up here by ID
        /// for PagesType.Form.
        /// </summary>
        public List<PageSize> forms;
        /// <summary>
        /// Size of the selected form as loaded from the preset, written back unchanged by
        /// InternalStoreData.
        /// </summary>
        public double ShowOnFormHeight;
        public double ShowOnFormWidth;
        /// <summary>
        /// Defaults to true. When false, PagesListView gets only the first-page, last-page and
        /// range entries, and a preset whose page choice lies beyond those falls back to the first
        /// entry on load.
        /// </summary>
        public bool HasMultiplePages;

        /// <summary>
        /// Defaults to true; its setter raises the notification with StoreEnabled off, like the
        /// percentage checks.
        /// </summary>
        private bool _allowSizeInUnits;
        /// <summary>
        /// Re-entrancy guard, true when no recalculation is running. Each recalculation block
        /// clears it, assigns properties whose setters call UpdateValues again, and sets it back.
        /// Blocks that test it therefore do not run again inside those nested calls.
        /// </summary>
        public bool _finishedUpdate;
        #endregion

        #region BACK-STAGE
        /// <summary>
        /// Sets the starting state: resources loaded, undo-redo flags enabled, millimetres as the
        /// previous unit and the update guard idle.
        /// </summary>
        public LayoutComponent()
        {
            GUID = new Guid("{6B6B828B-C66A-4E4B-855A-602E60A04FA2}");

            _resources = new ResourceDictionary();
            // Relative component URI into the NovaPDFComponent assembly. Every key read later,
            // such as "Millimeter", must exist in it: an absent key yields null, and the ToString
            // call on it then throws.
            _resources.Source = new Uri("/NovaPDFComponent;component/LayoutComponent/layoutresources.xaml",
                                     UriKind.Relative);
            ChangingFormStretching = false;

            // Starting previous unit. The first UnitView assignment overwrites it with the old
            // _unitView, which is still null then, so the first unit selection converts no anchor
            // values.
            PreviousUnit = new ComboData(0, "Millimeter");
            // Undo-redo recording is allowed from the start. The two setters that switch each
            // other off clear these flags only for the length of that forced change.
            OKToAddUndoRedoStretchingAction = true;
            OKToAddUndoRedoAspectRatioAction = true;
            LoadedEnded = false;

            okToSetPreviousStretch = true;


            _allowSizeInUnits = true;

            // Starts idle so the first UpdateValues calls can run their guarded blocks.
            _finishedUpdate = true;

            // Must be decided before InternalInitView builds PagesListView, because that list is
            // built only while it is still null.
            HasMultiplePages = true;
        }

       

        /// <summary>
        /// Builds each combo list only while it is null, so a second call keeps the existing lists
        /// and the selected entries that refer to them. The three transform groups, by contrast,
        /// are replaced on every call.
        /// </summary>
        protected override void InternalInitView()
        {
            if (UnitsListView == null)
            {
                UnitsListView = new List<ComboData>();

                // Indexes 0, 1 and 2 are the MeasurementUnit values; only the display text comes
                // from the resources.
                UnitsListView.Add(new ComboData(0, _resources["Millimeter"].ToString()));
                UnitsListView.Add(new ComboData(1, _resources["Centimeter"].ToString()));
                UnitsListView.Add(new ComboData(2, _resources["Inch"].ToString()));
            }

            if (BorderPositionsListView == null)
            {
                BorderPositionsListView = new List<ComboData>();

                // These indexes are cast to BorderPosition in InternalStoreData and used as list
                // positions in InternalLoadData, so position and value must agree.
                BorderPositionsListView.Add(new ComboData(0, _resources["Exterior"].ToString()));
                BorderPositionsListView.Add(new ComboData(1, _resources["Interior"].ToString()));
                BorderPositionsListView.Add(new ComboData(2, _resources["Neutral"].ToString()));
            }

            if (PagesListView == null)
            {
                PagesListView = new List<ComboData>();

                //the order must be: PagesType.FirstPage, PagesType.LastPage, PagesType.Range, PagesType.OddPages, PagesType.EvenPages, PagesType.AllPages
                PagesListView.Add(new ComboData(0, _resources["FirstPageRadio"].ToString()));
                // The first three entries are always present; the range text itself lives in
                // RangePagesView.
                PagesListView.Add(new ComboData(1, _resources["LastPageRadio"].ToString()));
                PagesListView.Add(new ComboData(2, _resources["RangeRadio"].ToString()));
                // Without multiple pages the list stops at three entries.
                // PagesListView[(int)PagesView] for odd, even or all pages then throws, and
                // InternalLoadData falls back to the first entry.
                if (HasMultiplePages)
                {
                    PagesListView.Add(new ComboData(3, _resources["OddPagesRadio"].ToString()));
                    PagesListView.Add(new ComboData(4, _resources["EvenPagesRadio"].ToString()));
                    PagesListView.Add(new ComboData(5, _resources["AllPagesRadio"].ToString()));
                }
            }

            if (FormsListView == null)
            {
                FormsListView = new List<ComboData>();

                // Form sizes come from PageSize.ReadPageSizes for the OEM ID and printer GUID held
                // in GlobalValues.
                if (forms == null)
                {                    
                    // Convert.ToBoolean reads the "isServer" entry. The server branch passes false
                    // and two nulls; the other branch passes true with the "host" and "port"
                    // entries.
                    if (Convert.ToBoolean(GlobalValues["isServer"]))
                    {
                        forms = PageSize.ReadPageSizes(GlobalValues["oemID"].ToString(), InfoType.PRINTER, GlobalValues["printerGUID"].ToString(), false, null, null);
                    }
                    else
                    {
                        forms = PageSize.ReadPageSizes(GlobalValues["oemID"].ToString(), InfoType.PRINTER, GlobalValues["printerGUID"].ToString(), true, GlobalValues["host"].ToString(),
                                                       GlobalValues["port"].ToString());
                    }


                    // A null or empty result leaves FormsListView empty. Each entry's index is the
                    // PageSize ID, so later selections are matched by ID.
                    if (forms != null && forms.Count > 0)
                    {
                        foreach (PageSize ps in forms)
                        {
                            FormsListView.Add(new ComboData(ps.ID, ps.Name));
                        }
                    }
                }
            }

            if (OrientationListView == null)
            {
                OrientationListView = new List<ComboData>();

                //the order must be: PagesType.Portrait and PagesType.Landscape
                OrientationListView.Add(new ComboData(8, _resources["PortraitOrientation"].ToString()));
                // These indexes are PagesType numbers, compared with (int)PagesView when a preset
                // is loaded; the list position plays no part.
                OrientationListView.Add(new ComboData(7, _resources["LandscapeOrientation"].ToString()));
            }

            // The fields are assigned directly, so no property-change notification is raised for
            // the new groups here.
            _objectTransformGroupView = new TransformGroupData();
            _visualTransformGroupView = new TransformGroupData();
            _borderTransformGroupView = new TransformGroupData();
        }

        /// <summary>
        /// Copies the current LayoutsPreset into the view properties. Order matters, because many
        /// setters run UpdateValues, which reads other properties. Check and percentage flags come
        /// before their values, and FormWidthView/FormHeightView come before the original-size
        /// ratios that divide by them.
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            // The as-cast gives null for a preset of any other type, and the first member access
            // then throws.
            LayoutsPreset sp = CurrentPreset as LayoutsPreset;

            #region Anchors
            // A percentage offset is taken as is. A length is stored in thousandths of a
            // millimetre, so it is divided by 1000 and converted from millimetres to the preset's
            // unit. Example: 25400 becomes 25.4 mm, which is 1 when the unit is inches.
            Anchor anchor = new Anchor(sp.LeftAnchor);
            // The check is set before the value because its setter may run UpdateValues and derive
            // a value for this anchor. The loaded value assigned just after replaces whatever was
            // derived.
            LeftAnchorCheckView = anchor.IsUsed;
            // Toggling the percentage flag makes UpdateValues convert the old value into the new
            // mode. The loaded value assigned next then overwrites that converted number.
            LeftAnchorPercentView = anchor.UsedPercentage;
            if (LeftAnchorPercentView)
            {
                LeftAnchorValueView = anchor.Offset;
            }
            else
            {
                LeftAnchorValueView = Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, sp.Unit, anchor.Offset / 1000);
            }

            anchor = new Anchor(sp.RightAnchor);
            RightAnchorCheckView = anchor.IsUsed;
            RightAnchorPercentView = anchor.UsedPercentage;
            if (RightAnchorPercentView)
            {
                RightAnchorValueView = anchor.Offset;
            }
            else
            {
                RightAnchorValueView = Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, sp.Unit, anchor.Offset / 1000);
            }

            anchor = new Anchor(sp.TopAnchor);
            TopAnchorCheckView = anchor.IsUsed;
            TopAnchorPercentView = anchor.UsedPercentage;
            if (TopAnchorPercentView)
            {
                TopAnchorValueView = anchor.Offset;
            }
            else
            {
                TopAnchorValueView = Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, sp.Unit, anchor.Offset / 1000);
            }

            anchor = new Anchor(sp.BottomAnchor);
            BottomAnchorCheckView = anchor.IsUsed;
            BottomAnchorPercentView = anchor.UsedPercentage;
            if (BottomAnchorPercentView)
            {
                BottomAnchorValueView = anchor.Offset;
            }
            else
            {
                BottomAnchorValueView = Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, sp.Unit, anchor.Offset / 1000);
            }


            // The centre anchors use the same encoding as the edges, but their offsets are
            // measured from the page centre rather than from an edge.
            anchor = new Anchor(sp.VerticalAnchor);
            VerticalAnchorCheckView = anchor.IsUsed;
            VerticalAnchorPercentView = anchor.UsedPercentage;
            if (VerticalAnchorPercentView)
            {
                VerticalAnchorValueView = anchor.Offset;
            }
            else
            {
                VerticalAnchorValueView = Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, sp.Unit,
                                                                        anchor.Offset / 1000);
            }

            anchor = new Anchor(sp.HorizontalAnchor);
            HorizontalAnchorCheckView = anchor.IsUsed;
            HorizontalAnchorPercentView = anchor.UsedPercentage;
            if (HorizontalAnchorPercentView)
            {
                HorizontalAnchorValueView = anchor.Offset;
            }
            else
            {
                HorizontalAnchorValueView = Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, sp.Unit,
                                                                          anchor.Offset / 1000);
            }
            #endregion


            // Set before stretching is loaded. Switching it on forces AllowStretchingView off, and
            // the preset's stretching flag assigned further down then takes effect.
            AspectRatioView = sp.UseAspectRatio;
            // These are page fractions. Once a unit is selected, their setters can run the
            // width/height branch of UpdateValues; the bounding values assigned below replace the
            // box that branch computes.
            WidthView = sp.Width;
            HeightView = sp.Height;
            // The preset stores radians and the view shows degrees: π/2 becomes 90.
            RotationView = sp.Rotation * 180 / Math.PI;
            // The unit enum value is used as a list position. The UnitView setter runs the unit
            // branch of UpdateValues, which converts checked length anchors from the previously
            // selected unit. On the very first load that previous unit is null, so nothing is
            // converted.
            UnitView = UnitsListView[(int)sp.Unit];
            // The page choice is stored as an int and cast; its value decides which selection list
            // is consulted next.
            PagesView = (PagesType)sp.Pages;
           
            if(PagesView==PagesType.Portrait || PagesView == PagesType.Landscape)
            {
                // Orientation entries are matched by numeric PagesType value. Find returns null
                // when none matches, and the selection setter then throws when it reads Index.
                SelectedShowOnOrientationView = OrientationListView.Find(delegate(ComboData x) { return x.Index == (int)PagesView; });
            }
            else if(PagesView == PagesType.Form)
            {
                // The saved form is matched by PageSize ID. If no form has that ID, the form
                // selection and the ShowOnForm values keep what they held before.
                foreach (PageSize form in forms)
                {
                    if ((form.ID == sp.ShowOnFormID))
                    {
                        SelectedShowOnFormView = FormsListView.Find(delegate(ComboData x) { return x.Index == form.ID; });
                        ShowOnFormHeight = sp.ShowOnFormHeight;
                        ShowOnFormWidth = sp.ShowOnFormWidth;
                        ShowOnFormID = sp.ShowOnFormID;
                    }
                }
            }
            else
            {
                // Positions follow the PagesType order noted in InternalInitView. If the value has
                // no entry, for example 4 when only three entries exist, the index throws and the
                // first entry is chosen instead.
                try
                {
                    SelectedShowOnPageView = PagesListView[(int)PagesView];
                }
                catch
                {
                    SelectedShowOnPageView = PagesListView[0];
                }
            }
            
            
            RangePagesView = sp.RangePages;
            UseBorderView = sp.UseBorder;
            ZIndexView = sp.ZIndex;

            // Positions 0 and 3 of ScaleValues hold M11 and M22 of the matrix that
            // InternalStoreData saved, i.e. the horizontal and vertical scale.
            ObjectTransformGroupView.ResizeTransformView.ScaleX = sp.ScaleValues[0];
            ObjectTransformGroupView.ResizeTransformView.ScaleY = sp.ScaleValues[3];

            // FormWidth uses the scaled unit where 1000 stands for one millimetre. It must be set
            // before OriginalWidthView, which divides by it.
            FormWidthView =  sp.FormWidth;
            FormHeightView = sp.FormHeight;

         
            // The preset stores the bounding size as a fraction of the form, so here it is
            // multiplied by the form size in DIP. A stored 0.5 on a 210000 form becomes 0.5 ×
            // MillimetersToDIP(210).
            BoundingRectangleWidthView = sp.BoundingWidth * Convertors.MillimetersToDIP(sp.FormWidth / 1000);
            BoundingRectangleHeightView = sp.BoundingHeight * Convertors.MillimetersToDIP(sp.FormHeight / 1000);

            // Stored as a fraction of the form size, which InternalStoreData multiplies by the
            // same form size, so the pair round-trips. A zero form size here gives infinity or
            // NaN.
            OriginalWidthView = sp.OriginalWidth / FormWidthView;
            OriginalHeightView = sp.OriginalHeight / FormHeightView;

            // The enum value is used as a list position, matching the entry order built in
            // InternalInitView.
            BorderPositionView = BorderPositionsListView[(int)sp.BorderPosition];
            InitialFormWidthView = sp.InitialFormWidth;
            InitialFormHeightView = sp.InitialFormHeight;
            // Switching stretching on here captures the current form and bounding sizes as the
            // initial ones. The InitialBounding and TempInitialBounding values loaded below then
            // replace the captured bounding sizes.
            AllowStretchingView = sp.AllowStretching;
            // Unless ChangingFormStretching is set, assigning the stretch factors runs
            // UpdateAnchorsValuesByPairsAfterStretching, which can move paired anchors to fit the
            // loaded factors.
            XStretchingView = sp.XStretching;
            YStretchingView = sp.YStretching;

            InitialBoundingRectangleWidth = sp.InitialBoundingWidth;
            InitialBoundingRectangleHeight = sp.InitialBoundingHeight;
            TempInitialBoundingRectangleWidth = sp.TempInitialBoundingWidth;
            TempInitialBoundingRectangleHeight = sp.TempInitialBoundingHeight;
            RotationXStretchingView = sp.RotationXStretching;
            RotationYStretchingView = sp.RotationYStretching;
            Orientation = sp.Orientation;



            // Seeds the undo-redo snapshots with the loaded values, so the first recorded change
            // is measured against the loaded state.
            PreviousXStretching = XStretchingView;
            PreviousYStretching = YStretchingView;
            PreviousRotationXStretching = RotationXStretchingView;
            PreviousRotationYStretching = RotationYStretchingView;
            PreviousObjectHeight = HeightView;
            PreviousObjectWidth = WidthView;

            WidthHeightSetView = sp.WidthHeightSet;
        }

        /// <summary>
        /// Writes the view properties back into the current LayoutsPreset, reversing
        /// InternalLoadData's conversions: lengths to thousandths of a millimetre, degrees to
        /// radians, and DIP bounding sizes to form fractions.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            LayoutsPreset sp = CurrentPreset as LayoutsPreset;

            #region Anchors
            sp.LeftAnchor.IsUsed = LeftAnchorCheckView;
            sp.LeftAnchor.UsedPercentage = LeftAnchorPercentView;
            if (sp.LeftAnchor.UsedPercentage)
            {
                sp.LeftAnchor.Offset = LeftAnchorValueView;
            }
            else
            {
                // A length in the selected unit is converted to millimetres and scaled by 1000, so
                // 1 in becomes 25.4 mm and is stored as 25400. Percentages are stored unchanged.
                sp.LeftAnchor.Offset = 1000 * Convertors.ConvertValueInUnit((MeasurementUnit)UnitView.Index,
                                                                            MeasurementUnit.Millimeter,
                                                                            LeftAnchorValueView);
            }

            sp.RightAnchor.IsUsed = RightAnchorCheckView;
            sp.RightAnchor.UsedPercentage = RightAnchorPercentView;
            if (sp.RightAnchor.UsedPercentage)
            {
                sp.RightAnchor.Offset = RightAnchorValueView;
            }
            else
            {
                sp.RightAnchor.Offset = 1000 * Convertors.ConvertValueInUnit((MeasurementUnit)UnitView.Index,
                                                                             MeasurementUnit.Millimeter,
                                                                             RightAnchorValueView);
            }

            sp.TopAnchor.IsUsed = TopAnchorCheckView;
            sp.TopAnchor.UsedPercentage = TopAnchorPercentView;
            if (sp.TopAnchor.UsedPercentage)
            {
                sp.TopAnchor.Offset = TopAnchorValueView;
            }
            else
            {
                sp.TopAnchor.Offset = 1000 * Convertors.ConvertValueInUnit((MeasurementUnit)UnitView.Index,
                                                                           MeasurementUnit.Millimeter, TopAnchorValueView);
            }


            sp.BottomAnchor.IsUsed = BottomAnchorCheckView;
            sp.BottomAnchor.UsedPercentage = BottomAnchorPercentView;
            if (sp.BottomAnchor.UsedPercentage)
            {
                sp.BottomAnchor.Offset = BottomAnchorValueView;
            }
            else
            {
                sp.BottomAnchor.Offset = 1000 * Convertors.ConvertValueInUnit((MeasurementUnit)UnitView.Index,
                                                                              MeasurementUnit.Millimeter,
                                                                              BottomAnchorValueView);
            }

            sp.VerticalAnchor.IsUsed = VerticalAnchorCheckView;
            sp.VerticalAnchor.UsedPercentage = VerticalAnchorPercentView;
            if (sp.VerticalAnchor.UsedPercentage)
            {
                sp.VerticalAnchor.Offset = VerticalAnchorValueView;
            }
            else
            {
                sp.VerticalAnchor.Offset = 1000 * Convertors.ConvertValueInUnit((MeasurementUnit)UnitView.Index,
                                                                                MeasurementUnit.Millimeter,
                                                                                VerticalAnchorValueView);
            }

            sp.HorizontalAnchor.IsUsed = HorizontalAnchorCheckView;
            sp.HorizontalAnchor.UsedPercentage = HorizontalAnchorPercentView;
            if (sp.HorizontalAnchor.UsedPercentage)
            {
                sp.HorizontalAnchor.Offset = HorizontalAnchorValueView;
            }
            else
            {
                sp.HorizontalAnchor.Offset = 1000 * Convertors.ConvertValueInUnit((MeasurementUnit)UnitView.Index,
                                                                                  MeasurementUnit.Millimeter,
                                                                                  HorizontalAnchorValueView);
            }
            #endregion


            sp.UseAspectRatio = AspectRatioView;
            sp.Width = WidthView;
            sp.Height = HeightView;
            // Degrees back to radians: 90 becomes π/2.
            sp.Rotation = Math.PI * RotationView / 180;
            // The unit's list index is its MeasurementUnit value.
            sp.Unit = (MeasurementUnit)UnitView.Index;

            // The PagesType value is stored as its int.
            sp.Pages = (int)PagesView;
            sp.RangePages = RangePagesView;

            // The form size and ID are written whatever page mode is selected.
            sp.ShowOnFormHeight = ShowOnFormHeight;
            sp.ShowOnFormWidth = ShowOnFormWidth;
            sp.ShowOnFormID = ShowOnFormID;

            sp.UseBorder = UseBorderView;
            sp.ZIndex = ZIndexView;

            sp.FormWidth = FormWidthView;
            sp.FormHeight = FormHeightView;

            // Converts DIP back to a fraction of the form. A box 105 mm wide on a 210000 form
            // gives 1000 × 105 / 210000 = 0.5, the inverse of the load-time formula.
            sp.BoundingWidth = 1000 * Convertors.DIPToMillimeters(BoundingRectangleWidthView) / FormWidthView;
            sp.BoundingHeight = 1000 * Convertors.DIPToMillimeters(BoundingRectangleHeightView) / FormHeightView;

            // The scratch group holds only the resize transform, so its Value is that transform's
            // matrix. Its six components go to ScaleValues positions 0 to 5 in the order M11, M12,
            // M21, M22, OffsetX, OffsetY, and InternalLoadData reads back positions 0 and 3.
            transform.Children.Clear();
            transform.Children.Add(ObjectTransformGroupView.ResizeTransformView);

            sp.ScaleValues.SetValue(transform.Value.M11, 0);
            sp.ScaleValues.SetValue(transform.Value.M12, 1);
            sp.ScaleValues.SetValue(transform.Value.M21, 2);
            sp.ScaleValues.SetValue(transform.Value.M22, 3);
            sp.ScaleValues.SetValue(transform.Value.OffsetX, 4);
            sp.ScaleValues.SetValue(transform.Value.OffsetY, 5);

            // Inverse of the division done on load, turning the stored fraction back into the
            // preset's size.
            sp.OriginalWidth = OriginalWidthView * FormWidthView;
            sp.OriginalHeight = OriginalHeightView * FormHeightView;

            sp.BorderPosition = (BorderPosition)BorderPositionView.Index;

            sp.InitialFormWidth = InitialFormWidthView;
            sp.InitialFormHeight = InitialFormHeightView;
            sp.AllowStretching = AllowStretchingView;
            sp.XStretching = XStretchingView;
            sp.YStretching = YStretchingView;
            sp.RotationXStretching = RotationXStretchingView;
            sp.RotationYStretching = RotationYStretchingView;
            sp.InitialBoundingWidth = InitialBoundingRectangleWidth;
            sp.InitialBoundingHeight = InitialBoundingRectangleHeight;

            // The temporary bounding values are written from the InitialBoundingRectangle values,
            // so after a store and reload both pairs hold the same numbers.
            sp.TempInitialBoundingWidth = InitialBoundingRectangleWidth;
            sp.TempInitialBoundingHeight = InitialBoundingRectangleHeight;

            sp.Orientation = Orientation;

            sp.WidthHeightSet = WidthHeightSetView;
            
        }

        public override Preset CreateDefaultPresetInstance()
        {
            LayoutsPreset sp = new LayoutsPreset();
            sp.Default();
            return sp;
        }

        public override Type GetPresetType()
        {
            return typeof(LayoutsPreset);
        }
        #endregion


        #region CALCULUS
        /// <summary>
        /// Width of the axis-aligned box around a width × height rectangle turned by angle degrees:
        /// |cos|·width + |sin|·height. A 100 × 50 rectangle at 30° gives 0.866·100 + 0.5·50 ≈
        /// 111.6; at 90° it gives 50, the former height.
        /// </summary>
        public double GetBoundingWidth(double oldWidth, double oldHeight, double angle)
        {
            return Math.Abs(Math.Cos(angle * Math.PI / 180)) * oldWidth + Math.Abs(Math.Sin(angle * Math.PI / 180)) *
                   oldHeight;
        }

        /// <summary>
        /// Height counterpart, |sin|·width + |cos|·height. For 100 × 50 at 30° that is 50 + 43.3 ≈
        /// 93.3, and at 90° it is 100.
        /// </summary>
        public double GetBoundingHeight(double oldWidth, double oldHeight, double angle)
        {
            return Math.Abs(Math.Sin(angle * Math.PI / 180)) * oldWidth + Math.Abs(Math.Cos(angle * Math.PI / 180)) *
                   oldHeight;
        }

        /// <summary>
        /// Maps RotationView to quadrant 1 to 4 by 90° bands. 360 counts as quadrant 4, and any
        /// angle below 0 or above 360 falls back to 1. The UpdateSizeWhen* methods use it to pick
        /// formulas and to decide which anchor update goes to which edge.
        /// </summary>
        private double GetQuadrant()
        {
            if ((RotationView >= 0) && (RotationView < 90)) return 1;
            if ((RotationView >= 90) && (RotationView < 180)) return 2;
            if ((RotationView >= 180) && (RotationView < 270)) return 3;
            if ((RotationView >= 270) && (RotationView <= 360)) return 4;
            return 1;
        }
        #endregion

        /// <summary>
        /// Runs UpdateValues before notifying, so any anchors it adjusts, such as the horizontal
        /// anchor or this anchor's value, have already changed when this check's change is
        /// announced.
        /// </summary>
        public bool LeftAnchorCheckView
        {
            get { return _leftAnchorCheckView; }
            set
            {
                _leftAnchorCheckView = value;
                UpdateValues(ModifiedValueType.LeftAnchorCheckView);
                NotifyPropertyChanged("LeftAnchorCheckView");
                OnRefresh("LeftAnchorCheckView");
            }
        }

        /// <summary>
        /// Keeps the old value in _beforeAnchorValue and PreviousLeftAnchorValue before replacing
        /// it; UpdateSizeWhenLeftChanges measures the move from that value. Compound assignments
        /// such as += elsewhere in this class go through the same path.
        /// </summary>
        public double LeftAnchorValueView
        {
            get { return _leftAnchorValueView; }
            set
            {
                _beforeAnchorValue = _leftAnchorValueView;
                PreviousLeftAnchorValue = _leftAnchorValueView;

                _leftAnchorValueView = value;
                UpdateValues(ModifiedValueType.LeftAnchorValueView);
                NotifyPropertyChanged("LeftAnchorValueView");
                OnRefresh("LeftAnchorValueView");
            }
        }

        /// <summary>
        /// Switching between percentage and length makes UpdateValues rewrite the value in the new
        /// mode, so the anchor stays at the same place on the form.
        /// </summary>
        public bool LeftAnchorPercentView
        {
            get { return _leftAnchorPercentView; }
            set
            {
                _leftAnchorPercentView = value;
                UpdateValues(ModifiedValueType.LeftAnchorPercentView);
                NotifyPropertyChanged("LeftAnchorPercentView");
                OnRefresh("LeftAnchorPercentView");
            }
        }

        /// <summary>
        /// Like checking left, checking right makes UpdateValues uncheck the horizontal anchor and
        /// derive this anchor's value from the object's current position.
        /// </summary>
        public bool RightAnchorCheckView
        {
            get { return _rightAnchorCheckView; }
            set
            {
                _rightAnchorCheckView = value;
                UpdateValues(ModifiedValueType.RightAnchorCheckView);
                NotifyPropertyChanged("RightAnchorCheckView");
                OnRefresh("RightAnchorCheckView");
            }
        }

        /// <summary>
        /// Same bookkeeping as LeftAnchorValueView; UpdateSizeWhenRightChanges reads the saved
        /// _beforeAnchorValue.
        /// </summary>
        public double RightAnchorValueView
        {
            get { return _rightAnchorValueView; }
            set
            {
                _beforeAnchorValue = _rightAnchorValueView;
                PreviousRightAnchorValue = _rightAnchorValueView;

                _rightAnchorValueView = value;
                UpdateValues(ModifiedValueType.RightAnchorValueView);
                NotifyPropertyChanged("RightAnchorValueView");
                OnRefresh("RightAnchorValueView");
            }
        }

        /// <summary>
        /// The mode change is converted by UpdateValues against the form width.
        /// </summary>
        public bool RightAnchorPercentView
        {
            get { return _rightAnchorPercentView; }
            set
            {
                _rightAnchorPercentView = value;
                UpdateValues(ModifiedValueType.RightAnchorPercentView);
                NotifyPropertyChanged("RightAnchorPercentView");
                OnRefresh("RightAnchorPercentView");
            }
        }

        /// <summary>
        /// Checking top unchecks the vertical anchor. Unchecking top while bottom is also unchecked
        /// turns the vertical anchor on at the object's current centre.
        /// </summary>
        public bool TopAnchorCheckView
        {
            get { return _topAnchorCheckView; }
            set
            {
                _topAnchorCheckView = value;

                UpdateValues(ModifiedValueType.TopAnchorCheckView);
                NotifyPropertyChanged("TopAnchorCheckView");
                OnRefresh("TopAnchorCheckView");
            }
        }

        /// <summary>
        /// Saves the old value so UpdateSizeWhenTopChanges can measure the move.
        /// </summary>
        public double TopAnchorValueView
        {
            get { return _topAnchorValueView; }
            set
            {
                _beforeAnchorValue = _topAnchorValueView;
                PreviousTopAnchorValue = _topAnchorValueView;
                _topAnchorValueView = value;

                UpdateValues(ModifiedValueType.TopAnchorValueView);
                NotifyPropertyChanged("TopAnchorValueView");
                OnRefresh("TopAnchorValueView");
            }
        }

        /// <summary>
        /// Converted against the form height rather than the width.
        /// </summary>
        public bool TopAnchorPercentView
        {
            get { return _topAnchorPercentView; }
            set
            {
                _topAnchorPercentView = value;
                UpdateValues(ModifiedValueType.TopAnchorPercentView);
                NotifyPropertyChanged("TopAnchorPercentView");
                OnRefresh("TopAnchorPercentView");
            }
        }

        /// <summary>
        /// Bottom behaves like top. When checked, its value is derived from top if that is checked,
        /// otherwise from the vertical anchor.
        /// </summary>
        public bool BottomAnchorCheckView
        {
            get { return _bottomAnchorCheckView; }
            set
            {
                _bottomAnchorCheckView = value;

                UpdateValues(ModifiedValueType.BottomAnchorCheckView);
                NotifyPropertyChanged("BottomAnchorCheckView");
                OnRefresh("BottomAnchorCheckView");
            }
        }

        /// <summary>
        /// Saves the old value so UpdateSizeWhenBottomChanges can measure the move.
        /// </summary>
        public double BottomAnchorValueView
        {
            get { return _bottomAnchorValueView; }
            set
            {
                _beforeAnchorValue = _bottomAnchorValueView;
                PreviousBottomAnchorValue = _bottomAnchorValueView;

                _bottomAnchorValueView = value;

                UpdateValues(ModifiedValueType.BottomAnchorValueView);
                NotifyPropertyChanged("BottomAnchorValueView");
                OnRefresh("BottomAnchorValueView");
            }
        }

        public bool BottomAnchorPercentView
        {
            get { return _bottomAnchorPercentView; }
            set
            {
                _bottomAnchorPercentView = value;
                UpdateValues(ModifiedValueType.BottomAnchorPercentView);
                NotifyPropertyChanged("BottomAnchorPercentView");
                OnRefresh("BottomAnchorPercentView");
            }
        }

        /// <summary>
        /// Checking the centre anchor unchecks top and bottom. Unchecking it while neither edge is
        /// checked is undone by UpdateValues.
        /// </summary>
        public bool VerticalAnchorCheckView
        {
            get { return _verticalAnchorCheckView; }
            set
            {
                _verticalAnchorCheckView = value;
                UpdateValues(ModifiedValueType.VerticalAnchorCheckView);
                NotifyPropertyChanged("VerticalAnchorCheckView");
                OnRefresh("VerticalAnchorCheckView");
            }
        }

        /// <summary>
        /// Records no previous value, and UpdateValues has no branch for a change of this value, so
        /// editing it moves or resizes nothing here.
        /// </summary>
        public double VerticalAnchorValueView
        {
            get { return _verticalAnchorValueView; }
            set
            {
                _verticalAnchorValueView = value;
                UpdateValues(ModifiedValueType.VerticalAnchorValueView);
                NotifyPropertyChanged("VerticalAnchorValueView");
                OnRefresh("VerticalAnchorValueView");
            }
        }

        public bool VerticalAnchorPercentView
        {
            get { return _verticalAnchorPercentView; }
            set
            {
                _verticalAnchorPercentView = value;
                UpdateValues(ModifiedValueType.VerticalAnchorPercentView);
                NotifyPropertyChanged("VerticalAnchorPercentView");
                OnRefresh("VerticalAnchorPercentView");
            }
        }

        /// <summary>
        /// Horizontal counterpart of VerticalAnchorCheckView, kept exclusive with the left and
        /// right edges.
        /// </summary>
        public bool HorizontalAnchorCheckView
        {
            get { return _horizontalAnchorCheckView; }
            set
            {
                _horizontalAnchorCheckView = value;
                UpdateValues(ModifiedValueType.HorizontalAnchorCheckView);
                NotifyPropertyChanged("HorizontalAnchorCheckView");
                OnRefresh("HorizontalAnchorCheckView");
            }
        }

        public double HorizontalAnchorValueView
        {
            get { return _horizontalAnchorValueView; }
            set
            {
                _horizontalAnchorValueView = value;
                UpdateValues(ModifiedValueType.HorizontalAnchorValueView);
                NotifyPropertyChanged("HorizontalAnchorValueView");
                OnRefresh("HorizontalAnchorValueView");
            }
        }

        public bool HorizontalAnchorPercentView
        {
            get { return _horizontalAnchorPercentView; }
            set
            {
                _horizontalAnchorPercentView = value;
                UpdateValues(ModifiedValueType.HorizontalAnchorPercentView);
                NotifyPropertyChanged("HorizontalAnchorPercentView");
                OnRefresh("HorizontalAnchorPercentView");
            }
        }

        /// <summary>
        /// Aspect ratio and stretching exclude each other. Turning this on switches stretching off
        /// with the undo-redo stretching flag cleared for that change. It does not call
        /// UpdateValues, so the size is only brought to the ratio at the next width or height edit.
        /// </summary>
        public bool AspectRatioView
        {
            get { return _aspectRatioView; }
            set
            {
                _aspectRatioView = value;
                if (_aspectRatioView)
                {
                    OKToAddUndoRedoStretchingAction = false;
                    AllowStretchingView = false;
                    OKToAddUndoRedoStretchingAction = true;
                }
                NotifyPropertyChanged("AspectRatioView");
                OnRefresh("AspectRatioView");
            }
        }

        /// <summary>
        /// Saves the bounding size and the old width before changing. The width/height branch of
        /// UpdateValues uses the saved box to move paired anchors by half the change. The
        /// notification comes before UpdateValues here, unlike in the anchor setters.
        /// </summary>
        public double WidthView
        {
            get { return _widthView; }
            set
            {
                _beforeBoundingWidth = _boundingRectangleWidthView;
                _beforeBoundingHeight = _boundingRectangleHeightView;
                PreviousWidth = _widthView;

                _widthView = value;
                NotifyPropertyChanged("WidthView");
                UpdateValues(ModifiedValueType.WidthView);
                OnRefresh("WidthView");
            }
        }

        /// <summary>
        /// Same as WidthView, for the height. Both box dimensions are saved because a rotated box
        /// changes in both.
        /// </summary>
        public double HeightView
        {
            get { return _heightView; }
            set
            {
                _beforeBoundingHeight = BoundingRectangleHeightView;
                _beforeBoundingWidth = BoundingRectangleWidthView;
                PreviousHeight = _heightView;

                _heightView = value;
                NotifyPropertyChanged("HeightView");
                UpdateValues(ModifiedValueType.HeightView);
                OnRefresh("HeightView");
            }
        }

        /// <summary>
        /// Ignores an unchanged value. Otherwise it saves the box before the turn, so UpdateValues
        /// can shift the edge anchors by half of the growth.
        /// </summary>
        public double RotationView
        {
            get { return _rotationView; }
            set
            {
                if (_rotationView != value)
                {
                    _beforeRotationBoundingWidth = BoundingRectangleWidthView;
                    _beforeRotationBoundingHeight = BoundingRectangleHeightView;

                    PreviousAngle = _rotationView;

                    _rotationView = value;
                    NotifyPropertyChanged("RotationView");
                    UpdateValues(ModifiedValueType.RotationView);
                    OnRefresh("RotationView");
                }
            }
        }

        public List<ComboData> UnitsListView
        {
            get { return _unitsListView; }
            set
            {
                _unitsListView = value;
                NotifyPropertyChanged("UnitsListView");
                OnRefresh("UnitsListView");
            }
        }

        /// <summary>
        /// Keeps the outgoing unit in PreviousUnit so UpdateValues can convert anchor lengths from
        /// it. The new value must not be null, since its Index is read immediately.
        /// </summary>
        public ComboData UnitView
        {
            get { return _unitView; }
            set
            {
                PreviousUnit = _unitView;

                _unitView = value;

                PredefinedSelectedValue = _unitView.Index.ToString();

                UpdateValues(ModifiedValueType.UnitView);
                NotifyPropertyChanged("UnitView");
                OnRefresh("UnitView");
            }
        }

        /// <summary>
        /// Notifies only; InternalInitView replaces the group through the field, which raises no
        /// notification.
        /// </summary>
        public TransformGroupData ObjectTransformGroupView
        {
            get { return _objectTransformGroupView; }
            set
            {
                _objectTransformGroupView = value;
                NotifyPropertyChanged("ObjectTransformGroupView");
            }
        } 

        /// <summary>
        /// Read-only. Only InternalInitView replaces the border and visual groups.
        /// </summary>
        public TransformGroupData BorderTransformGroupView
        {
            get { return _borderTransformGroupView; }
        }

        public TransformGroupData VisualTransformGroupView
        {
            get { return _visualTransformGroupView; }
        }

        /// <summary>
        /// Page mode, range and form ID all refresh under the one key "PagesDistribution", so
        /// listeners treat them as a group.
        /// </summary>
        public PagesType PagesView
        {
            get { return _pagesView; }
            set
            {
                _pagesView = value;
                NotifyPropertyChanged("PagesView");
                OnRefresh("PagesDistribution");              
            }
        }
        public string RangePagesView
        {
            get { return _rangePagesView; }
            set
            {
                _rangePagesView = value;
                NotifyPropertyChanged("RangePagesView");
                OnRefresh("PagesDistribution");
            }
        }

        public List<ComboData> PagesListView
        {
            get { return _pagesListView; }
            set
            {
                _pagesListView = value;
                NotifyPropertyChanged("PagesListView");
                OnRefresh("PagesListView");
            }
        }

        public List<ComboData> FormsListView
        {
            get { return _formsListView; }
            set
            {
                _formsListView = value;
                NotifyPropertyChanged("FormsListView");
                OnRefresh("FormsListView");
            }
        }

        public List<ComboData> OrientationListView
        {
            get { return _orientationListView; }
            set
            {
                _orientationListView = value;
                NotifyPropertyChanged("OrientationListView");
                OnRefresh("OrientationListView");
            }
        }

        /// <summary>
        /// Also publishes the selected index as PredefinedSelectedValue. A null value throws,
        /// because its Index is read.
        /// </summary>
        public ComboData SelectedShowOnPageView
        {
            get { return _selectedShowOnPageView; }
            set
            {
                _selectedShowOnPageView = value;                
                PredefinedSelectedValue = _selectedShowOnPageView.Index.ToString();                              
                NotifyPropertyChanged("SelectedShowOnPageView");
                OnRefresh("SelectedShowOnPageView");
            }
        }

        /// <summary>
        /// Publishes the index like SelectedShowOnPageView; here the index is a PageSize ID.
        /// </summary>
        public ComboData SelectedShowOnFormView
        {
            get { return _selectedShowOnFormView; }
            set
            {
                _selectedShowOnFormView = value;
                PredefinedSelectedValue = _selectedShowOnFormView.Index.ToString();
                NotifyPropertyChanged("SelectedShowOnFormView");
                OnRefresh("SelectedShowOnFormView");
            }
        }

        /// <summary>
        /// The published index is a PagesType number, not a list position.
        /// </summary>
        public ComboData SelectedShowOnOrientationView
        {
            get { return _selectedShowOnOrientationView; }
            set
            {
                _selectedShowOnOrientationView = value;
                PredefinedSelectedValue = _selectedShowOnOrientationView.Index.ToString();
                NotifyPropertyChanged("SelectedShowOnOrientationView");
                OnRefresh("SelectedShowOnOrientationView");
            }
        }


        /// <summary>
        /// Notifies under its own name but refreshes under the shared "PagesDistribution" key.
        /// </summary>
        public int ShowOnFormID
        {
            get { return _showOnFormID; }
            set
            {
                _showOnFormID = value;
                NotifyPropertyChanged("ShowOnFormID");
                OnRefresh("PagesDistribution");
            }
        }

        public bool UseBorderView
        {
            get { return _useBorderView; }
            set
            {
                _useBorderView = value;
                NotifyPropertyChanged("UseBorderView");
                OnRefresh("UseBorderView");
            }
        }

        /// <summary>
        /// Changing the form size only notifies. Anchors are recalculated only when a later
        /// UpdateValues call runs, for example through ToBeUpdated.
        /// </summary>
        public double FormWidthView
        {
            get { return _formWidthView; }
            set
            {
                _formWidthView = value;
                NotifyPropertyChanged("FormWidthView");
            }
        }

        public double FormHeightView
        {
            get { return _formHeightView; }
            set
            {
                _formHeightView = value;
                NotifyPropertyChanged("FormHeightView");
            }
        }

        public double OriginalWidthView
        {
            get { return _originalWidthView; }
            set
            {
                _originalWidthView = value;
                NotifyPropertyChanged("OriginalWidthView");
            }
        }

        public double OriginalHeightView
        {
            get { return _originalHeightView; }
            set
            {
                _originalHeightView = value;
                NotifyPropertyChanged("OriginalHeightView");
            }
        }

        /// <summary>
        /// Notifies only. UpdateValues assigns it while recomputing, so setting it does not start a
        /// recalculation itself.
        /// </summary>
        public double BoundingRectangleWidthView
        {
            get { return _boundingRectangleWidthView; }
            set
            {
                _boundingRectangleWidthView = value;
                NotifyPropertyChanged("BoundingRectangleWidthView");
            }
        }

        public double BoundingRectangleHeightView
        {
            get { return _boundingRectangleHeightView; }
            set
            {
                _boundingRectangleHeightView = value;
                NotifyPropertyChanged("BoundingRectangleHeightView");
            }
        }

        /// <summary>
        /// Page width in DIP. While it is zero, the horizontal centre-anchor derivation and the
        /// stretching anchor updates skip their work.
        /// </summary>
        public double PageWidthView
        {
            get { return _pagewidthView; }
            set 
            {
                _pagewidthView = value;
                NotifyPropertyChanged("PageWidthView");
            }
        }

        public double PageHeightView
        {
            get { return _pageHeightView; }
            set 
            {
                _pageHeightView = value;
                NotifyPropertyChanged("PageHeightView");
            }
        }

        public int ZIndexView
        {
            get { return _zIndexView; }
            set 
            {
                _zIndexView = value;
                NotifyPropertyChanged("ZIndexView");
            }
        }

        public bool WidthHeightSetView
        {
            get { return _widthHeightSetView; }
            set
            {
                _widthHeightSetView = value;
                NotifyPropertyChanged("WidthHeightSetView");
            }
        }

        public List<ComboData> BorderPositionsListView
        {
            get { return _borderPositionsListView; }
            set
            {
                _borderPositionsListView = value;
                NotifyPropertyChanged("BorderPositionsListView");
                OnRefresh("BorderPositionsListView");
            }
        }

        /// <summary>
        /// Publishes its index like the page selections; the index is cast to BorderPosition when
        /// stored.
        /// </summary>
        public ComboData BorderPositionView
        {
            get { return _borderPositionView; }
            set
            {
                _borderPositionView = value;
                PredefinedSelectedValue = _borderPositionView.Index.ToString();
                NotifyPropertyChanged("BorderPositionView");
                OnRefresh("BorderPositionView");
            }
        }

        /// <summary>
        /// The notification is raised with StoreEnabled false, and StoreEnabled is then restored to
        /// whatever it was before, even if that was already false.
        /// </summary>
        public bool WidthPercentageCheckView
        {
            get { return _widthPercentageCheckView; }
            set
            {
                bool bStoredEnabled = StoreEnabled;
                StoreEnabled = false;

                _widthPercentageCheckView = value;

                NotifyPropertyChanged("WidthPercentageCheckView");
                StoreEnabled = bStoredEnabled;
            }
        }

        public bool HeightPercentageCheckView
        {
            get { return _heightPercentageCheckView; }
            set
            {
                bool bStoredEnabled = StoreEnabled;
                StoreEnabled = false;

                _heightPercentageCheckView = value;

                NotifyPropertyChanged("HeightPercentageCheckView");
                StoreEnabled = bStoredEnabled;
            }
        }

        /// <summary>
        /// Same StoreEnabled handling as the percentage checks.
        /// </summary>
        public bool AllowSizeInUnits
        {
            get { return _allowSizeInUnits; }
            set
            {
                bool bStoredEnabled = StoreEnabled;
                StoreEnabled = false;

                _allowSizeInUnits = value;

                NotifyPropertyChanged("AllowSizeInUnits");
                StoreEnabled = bStoredEnabled;
            }
        }

        /// <summary>
        /// Acts only on a real change. Switching on captures the current box (as the initial size
        /// unless undo-redo is replaying) and the form size as references for later stretch
        /// factors, and turns the aspect ratio off. Switching off resets all four stretch factors
        /// to 1 and moves paired anchors so the unstretched object sits centred in its old span.
        /// </summary>
        public bool AllowStretchingView
        {
            get { return _allowStretchingView; }
            set
            {
                if (_allowStretchingView != value)
                {
                    StretchingModeChanged = true;
                    // The snapshot is taken before anything changes, so it holds the factors the
                    // object had before this switch.
                    SetPreviousStretchingValues();
                    _allowStretchingView = value;
                    // Records the aspect-ratio flag as it was before this change possibly turns it
                    // off.
                    PreviousAspectRatio = AspectRatioView;
                    if (_allowStretchingView)
                    {
                        if (!UndoRedoStretching)
                        {
                            InitialBoundingRectangleWidth = BoundingRectangleWidthView;
                            InitialBoundingRectangleHeight = BoundingRectangleHeightView;
                        }
                        // The temporary values are recaptured every time, even during undo-redo,
                        // because the anchor-driven stretch formulas divide by them.
                        TempInitialBoundingRectangleWidth = BoundingRectangleWidthView;
                        TempInitialBoundingRectangleHeight = BoundingRectangleHeightView;
                        
                        // The skew calculations compare the current form size against this one.
                        InitialFormWidthView = FormWidthView;
                        InitialFormHeightView = FormHeightView;
                        if (AspectRatioView)
                        {
                            OKToAddUndoRedoAspectRatioAction = false;
                            AspectRatioView = false;
                            OKToAddUndoRedoAspectRatioAction = true;
                        }                       
                    }
                    else
                    {                       
                        // Clearing okToSetPreviousStretch stops the four setters below from
                        // overwriting the snapshot just taken. The factors return to 1 before the
                        // anchors are re-derived from the unstretched box.
                        okToSetPreviousStretch = false;
                        XStretchingView = 1;
                        YStretchingView = 1;
                        RotationXStretchingView = 1;
                        RotationYStretchingView = 1;
                        okToSetPreviousStretch = true;
                        UpdateAnchorsValuesByPairsAfterNoStretching();
                    }

                    NotifyPropertyChanged("AllowStretchingView");
                    OnRefresh("AllowStretchingView");
                }
            }
        }

        public double InitialFormWidthView
        {
            get { return _initialFormWidthView; }
            set
            {
                _initialFormWidthView = value;
                NotifyPropertyChanged("InitialFormWidthView");
            }
        }

        public double InitialFormHeightView
        {
            get { return _initialFormHeightView; }
            set
            {
                _initialFormHeightView = value;
                NotifyPropertyChanged("InitialFormHeightView");
            }
        }

        /// <summary>
        /// Records the previous factors, then, unless ChangingFormStretching is set, refits both
        /// anchor pairs to the newly stretched box.
        /// </summary>
        public double XStretchingView
        {
            get { return _xStretchingView; }
            set
            {
                if (okToSetPreviousStretch)
                {
                    PreviousXStretching = XStretchingView;
                    PreviousResizeXStretching = XStretchingView;
                    PreviousResizeYStretching = YStretchingView;
                }
                _xStretchingView = value;
                if (!ChangingFormStretching)
                {
                    UpdateAnchorsValuesByPairsAfterStretching();
                }
                NotifyPropertyChanged("XStretchingView");
                OnRefresh("XStretchingView");
            }
        }

        public double YStretchingView
        {
            get { return _yStretchingView; }
            set
            {               
                if (okToSetPreviousStretch)
                {
                    PreviousYStretching = YStretchingView;
                    PreviousResizeXStretching = XStretchingView;
                    PreviousResizeYStretching = YStretchingView;
                }
                _yStretchingView = value;
                if (!ChangingFormStretching)
                {
                    UpdateAnchorsValuesByPairsAfterStretching();
                }
                NotifyPropertyChanged("YStretchingView");
                OnRefresh("YStretchingView");
            }
        }

        /// <summary>
        /// Records the previous value only; unlike XStretchingView it moves no anchor.
        /// </summary>
        public double RotationXStretchingView
        {
            get { return _rotationXStretchingView; }
            set
            {
                if (okToSetPreviousStretch)
                {
                    PreviousRotationXStretching = RotationXStretchingView;
                }
                _rotationXStretchingView = value;

                NotifyPropertyChanged("RotationXStretchingView");
                OnRefresh("RotationXStretchingView");
            }
        }

        public double RotationYStretchingView
        {
            get { return _rotationYStretchingView; }
            set
            {
                if (okToSetPreviousStretch)
                {
                    PreviousRotationYStretching = RotationYStretchingView;
                }
                _rotationYStretchingView = value;
                
                NotifyPropertyChanged("RotationYStretchingView");
                OnRefresh("RotationYStretchingView");
            }
        }

        /// <summary>
        /// Saves the outgoing value in PreviousInitialBoundingRectangleWidth on every assignment,
        /// including the ones made during load.
        /// </summary>
        public double InitialBoundingRectangleWidth
        {
            get { return _initialBoundingRectangleWidth; }
            set
            {
                PreviousInitialBoundingRectangleWidth = InitialBoundingRectangleWidth;
                _initialBoundingRectangleWidth = value;
                NotifyPropertyChanged("InitialBoundingRectangleWidth");
            }
        }

        public double InitialBoundingRectangleHeight
        {
            get { return _initialBoundingRectangleHeight; }
            set
            {
                PreviousInitialBoundingRectangleHeight = InitialBoundingRectangleHeight;
                _initialBoundingRectangleHeight = value;
                NotifyPropertyChanged("InitialBoundingRectangleHeight");
            }
        }

        public double TempInitialBoundingRectangleWidth
        {
            get { return _tempInitialBoundingRectangleWidth; }
            set
            {
                _tempInitialBoundingRectangleWidth = value;
                NotifyPropertyChanged("TempInitialBoundingRectangleWidth");
            }
        }

        public double TempInitialBoundingRectangleHeight
        {
            get { return _tempInitialBoundingRectangleHeight; }
            set
            {
                _tempInitialBoundingRectangleHeight = value;
                NotifyPropertyChanged("TempInitialBoundingRectangleHeight");
            }
        }

        /// <summary>
        /// Computed on every read from the current size, unit, form, rotation and stretch values
        /// through GetSizeControlValue.
        /// </summary>
        public double WidthAtomValue
        {
            get 
            { 
                return GetSizeControlValue(WidthView, UnitView, FormWidthView, WidthPercentageCheckView, 
                                     HeightView, RotationView, RotationXStretchingView, XStretchingView, FormHeightView); 
            }
            set { _widthAtomValue = value; }
        }

        /// <summary>
        /// Height counterpart of WidthAtomValue: width and height swap roles in the arguments, and
        /// the Y stretch factors are used.
        /// </summary>
        public double HeightAtomValue
        {
            get 
            {
                return GetSizeControlValue(HeightView, UnitView, FormHeightView, HeightPercentageCheckView,
                                     WidthView, RotationView, RotationYStretchingView, YStretchingView, FormWidthView);
            }
            set { _heightAtomValue = value; }
        }

        /// <summary>
        /// The Previous* properties only store and notify. They hold the snapshots taken by the
        /// setters and by SetPreviousStretchingValues.
        /// </summary>
        public double PreviousRotationXStretching
        {
            get { return _previousRotationXStretching; }
            set
            {
                _previousRotationXStretching = value;
                NotifyPropertyChanged("PreviousRotationXStretching");
            }
        }

        public double PreviousRotationYStretching
        {
            get { return _previousRotationYStretching; }
            set
            {
                _previousRotationYStretching = value;
                NotifyPropertyChanged("PreviousRotationYStretching");
            }
        }

        public double PreviousXStretching
        {
            get { return _previousXStretching; }
            set
            {
                _previousXStretching = value;
                NotifyPropertyChanged("PreviousXStretching");
            }
        }

        public double PreviousYStretching
        {
            get { return _previousYStretching; }
            set
            {
                _previousYStretching = value;
                NotifyPropertyChanged("PreviousYStretching");
            }
        }

        public double PreviousResizeXStretching
        {
            get { return _previousResizeXStretching; }
            set
            {
                _previousResizeXStretching = value;
                NotifyPropertyChanged("PreviousResizeXStretching");
            }
        }

        public double PreviousResizeYStretching
        {
            get { return _previousResizeYStretching; }
            set
            {
                _previousResizeYStretching = value;
                NotifyPropertyChanged("PreviousResizeYStretching");
            }
        }

        public double PreviousInitialBoundingRectangleWidth
        {
            get { return _previousInitialBoundingRectangleWidth; }
            set
            {
                _previousInitialBoundingRectangleWidth = value;
                NotifyPropertyChanged("PreviousInitialBoundingRectangleWidth");
            }
        }

        public double PreviousInitialBoundingRectangleHeight
        {
            get { return _previousInitialBoundingRectangleHeight; }
            set
            {
                _previousInitialBoundingRectangleHeight = value;
                NotifyPropertyChanged("PreviousInitialBoundingRectangleHeight");
            }
        }

        /// <summary>
        /// AllowStretchingView reads this to decide whether to keep the captured
        /// InitialBoundingRectangle values.
        /// </summary>
        public bool UndoRedoStretching
        {
            get { return _undoRedoStretching; }
            set
            {
                _undoRedoStretching = value;

                NotifyPropertyChanged("UndoRedoStretching");
            }
        }

        /// <summary>
        /// Unlike the other properties, it raises no change notification.
        /// </summary>
        public int Orientation
        {
            get { return _orientation; }
            set { _orientation = value; } 
        }

        public double PreviousWidth
        {
            get { return _previousWidth; }
            set
            {
                _previousWidth = value;
                NotifyPropertyChanged("PreviousWidth");
            }
        }

        public double PreviousHeight
        {
            get { return _previousHeight; }
            set
            {
                _previousHeight = value;
                NotifyPropertyChanged("PreviousHeight");
            }
        }

        /// <summary>
        /// Set by the matching edge-anchor setter just before the value changes.
        /// </summary>
        public double PreviousLeftAnchorValue
        {
            get { return _previousLeftAnchorValue; }
            set
            {
                _previousLeftAnchorValue = value;
                NotifyPropertyChanged("PreviousLeftAnchorValue");
            }
        }

        public double PreviousRightAnchorValue
        {
            get { return _previousRightAnchorValue; }
            set
            {
                _previousRightAnchorValue = value;
                NotifyPropertyChanged("PreviousRightAnchorValue");
            }
        }

        public double PreviousTopAnchorValue
        {
            get { return _previousTopAnchorValue; }
            set
            {
                _previousTopAnchorValue = value;
                NotifyPropertyChanged("PreviousTopAnchorValue");
            }
        }

        public double PreviousBottomAnchorValue
        {
            get { return _previousBottomAnchorValue; }
            set
            {
                _previousBottomAnchorValue = value;
                NotifyPropertyChanged("PreviousBottomAnchorValue");
            }
        }

        public double PreviousVerticalAnchorValue
        {
            get { return _previousVerticalAnchorValue; }
            set
            {
                _previousVerticalAnchorValue = value;
                NotifyPropertyChanged("PreviousVerticalAnchorValue");
            }
        }

        public double PreviousHorizontalAnchorValue
        {
            get { return _previousHorizontalAnchorValue; }
            set
            {
                _previousHorizontalAnchorValue = value;
                NotifyPropertyChanged("PreviousHorizontalAnchorValue");
            }
        }

        /// <summary>
        /// Set by RotationView before a real change.
        /// </summary>
        public double PreviousAngle
        {
            get { return _previousAngle; }
            set
            {
                _previousAngle = value;
                NotifyPropertyChanged("PreviousAngle");
            }
        }

        #region METHODS
        /// <summary>
        /// Extent of the rotated, stretched object along one form axis. In percentage mode the
        /// result is that extent as a percentage of formSize. Otherwise each fraction is first
        /// turned into a length in the selected unit by PercentToOffset, then combined. Example
        /// (percentage, no stretch): size 0.5 of a 210 form and otherSize 0.2 of a 297 form at 90°
        /// give (0 + 0.2·297)/210·100 ≈ 28.3.
        /// </summary>
        private double GetSizeControlValue(double size, ComboData unitView, double formSize, bool sizePercentageCheck, double otherSize, double rotation, double rotationStretch, double stretch, double formOtherSize)
        {
            double temp = 0;

            if (sizePercentageCheck)
            {

                temp = ((Math.Abs(Math.Cos(rotation * Math.PI / 180)) * size * formSize) + 
                     (Math.Abs(Math.Sin(rotation * Math.PI / 180)) * otherSize * formOtherSize)) * rotationStretch * stretch / formSize;
                temp *= 100;
            }
            else
            {
                temp = (Math.Abs(Math.Cos(rotation * Math.PI / 180)) * Convertors.PercentToOffset((MeasurementUnit) unitView.Index, size, formSize) +
                   Math.Abs(Math.Sin(rotation * Math.PI / 180)) * Convertors.PercentToOffset((MeasurementUnit) unitView.Index, otherSize, formOtherSize)) *
                   rotationStretch * stretch;
            }
            return temp;
        }

        /// <summary>
        /// Asks for a resize undo step through OnRefresh("AddResizeAction"), except while
        /// _modifyInWorkspace is set.
        /// </summary>
        internal void AddNewUndoRedoAction()
        {
            if (!_modifyInWorkspace)
            {
                OnRefresh("AddResizeAction");
            }
        }
        #endregion

        #region Update Logic Methods
        //UpdateValues
        private void UpdateValues(ModifiedValueType sender)
        {
            // Applies the consequences of one property change, named by sender. Blocks run in a
            // set order, and many are guarded by _finishedUpdate. Each such block clears the
            // guard, assigns properties whose setters call this method again, and sets the guard
            // back, so those nested calls skip the guarded blocks. The guard's entry value is kept
            // for the catch below.
            bool finishedOnEntry = _finishedUpdate;
            try
            {
                // Any pending orientation update runs first, before the sender-specific blocks
                // read the anchors.
                UpdateAfterFormOrientationChanged();
                // Converts each checked length anchor from the previous unit to the new one;
                // percentages need no conversion. Example: a left anchor of 1 in becomes 25.4 when
                // millimetres are chosen. This runs only outside other recalculations, and not at
                // all while PreviousUnit is null.
                if (sender == ModifiedValueType.UnitView && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (PreviousUnit != null)
                    {
                        if (LeftAnchorCheckView && !LeftAnchorPercentView)
                        {
                            LeftAnchorValueView = Convertors.ConvertValueInUnit((MeasurementUnit)PreviousUnit.Index,
                                                                              (MeasurementUnit)_unitView.Index,
                                                                              LeftAnchorValueView);
                        }
                        if (RightAnchorCheckView && !RightAnchorPercentView)
                        {
                            RightAnchorValueView = Convertors.ConvertValueInUnit((MeasurementUnit)PreviousUnit.Index,
                                                                               (MeasurementUnit)_unitView.Index,
                                                                               RightAnchorValueView);
                        }
                        if (TopAnchorCheckView && !TopAnchorPercentView)
                        {
                            TopAnchorValueView = Convertors.ConvertValueInUnit((MeasurementUnit)PreviousUnit.Index,
                                                                             (MeasurementUnit)_unitView.Index,
                                                                             TopAnchorValueView);
                        }
                        if (BottomAnchorCheckView && !BottomAnchorPercentView)
                        {
                            BottomAnchorValueView = Convertors.ConvertValueInUnit((MeasurementUnit)PreviousUnit.Index,
                                                                                (MeasurementUnit)_unitView.Index,
                                                                                BottomAnchorValueView);
                        }
                        if (VerticalAnchorCheckView && !VerticalAnchorPercentView)
                        {
                            VerticalAnchorValueView = Convertors.ConvertValueInUnit((MeasurementUnit)PreviousUnit.Index,
                                                                                  (MeasurementUnit)_unitView.Index,
                                                                                  VerticalAnchorValueView);
                        }
                        if (HorizontalAnchorCheckView && !HorizontalAnchorPercentView)
                        {
                            HorizontalAnchorValueView = Convertors.ConvertValueInUnit((MeasurementUnit)PreviousUnit.Index,
                                                                                    (MeasurementUnit)_unitView.Index,
                                                                                    HorizontalAnchorValueView);
                        }
                    }
                    _finishedUpdate = true;
                }

                // Checking left or right unchecks the centre anchor. This block does not test
                // _finishedUpdate, so it also runs inside nested calls. HorizontalAnchorValueView
                // keeps its value, which the left/right derivations below rely on.
                if (sender == ModifiedValueType.LeftAnchorCheckView || sender == ModifiedValueType.RightAnchorCheckView)
                {
                    if (LeftAnchorCheckView || RightAnchorCheckView)
                    {
                        _finishedUpdate = false;
                        if (HorizontalAnchorCheckView == true)
                        {
                            HorizontalAnchorCheckView = false;
                        }
                        _finishedUpdate = true;
                    }
                }

                // Vertical counterpart: checking top or bottom unchecks the vertical centre
                // anchor.
                if (sender == ModifiedValueType.TopAnchorCheckView || sender == ModifiedValueType.BottomAnchorCheckView)
                {
                    if (TopAnchorCheckView || BottomAnchorCheckView)
                    {
                        _finishedUpdate = false;
                        if (VerticalAnchorCheckView == true)
                        {
                            VerticalAnchorCheckView = false;
                        }
                        _finishedUpdate = true;
                    }
                }

                // Unchecking left while right is off turns the centre anchor on at the object's
                // current centre, measured from the page centre with rightward positive: −0.5 +
                // left fraction + half the stretched box width. Example: left 0.1 and a box 0.4 of
                // the page, unstretched, give −0.5 + 0.1 + 0.2 = −0.2. In percentage mode that
                // becomes −20.
                if (sender == ModifiedValueType.LeftAnchorCheckView && UnitView != null && RightAnchorCheckView == false && LeftAnchorCheckView == false)
                {
                    _finishedUpdate = false;
                    HorizontalAnchorCheckView = true;
                  
                    HorizontalAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, -0.5 + Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView, FormWidthView, (MeasurementUnit) UnitView.Index) + XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / 2 / PageWidthView, FormWidthView);
                    if (HorizontalAnchorPercentView)
                    {
                        HorizontalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, HorizontalAnchorValueView, FormWidthView) * 100;
                    }
                    _finishedUpdate = true;
                }
                // Mirror for the right edge: 0.5 − right fraction − half the box width. Right 0.1
                // with a 0.4 box gives 0.2, a centre to the right of the page centre.
                if (sender == ModifiedValueType.RightAnchorCheckView && UnitView != null && RightAnchorCheckView == false && LeftAnchorCheckView == false)
                {
                    _finishedUpdate = false;
                    HorizontalAnchorCheckView = true;
                   
                    HorizontalAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, 0.5 - Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView, FormWidthView, (MeasurementUnit) UnitView.Index) - XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / 2 / PageWidthView, FormWidthView);
                    if (HorizontalAnchorPercentView)
                    {
                        HorizontalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, HorizontalAnchorValueView, FormWidthView) * 100;
                    }
                    _finishedUpdate = true;
                }
                // Vertical centre from the top edge: 0.5 − top − half the stretched box height, so
                // positive values lie above the page centre. Top 0.1 with a 0.4 box gives 0.2.
                if (sender == ModifiedValueType.TopAnchorCheckView && UnitView != null && TopAnchorCheckView == false && BottomAnchorCheckView == false)
                {
                    _finishedUpdate = false;
                    VerticalAnchorCheckView = true;
                    
                    VerticalAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, 0.5 - Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView, FormHeightView, (MeasurementUnit) UnitView.Index) - YStretchingView * RotationYStretchingView * BoundingRectangleHeightView / 2 / PageHeightView, FormHeightView);
                    if (VerticalAnchorPercentView)
                    {
                        VerticalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, VerticalAnchorValueView, FormHeightView) * 100;
                    }
                    _finishedUpdate = true;
                }
                // From the bottom edge: −0.5 + bottom + half the box height. Bottom 0.1 with a 0.4
                // box gives −0.2, below the centre.
                if (sender == ModifiedValueType.BottomAnchorCheckView && UnitView != null && TopAnchorCheckView == false && BottomAnchorCheckView == false)
                {
                    _finishedUpdate = false;
                    VerticalAnchorCheckView = true;
                    VerticalAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, -0.5 + Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView, FormHeightView, (MeasurementUnit) UnitView.Index) + YStretchingView * RotationYStretchingView * BoundingRectangleHeightView / 2 / PageHeightView, FormHeightView);
                    if (VerticalAnchorPercentView)
                    {
                        VerticalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, VerticalAnchorValueView, FormHeightView) * 100;
                    }
                    _finishedUpdate = true;
                }
                // When both left and right are pinned, moving the left edge resizes the object, or
                // changes its stretch factor, instead of moving it. This is skipped during
                // workspace edits and inside nested recalculations.
                if (sender == ModifiedValueType.LeftAnchorValueView && LeftAnchorCheckView && _finishedUpdate && (RightAnchorCheckView && !_modifyInWorkspace) && UnitView != null)
                {
                    _finishedUpdate = false;
                    UpdateSizeWhenLeftChanges();
                    _finishedUpdate = true;
                }
                // Same rule for the right edge, through UpdateSizeWhenRightChanges.
                if (sender == ModifiedValueType.RightAnchorValueView && RightAnchorCheckView && _finishedUpdate && (LeftAnchorCheckView && !_modifyInWorkspace) && UnitView != null)
                {
                    _finishedUpdate = false;
                    UpdateSizeWhenRightChanges();
                    _finishedUpdate = true;
                }
                // Top edge with bottom pinned resizes vertically through UpdateSizeWhenTopChanges.
                if (sender == ModifiedValueType.TopAnchorValueView && TopAnchorCheckView && _finishedUpdate && (BottomAnchorCheckView && !_modifyInWorkspace) && UnitView != null)
                {
                    _finishedUpdate = false;
                    UpdateSizeWhenTopChanges();
                    _finishedUpdate = true;
                }
                if (sender == ModifiedValueType.BottomAnchorValueView && BottomAnchorCheckView && _finishedUpdate && (TopAnchorCheckView && !_modifyInWorkspace) && UnitView != null)
                {
                    _finishedUpdate = false;
                    UpdateSizeWhenBottomChanges();
                    _finishedUpdate = true;
                }
                // A newly checked left anchor gets a value that keeps the object where it is. With
                // right also checked, it is 1 − right − stretched box width (right 0.1 and box 0.5
                // give 0.4). Otherwise it comes from the centre anchor as 0.5 + centre − half the
                // box (centre −0.2 and box 0.4 give 0.1). The block above unchecked the centre
                // anchor, but it still holds its value.
                if (sender == ModifiedValueType.LeftAnchorCheckView && LeftAnchorCheckView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (RightAnchorCheckView)
                    {
                        LeftAnchorValueView = 
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, 
                                                   1 - Convertors.GetAnchorValue(RightAnchorPercentView, 
                                                                              RightAnchorValueView, FormWidthView, 
                                                                              (MeasurementUnit) UnitView.Index)
                                                   - XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / PageWidthView,
                                                   FormWidthView);
                    }
                    else
                    {
                        LeftAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   0.5 + Convertors.GetAnchorValue(HorizontalAnchorPercentView,
                                                                        HorizontalAnchorValueView, FormWidthView,
                                                                        (MeasurementUnit) UnitView.Index)
                                                   - XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / 2  / PageWidthView,
                                                   FormWidthView);
                    }
                    // The value computed above is a length, so a percentage-mode anchor is
                    // converted back and scaled to the 0 to 100 range.
                    if (LeftAnchorPercentView)
                    {
                        LeftAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, LeftAnchorValueView, FormWidthView) * 100;
                    }

                    _finishedUpdate = true;
                }
                // Right edge: 1 − left − box when left is checked, otherwise 0.5 − centre − half
                // the box. A centre of 0.2 with a 0.4 box gives 0.1.
                if (sender == ModifiedValueType.RightAnchorCheckView && RightAnchorCheckView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (LeftAnchorCheckView)
                    {
                        RightAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   1 - Convertors.GetAnchorValue(LeftAnchorPercentView, 
                                                                LeftAnchorValueView, 
                                                                FormWidthView, 
                                                                (MeasurementUnit) UnitView.Index) 
                                                   - XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / PageWidthView,
                                                   FormWidthView);
                    }
                    else
                    {
                        RightAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   0.5 - Convertors.GetAnchorValue(HorizontalAnchorPercentView, 
                                                                        HorizontalAnchorValueView,  
                                                                        FormWidthView, 
                                                                        (MeasurementUnit) UnitView.Index)
                                                   - XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / 2 / PageWidthView,
                                                   FormWidthView);
                    }
                    if (RightAnchorPercentView)
                    {
                        RightAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, RightAnchorValueView, FormWidthView) * 100;
                    }

                    _finishedUpdate = true;
                }
                // Top edge: 1 − bottom − box height when bottom is checked, otherwise 0.5 −
                // vertical centre − half the box height.
                if (sender == ModifiedValueType.TopAnchorCheckView && TopAnchorCheckView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (BottomAnchorCheckView )
                    {
                        TopAnchorValueView =
                           Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                  1 - Convertors.GetAnchorValue(BottomAnchorPercentView,
                                                                                BottomAnchorValueView,  
                                                                                FormHeightView,
                                                                                (MeasurementUnit) UnitView.Index)
                                                  - YStretchingView*RotationYStretchingView * BoundingRectangleHeightView / PageHeightView,
                                                  FormHeightView);
                    }
                    else
                    {
                        TopAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                  0.5 - Convertors.GetAnchorValue(VerticalAnchorPercentView, 
                                                                                  VerticalAnchorValueView,  
                                                                                  FormHeightView, 
                                                                                  (MeasurementUnit) UnitView.Index)
                                                  - YStretchingView * RotationYStretchingView * BoundingRectangleHeightView / 2 / PageHeightView,
                                                  FormHeightView);
                    }
                    if(TopAnchorPercentView)
                    {
                        TopAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, TopAnchorValueView, FormHeightView) * 100;
                    }

                    _finishedUpdate = true;
                }
                // Bottom edge: 1 − top − box height, or 0.5 + vertical centre − half the box
                // height. A centre of −0.2 with a 0.4 box gives 0.1.
                if (sender == ModifiedValueType.BottomAnchorCheckView && BottomAnchorCheckView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (TopAnchorCheckView)
                    {
                        BottomAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   1 - Convertors.GetAnchorValue(TopAnchorPercentView, 
                                                                                TopAnchorValueView, 
                                                                                FormHeightView, (MeasurementUnit) UnitView.Index)
                                                   - YStretchingView*RotationYStretchingView*BoundingRectangleHeightView / PageHeightView,
                                                   FormHeightView);
                    }
                    else
                    {
                        BottomAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   0.5 + Convertors.GetAnchorValue(VerticalAnchorPercentView, 
                                                                                  VerticalAnchorValueView,  
                                                                                  FormHeightView, 
                                                                                  (MeasurementUnit) UnitView.Index)
                                                   - YStretchingView * RotationYStretchingView * BoundingRectangleHeightView / 2 / PageHeightView,
                                                   FormHeightView);
                    }
                    if (BottomAnchorPercentView)
                    {
                        BottomAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, BottomAnchorValueView, FormHeightView) * 100;
                    }

                    _finishedUpdate = true;
                }
                // A newly checked vertical anchor is placed at the current centre, derived from
                // top if checked, else from bottom; with neither checked, the value stays as it
                // was. This runs before the block below unchecks top and bottom, so they are still
                // usable here. A non-zero page height is required.
                if (sender == ModifiedValueType.VerticalAnchorCheckView && VerticalAnchorCheckView && PageHeightView != 0 && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (TopAnchorCheckView)
                    {
                        VerticalAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   0.5 - Convertors.GetAnchorValue(TopAnchorPercentView, 
                                                                                TopAnchorValueView, 
                                                                                FormHeightView, (MeasurementUnit) UnitView.Index) - YStretchingView * RotationYStretchingView * BoundingRectangleHeightView / 2 / PageHeightView,
                                                   FormHeightView);
                    }
                    else if (BottomAnchorCheckView)
                    {
                        VerticalAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   -0.5 + Convertors.GetAnchorValue(BottomAnchorPercentView, 
                                                                                 BottomAnchorValueView, 
                                                                                 FormHeightView, (MeasurementUnit) UnitView.Index) + YStretchingView * RotationYStretchingView * BoundingRectangleHeightView / 2 / PageHeightView,
                                                   FormHeightView);
                    }
                    if (VerticalAnchorPercentView)
                    {
                        VerticalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, VerticalAnchorValueView, FormHeightView) * 100;
                    }

                    _finishedUpdate = true;
                }
                // Horizontal counterpart, derived from left or else right, requiring a non-zero
                // page width.
                if (sender == ModifiedValueType.HorizontalAnchorCheckView && HorizontalAnchorCheckView && PageWidthView != 0 && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (LeftAnchorCheckView)
                    {
                        HorizontalAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   -0.5 + Convertors.GetAnchorValue(LeftAnchorPercentView, 
                                                                                 LeftAnchorValueView, FormWidthView,
                                                                                 (MeasurementUnit) UnitView.Index) + XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / 2  / PageWidthView,
                                                   FormWidthView);
                    }
                    else if (RightAnchorCheckView)
                    {
                        HorizontalAnchorValueView =
                            Convertors.PercentToOffset((MeasurementUnit)UnitView.Index,
                                                   0.5 - Convertors.GetAnchorValue(RightAnchorPercentView, 
                                                                                 RightAnchorValueView, 
                                                                                 FormWidthView, (MeasurementUnit) UnitView.Index) - XStretchingView * RotationXStretchingView * BoundingRectangleWidthView / 2 / PageWidthView,
                                                   FormWidthView);
                    }
                    if (HorizontalAnchorPercentView)
                    {
                        HorizontalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, HorizontalAnchorValueView, FormWidthView) * 100;
                    }

                    _finishedUpdate = true; 
                }

                // Checking the vertical anchor clears top and bottom. If none of the three is
                // checked afterwards, vertical is checked again, so unchecking it alone is undone.
                if (sender == ModifiedValueType.VerticalAnchorCheckView && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (VerticalAnchorCheckView)
                    {
                        if (TopAnchorCheckView)
                        {
                            TopAnchorCheckView = false;
                        }
                        if (BottomAnchorCheckView)
                        {
                            BottomAnchorCheckView = false;
                        }
                    }
                    if (VerticalAnchorCheckView == false && TopAnchorCheckView == false && BottomAnchorCheckView == false)
                    {
                        VerticalAnchorCheckView = true;
                    }
                    _finishedUpdate = true; 
                }

                // Same exclusivity between the horizontal anchor and the left and right edges.
                if (sender == ModifiedValueType.HorizontalAnchorCheckView && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (HorizontalAnchorCheckView)
                    {
                        if (LeftAnchorCheckView)
                        {
                            LeftAnchorCheckView = false;
                        }
                        if (RightAnchorCheckView)
                        {
                            RightAnchorCheckView = false;
                        }
                    }
                    if (HorizontalAnchorCheckView == false && RightAnchorCheckView == false && LeftAnchorCheckView == false)
                    {
                        HorizontalAnchorCheckView = true;
                    }
                    _finishedUpdate = true; 
                }

                // Re-expresses the left value in its new mode against the form width. Going to
                // percent, 21 mm on a form 210 mm wide becomes 10; going back to a length, 10
                // becomes 21 mm.
                if (sender == ModifiedValueType.LeftAnchorPercentView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if(LeftAnchorPercentView)//previous mode was in offset
                    {
                        LeftAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, LeftAnchorValueView, FormWidthView) * 100;
                    }
                    else
                    {
                        LeftAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, LeftAnchorValueView, FormWidthView) / 100;
                    }
                    
                    _finishedUpdate = true; 
                }
              
                // Right edge mode change, also measured against the form width.
                if (sender == ModifiedValueType.RightAnchorPercentView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (RightAnchorPercentView)//previous mode was in offset
                    {
                        RightAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, RightAnchorValueView, FormWidthView) * 100;
                    }
                    else
                    {
                        RightAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, RightAnchorValueView, FormWidthView) / 100;
                    }
                    _finishedUpdate = true;
                }

                // Top and bottom mode changes are measured against the form height.
                if (sender == ModifiedValueType.TopAnchorPercentView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (TopAnchorPercentView)//previous mode was in offset
                    {
                        TopAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, TopAnchorValueView, FormHeightView) * 100;
                    }
                    else
                    {
                        TopAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, TopAnchorValueView, FormHeightView) / 100;
                    }
                    _finishedUpdate = true;
                }

                if (sender == ModifiedValueType.BottomAnchorPercentView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (BottomAnchorPercentView)//previous mode was in offset
                    {
                        BottomAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, BottomAnchorValueView, FormHeightView) * 100;
                    }
                    else
                    {
                        BottomAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, BottomAnchorValueView, FormHeightView) / 100;
                    }
                    _finishedUpdate = true;
                }

                if (sender == ModifiedValueType.VerticalAnchorPercentView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (VerticalAnchorPercentView)//previous mode was in offset
                    {
                        VerticalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, VerticalAnchorValueView, FormHeightView) * 100;
                    }
                    else
                    {
                        VerticalAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, VerticalAnchorValueView, FormHeightView) / 100;
                    }
                    _finishedUpdate = true;
                }

                if (sender == ModifiedValueType.HorizontalAnchorPercentView && UnitView != null && _finishedUpdate)
                {
                    _finishedUpdate = false;
                    if (HorizontalAnchorPercentView)//previous mode was in offset
                    {
                        HorizontalAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit)UnitView.Index, HorizontalAnchorValueView, FormWidthView) * 100;
                    }
                    else
                    {
                        HorizontalAnchorValueView = Convertors.PercentToOffset((MeasurementUnit)UnitView.Index, HorizontalAnchorValueView, FormWidthView) / 100;
                    }
                    _finishedUpdate = true;
                }


                // For a width or height change, rebuilds the box from the page fractions and
                // shifts paired anchors by half of the shrink, which keeps the centre of a pinned
                // pair in place. Example: the box width drops from 200 to 160 DIP, so left and
                // right each grow by 20 DIP, in their own units.
                if (sender == ModifiedValueType.HeightView || sender == ModifiedValueType.WidthView)
                {
                    if (_finishedUpdate && (_modifyInWorkspace == false) && UnitView != null)
                    {
                        _finishedUpdate = false;
                        BoundingRectangleWidthView = GetBoundingWidth(WidthView * PageWidthView, HeightView * PageHeightView, RotationView);
                        BoundingRectangleHeightView = GetBoundingHeight(WidthView * PageWidthView, HeightView * PageHeightView, RotationView);
                        UpdateAnchorsValuesByPairs(_beforeBoundingWidth - BoundingRectangleWidthView, _beforeBoundingHeight - BoundingRectangleHeightView);

                        OnRefresh("");
                        // With the aspect ratio on, the other dimension is set from the
                        // OriginalWidthView/OriginalHeightView ratio: ratio 2 and width 0.6 give
                        // height 0.3. That setter's own UpdateValues skips this block because the
                        // guard is cleared, so the box and anchors are recomputed here. The setter
                        // has just saved the box computed above, so the second pair update applies
                        // only the further change.
                        if (AspectRatioView && OriginalWidthView != 0 && OriginalHeightView != 0)
                        {
                            double ratio = OriginalWidthView / OriginalHeightView;
                            if (sender == ModifiedValueType.WidthView)
                            {
                                HeightView = WidthView / ratio;
                            }
                            else if (sender == ModifiedValueType.HeightView)
                            {
                                WidthView = HeightView * ratio;
                            }
                            
                            BoundingRectangleWidthView = GetBoundingWidth(WidthView * PageWidthView, HeightView * PageHeightView, RotationView);
                            BoundingRectangleHeightView = GetBoundingHeight(WidthView * PageWidthView, HeightView * PageHeightView, RotationView);
                            UpdateAnchorsValuesByPairs(_beforeBoundingWidth - BoundingRectangleWidthView, _beforeBoundingHeight - BoundingRectangleHeightView);

                            OnRefresh("");
                        }
                       
                        _finishedUpdate = true;
                    }
                }

                // Rotation change with stretching: the rotation factors are set so the stretched
                // box keeps the captured initial size. A 400 × 200 initial box turned to 90° has a
                // 200 × 400 box, giving factors 2 and 0.5. No anchor is moved.
                if (sender == ModifiedValueType.RotationView && UnitView != null && _finishedUpdate)
                {
                    if (_allowStretchingView)
                    {
                        _finishedUpdate = false;
                        double tempBoundingRectangleWidthView = GetBoundingWidth(WidthView * PageWidthView, HeightView * PageHeightView, RotationView);
                        double tempBoundingRectangleHeightView = GetBoundingHeight(WidthView * PageWidthView, HeightView * PageHeightView, RotationView);
                        RotationXStretchingView = InitialBoundingRectangleWidth / tempBoundingRectangleWidthView;
                
                        RotationYStretchingView = InitialBoundingRectangleHeight / tempBoundingRectangleHeightView;
                        _finishedUpdate = true;
                    }
                    else
                    {
                        // Without stretching, the box is recomputed and each checked edge anchor
                        // moves by half its growth, so the centre stays put. If the box height
                        // goes from 100 to 140 DIP, top and bottom each drop by 20 DIP in their
                        // own units.
                        _finishedUpdate = false;
                        BoundingRectangleWidthView = GetBoundingWidth(WidthView * PageWidthView, HeightView * PageHeightView,
                                                                      RotationView);
                        BoundingRectangleHeightView = GetBoundingHeight(WidthView * PageWidthView, HeightView * PageHeightView,
                                                                        RotationView);
                        
                        if (TopAnchorCheckView)
                        {
                            TopAnchorValueView += Convertors.GetConvertedAnchorValue(-((BoundingRectangleHeightView - _beforeRotationBoundingHeight) / 2), TopAnchorPercentView, (MeasurementUnit)UnitView.Index, FormHeightView);
                        }
                        if (BottomAnchorCheckView)
                        {
                            BottomAnchorValueView += Convertors.GetConvertedAnchorValue(-((BoundingRectangleHeightView - _beforeRotationBoundingHeight) / 2), BottomAnchorPercentView, (MeasurementUnit)UnitView.Index, FormHeightView);
                        }
                        if (LeftAnchorCheckView)
                        {
                            LeftAnchorValueView += Convertors.GetConvertedAnchorValue(-((BoundingRectangleWidthView - _beforeRotationBoundingWidth) / 2), LeftAnchorPercentView, (MeasurementUnit)UnitView.Index, FormWidthView);
                        }
                        if (RightAnchorCheckView)
                        {

                            RightAnchorValueView += Convertors.GetConvertedAnchorValue(-((BoundingRectangleWidthView - _beforeRotationBoundingWidth) / 2), RightAnchorPercentView, (MeasurementUnit)UnitView.Index, FormWidthView);
                        }
                        _finishedUpdate = true;
                    }
                }
            }
            catch
            { 
                // Any exception stops the remaining blocks and is not rethrown. The guard returns
                // to its entry value, so later edits can still recalculate.
                _finishedUpdate = finishedOnEntry;
            }
        }

        /// <summary>
        /// Ratio of the free span between left and right on the current form to that span on the
        /// form captured when stretching started. It is 1 unless both edges are pinned and
        /// stretching is on. Example: 10 % anchors on each side, with the form going from 210 to
        /// 297 mm wide, give 297·0.8 / (210·0.8) ≈ 1.414.
        /// </summary>
        public double CalculateHorizontalSkew()
        {
            double skewWidth = 1;
            if (LeftAnchorCheckView && RightAnchorCheckView && AllowStretchingView)
            {
                double initialAnchorsValue =
                    Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView, InitialFormWidthView,
                                              (MeasurementUnit) UnitView.Index) +
                    Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView, InitialFormWidthView,
                                              (MeasurementUnit) UnitView.Index);
                double currentAnchorsValue =
                    Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView, FormWidthView,
                                              (MeasurementUnit) UnitView.Index) +
                    Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView, FormWidthView,
                                              (MeasurementUnit) UnitView.Index);

                skewWidth = (FormWidthView - (currentAnchorsValue*FormWidthView))/
                            (InitialFormWidthView - (initialAnchorsValue*InitialFormWidthView));
            }
            return skewWidth;
        }

        /// <summary>
        /// Vertical counterpart of CalculateHorizontalSkew, using top, bottom and the form heights.
        /// </summary>
        public double CalculateVerticalSkew()
        {
            double skewHeight = 1;
            if (TopAnchorCheckView && BottomAnchorCheckView && AllowStretchingView)
            {
                double initialAnchorsValue =
                    Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView, InitialFormHeightView,
                                              (MeasurementUnit) UnitView.Index) +
                    Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView, InitialFormHeightView,
                                              (MeasurementUnit) UnitView.Index);
                double currentAnchorsValue =
                    Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView, FormHeightView,
                                              (MeasurementUnit) UnitView.Index) +
                    Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView, FormHeightView,
                                              (MeasurementUnit) UnitView.Index);

                skewHeight = (FormHeightView - (currentAnchorsValue*FormHeightView))/
                             (InitialFormHeightView - (initialAnchorsValue*InitialFormHeightView));
            }

            return skewHeight;
        }


        /// <summary>
        /// Runs once per ToBeUpdated request, only when no recalculation is active. It keeps the
        /// top and left anchors and re-derives their partners from the unstretched box: bottom = 1
        /// − top − box height fraction, so top 0.1 and a 0.5 box give 0.4. Right is derived from
        /// left in the same way.
        /// </summary>
        private void UpdateAfterFormOrientationChanged()
        {
            if (ToBeUpdated && _finishedUpdate)
            {
                ToBeUpdated = false;
                _finishedUpdate = false;
                if (TopAnchorCheckView && BottomAnchorCheckView)
                {

                    BottomAnchorValueView = Convertors.PercentToOffset((MeasurementUnit) UnitView.Index,
                                                                    1 -
                                                                    Convertors.GetAnchorValue(TopAnchorPercentView,
                                                                                           TopAnchorValueView,
                                                                                           FormHeightView,
                                                                                           (MeasurementUnit) UnitView.Index) -
                                                                    (BoundingRectangleHeightView/PageHeightView),
                                                                    FormHeightView);
                    if (BottomAnchorPercentView)
                    {
                        BottomAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit) UnitView.Index,
                                                                         BottomAnchorValueView, FormHeightView)*100;
                    }
                }
                if (LeftAnchorCheckView && RightAnchorCheckView)
                {
                   
                    RightAnchorValueView = Convertors.PercentToOffset((MeasurementUnit) UnitView.Index,
                                                                    1 -
                                                                    Convertors.GetAnchorValue(LeftAnchorPercentView,
                                                                                           LeftAnchorValueView,
                                                                                           FormWidthView,
                                                                                           (MeasurementUnit) UnitView.Index) -
                                                                    (BoundingRectangleWidthView/PageWidthView),
                                                                    FormWidthView);
                    if (RightAnchorPercentView)
                    {
                        RightAnchorValueView = Convertors.OffsetToPercent((MeasurementUnit) UnitView.Index,
                                                                        RightAnchorValueView, FormWidthView)*100;
                    }
                }
                _finishedUpdate = true;
            }
        }

        /// <summary>
        /// Snapshot of all four stretch factors, taken before AllowStretchingView changes them.
        /// </summary>
        private void SetPreviousStretchingValues()
        {
            PreviousRotationXStretching = RotationXStretchingView;
            PreviousRotationYStretching = RotationYStretchingView;
            PreviousXStretching = XStretchingView;
            PreviousYStretching = YStretchingView;
        }

        /// <summary>
        /// Adds half of the given DIP change to each anchor of a pinned pair, converted to that
        /// anchor's unit or percentage. Callers pass old box size minus new, so a box shrinking
        /// from 200 to 160 DIP adds 20 DIP to both left and right. A pair with only one edge
        /// checked is left alone.
        /// </summary>
        private void UpdateAnchorsValuesByPairs(double width, double height)
        {
            if (!_modifyInWorkspace)
            {
                double dif = 0;

                if (RightAnchorCheckView && LeftAnchorCheckView)
                {
                    dif = width/2;
                    RightAnchorValueView += Convertors.GetConvertedAnchorValue(dif, RightAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormWidthView);
                    LeftAnchorValueView += Convertors.GetConvertedAnchorValue(dif, LeftAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormWidthView);
                }
                if (TopAnchorCheckView && BottomAnchorCheckView)
                {
                    dif = height/2;
                    BottomAnchorValueView += Convertors.GetConvertedAnchorValue(dif, BottomAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormHeightView);
                    TopAnchorValueView += Convertors.GetConvertedAnchorValue(dif, TopAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormHeightView);
                }
            }
        }

        /// <summary>
        /// Moves both anchors of each pinned pair so the gap between them equals the stretched box.
        /// The gap is 1 − left − right, and half of (box·X·rotationX / page − gap) is taken off
        /// each side. Example: anchors 0.1 + 0.1, box 0.4 and factor 2.5 give (1.0 − 0.8)/2 = 0.1
        /// off each anchor. Skipped while either page dimension is zero.
        /// </summary>
        private void UpdateAnchorsValuesByPairsAfterStretching()
        {
            if (PageWidthView != 0 && PageHeightView != 0)
            {
                _finishedUpdate = false;
                double dif = 0;
                double initialAnchorsValue = 0;
                if (RightAnchorCheckView && LeftAnchorCheckView)
                {
                    initialAnchorsValue = 1 - Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView,
                                                                        FormWidthView, (MeasurementUnit) UnitView.Index) -
                                          Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView,
                                                                    FormWidthView, (MeasurementUnit) UnitView.Index);
                     dif = (((BoundingRectangleWidthView*XStretchingView * RotationXStretchingView/PageWidthView) - initialAnchorsValue))/2;
                    RightAnchorValueView -= Convertors.GetConvertedAnchorValue(dif * PageWidthView, RightAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormWidthView);
                    LeftAnchorValueView -= Convertors.GetConvertedAnchorValue(dif * PageWidthView, LeftAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormWidthView);
                }
                if (TopAnchorCheckView && BottomAnchorCheckView)
                {
                    initialAnchorsValue = 1 - Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView,
                                                                        FormHeightView,
                                                                        (MeasurementUnit) UnitView.Index) -
                                          Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView,
                                                                    FormHeightView, (MeasurementUnit) UnitView.Index);
                    dif = (((BoundingRectangleHeightView*YStretchingView*RotationYStretchingView/PageHeightView) - initialAnchorsValue))/2;
                    TopAnchorValueView -= Convertors.GetConvertedAnchorValue(dif*PageHeightView, TopAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormHeightView);
                    BottomAnchorValueView -= Convertors.GetConvertedAnchorValue(dif*PageHeightView, BottomAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormHeightView);
                }
                _finishedUpdate = true;
            }
        }

        /// <summary>
        /// Same fitting, using the unstretched box. Anchors 0.1 + 0.1 and a 0.4 box give (0.4 −
        /// 0.8)/2 = −0.2, so each anchor grows to 0.3 and the object stays centred in its old gap.
        /// Skipped during workspace edits or while a page dimension is zero.
        /// </summary>
        private void UpdateAnchorsValuesByPairsAfterNoStretching()
        {
            if (!_modifyInWorkspace && PageWidthView != 0 && PageHeightView != 0)
            {
                _finishedUpdate = false;
               
                double dif = 0;
                double initialAnchorsValue = 0;
                if (RightAnchorCheckView && LeftAnchorCheckView)
                {
                    initialAnchorsValue = 1 - Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView,
                                                                        FormWidthView, (MeasurementUnit) UnitView.Index) -
                                          Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView,
                                                                    FormWidthView, (MeasurementUnit) UnitView.Index);
                    dif = ((BoundingRectangleWidthView/PageWidthView) - initialAnchorsValue)/2;
                    RightAnchorValueView -= Convertors.GetConvertedAnchorValue(dif * PageWidthView, RightAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormWidthView);
                    LeftAnchorValueView -= Convertors.GetConvertedAnchorValue(dif * PageWidthView, LeftAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormWidthView);
                }
                if (TopAnchorCheckView && BottomAnchorCheckView)
                {
                    initialAnchorsValue = 1 - Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView,
                                                                        FormHeightView,
                                                                        (MeasurementUnit) UnitView.Index) -
                                          Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView,
                                                                    FormHeightView, (MeasurementUnit) UnitView.Index);
                    dif = ((BoundingRectangleHeightView/PageHeightView) - initialAnchorsValue)/2;
                    TopAnchorValueView -= Convertors.GetConvertedAnchorValue(dif*PageHeightView, TopAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormHeightView);
                    BottomAnchorValueView -= Convertors.GetConvertedAnchorValue(dif*PageHeightView, BottomAnchorPercentView,
                        (MeasurementUnit) UnitView.Index, FormHeightView);
                }
                _finishedUpdate = true;
            }
        }

        /// <summary>
        /// Handles a left-edge move while left and right are both pinned. With stretching, the new
        /// X factor is the free gap divided by the box captured when stretching started: anchors
        /// 0.1 + 0.1 over a 0.4 box give 0.8 / 0.4 = 2. Without stretching, the object's width (or
        /// its height, when rotated) follows the edge's movement, and the top/bottom pair is
        /// adjusted.
        /// </summary>
        private void UpdateSizeWhenLeftChanges()
        {
            if (AllowStretchingView)
            {
                double initialAnchorsValue =
                    Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView, InitialFormWidthView,
                                              (MeasurementUnit) UnitView.Index) +
                    Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView, InitialFormWidthView,
                                              (MeasurementUnit) UnitView.Index);
                double currentAnchorsValue =
                    Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView, FormWidthView,
                                              (MeasurementUnit) UnitView.Index) +
                    Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView, FormWidthView,
                                              (MeasurementUnit) UnitView.Index);
                
                XStretchingView = (1 - currentAnchorsValue) / (TempInitialBoundingRectangleWidth / PageWidthView);
            }
            else
            {
                // The move in DIP. Percentages are scaled by the page width, so 2 % of 500 DIP is
                // 10 DIP; lengths are converted from the selected unit.
                double difAtom = 0;
                if (LeftAnchorPercentView)
                {
                    difAtom = (LeftAnchorValueView - _beforeAnchorValue) *
                              PageWidthView / 100;
                }
                else
                {
                    difAtom = Convertors.UnitToDIP((MeasurementUnit)UnitView.Index, LeftAnchorValueView - _beforeAnchorValue);
                }
                // The move becomes a direction, 0 for rightward and −π for leftward, taken
                // relative to the object's rotated axes. Wrapping angleBetween into 0..2π and
                // taking cos and sin splits it into components along the object's width and
                // height. At 0° a 10 DIP move gives diffX 10 and diffY 0; at 90° it gives diffY
                // −10, so the height changes instead.
                double formAngle = 0;
                if (difAtom < 0)
                {
                    formAngle = -Math.PI;
                }
                double angleRadians = Math.PI * RotationView / 180;
                double angleBetween = formAngle - angleRadians;
                if (angleBetween < 0)
                {
                    angleBetween += 2 * Math.PI;
                }
                double diffX = Math.Cos(angleBetween) * Math.Abs(difAtom);
                double diffY = Math.Sin(angleBetween) * Math.Abs(difAtom);
                // Moving the left edge right (positive) shrinks the object, and moving it left
                // grows it; the magnitudes come from Math.Abs below.
                int newDifAtom = (difAtom < 0) ? 1 : -1;
                double diffAnchorTop = 0;
                double diffAnchorRight = 0;
                double quadrant = GetQuadrant();

                // With the aspect ratio kept, the plain projection is replaced by formulas built
                // from HeightView and the OriginalWidthView/OriginalHeightView ratio. 90° and
                // 270°, where cos is zero and the general formulas divide by it, have their own
                // case, and so does 180°. Other angles pick a formula by quadrant and direction.
                if (AspectRatioView)
                {
                    double ratio = OriginalWidthView / OriginalHeightView;
                    double forMyFormula = Math.Cos(angleRadians);
                    double DifAtomForMyFormula = difAtom / (Math.Cos(angleRadians) * PageWidthView);
      
             
                    double widthFormula = HeightView * ratio;
                    double inchX = ratio / PageHeightView;
                    double tanAngle = Math.Sin(angleRadians) / (Math.Cos(angleRadians) * PageWidthView);
                    if (((RotationView == 90) || (RotationView == 270)))
                    {
                        diffY = -difAtom;
                        if (difAtom >= 0)
                        {
                            diffX = PageWidthView * (widthFormula - WidthView + diffY * inchX);
                        }
                        else
                        {
                            diffX = -PageWidthView * (widthFormula - WidthView - diffY * inchX);
                        }
                    }
                    else if (RotationView == 180)
                    {
                        diffX = -difAtom;
                        if (difAtom >= 0)
                        {
                            diffY = -(PageHeightView / ratio) * (WidthView - widthFormula - diffX / PageWidthView);
                        }
                        else
                        {
                            diffY = PageHeightView / ratio * (WidthView - widthFormula + diffX / PageWidthView);
                        }
                    }
                    else
                    {
                        if (((quadrant == 1.0) && (difAtom >= 0)) ||
                            ((quadrant == 3.0) && (difAtom < 0)))
                        {
                            diffY = (WidthView + DifAtomForMyFormula - widthFormula) / (-inchX - tanAngle);
                        }
                        else if (((quadrant == 1.0) && (difAtom < 0)) ||
                                 ((quadrant == 3.0) && (difAtom >= 0)))
                        {
                            diffY = (WidthView - DifAtomForMyFormula - widthFormula) / (inchX + tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom >= 0)) ||
                                 ( quadrant == 4.0) && (difAtom < 0))
                        {
                            diffY = (WidthView - DifAtomForMyFormula - widthFormula) / (-inchX + tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom < 0)) ||
                                 ( quadrant == 4.0) && (difAtom >= 0))
                        {
                            diffY = (WidthView + DifAtomForMyFormula - widthFormula) / (inchX - tanAngle);
                        }
                        diffX = (difAtom + diffY*Math.Sin(angleRadians))/(Math.Cos(angleRadians));
                    }
                }

                // The new size is applied only if both width and height stay positive. Otherwise
                // the left anchor goes back to its value before the move.
                if (WidthView + (newDifAtom) * Math.Abs(diffX) / PageWidthView > 0 && HeightView + (newDifAtom) * Math.Abs(diffY) / PageHeightView > 0)
                {
                    WidthView += (newDifAtom) * Math.Abs(diffX) / PageWidthView;
                    HeightView += (newDifAtom) * Math.Abs(diffY) / PageHeightView;

                    // The perpendicular pair follows the resize by amounts from
                    // Utils.GetAnchorUpdate. The flags given for the two edges swap between
                    // quadrants 1/3 and 2/4, and the shift is applied only when top and bottom are
                    // both pinned.
                    if (quadrant == 1 || quadrant == 3)
                    {
                        diffAnchorTop = Utils.GetAnchorUpdate(0, 1, 0, 0, diffX, diffY, angleRadians);
                        diffAnchorRight = Utils.GetAnchorUpdate(0, 0, 1, 0, diffX, diffY, angleRadians);
                    }
                    else
                        if (quadrant == 2 || quadrant == 4)
                        {
                            diffAnchorTop = Utils.GetAnchorUpdate(0, 0, 1, 0, diffX, diffY, angleRadians);
                            diffAnchorRight = Utils.GetAnchorUpdate(0, 1, 0, 0, diffX, diffY, angleRadians);
                        }
                    if (TopAnchorCheckView && BottomAnchorCheckView)
                    {
                        TopAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorTop), TopAnchorPercentView, (MeasurementUnit)UnitView.Index, FormHeightView);
                        BottomAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorRight), BottomAnchorPercentView, (MeasurementUnit)UnitView.Index, FormHeightView);
                    }
                }
                else
                {
                    LeftAnchorValueView = _beforeAnchorValue;
                }
            }
        }

        /// <summary>
        /// Handles a top-edge move while top and bottom are pinned. With stretching, the Y factor
        /// is the free vertical gap over the captured box height. Without stretching, the size
        /// follows the edge's movement projected on the rotated axes, and the left/right pair is
        /// adjusted.
        /// </summary>
        private void UpdateSizeWhenTopChanges()
        {
            if (AllowStretchingView)
            {
                double initialAnchorsValue =
                   Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView, InitialFormHeightView,
                                             (MeasurementUnit) UnitView.Index) +
                   Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView, InitialFormHeightView,
                                             (MeasurementUnit) UnitView.Index);
                double currentAnchorsValue =
                    Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView, FormHeightView,
                                              (MeasurementUnit) UnitView.Index) +
                    Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView, FormHeightView,
                                              (MeasurementUnit) UnitView.Index);
                YStretchingView = (1 - currentAnchorsValue) / (TempInitialBoundingRectangleHeight / PageHeightView);
            }
            else
            {
                double difAtom = 0;
                if (TopAnchorPercentView)
                {
                    difAtom = (TopAnchorValueView - _beforeAnchorValue) *
                              PageHeightView / 100;
                }
                else
                {
                    difAtom = Convertors.UnitToDIP((MeasurementUnit)UnitView.Index, TopAnchorValueView - _beforeAnchorValue);
                }
                // Directions here are vertical: π/2 when difAtom is zero or negative, −π/2 when it
                // is positive. At 0° a positive 10 DIP move gives diffY −10 and shrinks the
                // height.
                double formAngle = ((Math.PI) / 2);
                if (difAtom > 0)
                {
                    formAngle = -((Math.PI) / 2);
                }
                double angleRadians = Math.PI * RotationView / 180;
                double angleBetween = formAngle - angleRadians;
                if (angleBetween < 0)
                {
                    angleBetween += 2 * Math.PI;
                }
                double diffX = Math.Cos(angleBetween) * Math.Abs(difAtom);
                double diffY = Math.Sin(angleBetween) * Math.Abs(difAtom);
                int newDifAtom = (difAtom < 0) ? 1 : -1;
                double diffAnchorLeft = 0;
                double diffAnchorRight = 0;

                double quadrant = GetQuadrant();

                // Aspect-ratio case. 0° and 360° are handled apart, because the general formulas
                // divide by sin of the angle.
                if (AspectRatioView)
                {
                    double ratio = OriginalWidthView / OriginalHeightView;
                    double diffAtomWithPageWidthView = difAtom / (Math.Sin(angleRadians) * PageWidthView);
                    
                    double widthFormula = HeightView * ratio;
                    double inchX = ratio / PageHeightView;
                    double tanAngle = Math.Cos(angleRadians) / (Math.Sin(angleRadians) * PageWidthView);

                    if (((RotationView == 0) || (RotationView == 360)))
                    {
                        diffY = difAtom / Math.Cos(angleRadians);
                        if (difAtom >= 0)
                        {
                            diffX = -PageWidthView * (widthFormula - WidthView - (ratio * difAtom / (Math.Cos(angleRadians) * PageHeightView)));
                        }
                        else
                        {
                            diffX = PageWidthView * (widthFormula - WidthView + (ratio * difAtom/ (Math.Cos(angleRadians) * PageHeightView)));
                        }
                    }
                    else
                    {
                        if (((quadrant == 1.0) && (difAtom >= 0)) ||
                            ((quadrant == 3.0) && (difAtom < 0)))
                        {
                            diffY = (WidthView - diffAtomWithPageWidthView - widthFormula) / (-inchX - tanAngle);
                        }
                        else if (((quadrant == 1.0) && (difAtom < 0)) ||
                                 ((quadrant == 3.0) && (difAtom >= 0)))
                        {
                            diffY = (WidthView + diffAtomWithPageWidthView - widthFormula) / (inchX + tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom >= 0)) ||
                                 ( quadrant == 4.0) && (difAtom < 0))
                        {
                            diffY = (WidthView - diffAtomWithPageWidthView - widthFormula) / (inchX - tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom < 0)) ||
                                 ( quadrant == 4.0) && (difAtom >= 0))
                        {
                            diffY = (WidthView + diffAtomWithPageWidthView - widthFormula) / (-inchX + tanAngle);
                        }
                        diffX = (difAtom - diffY * Math.Cos(angleRadians)) / (Math.Sin(angleRadians));
                    }
                }

                // Applied only if both dimensions stay positive; otherwise the top anchor reverts.
                if (WidthView + (newDifAtom) * Math.Abs(diffX) / PageWidthView > 0 && HeightView + (newDifAtom) * Math.Abs(diffY) / PageHeightView > 0)
                {
                    WidthView += (newDifAtom) * Math.Abs(diffX) / PageWidthView;
                    HeightView += (newDifAtom) * Math.Abs(diffY) / PageHeightView;

                    if (quadrant == 1 || quadrant == 3)
                    {
                        diffAnchorLeft = Utils.GetAnchorUpdate(0, 0, 0, -1, diffX, diffY, angleRadians);
                        diffAnchorRight = Utils.GetAnchorUpdate(1, 0, 0, 0, diffX, diffY, angleRadians);
                    }
                    else if (quadrant == 2 || quadrant == 4)
                    {
                        diffAnchorLeft = Utils.GetAnchorUpdate(1, 0, 0, 0, diffX, diffY, angleRadians);
                        diffAnchorRight = Utils.GetAnchorUpdate(0, 0, 0, -1, diffX, diffY, angleRadians);
                    }

                    if (LeftAnchorCheckView && RightAnchorCheckView)
                    {
                        LeftAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorLeft), LeftAnchorPercentView, (MeasurementUnit)UnitView.Index, FormWidthView);
                        RightAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorRight), RightAnchorPercentView, (MeasurementUnit)UnitView.Index, FormWidthView);
                    }
                }
                else
                {
                    TopAnchorValueView = _beforeAnchorValue;
                }
            }
        }

        /// <summary>
        /// Handles a right-edge move while the edges are paired. With stretching, the X factor is
        /// (1 − right − left) over the captured box width, so 0.1 + 0.15 over 0.5 gives 1.5.
        /// Without stretching, the directions are the reverse of UpdateSizeWhenLeftChanges: a
        /// positive move of the right edge maps to −π and shrinks the width at 0°.
        /// </summary>
        private void UpdateSizeWhenRightChanges()
        {
            if (AllowStretchingView)
            {
                double initialAnchorsValue = 1 -
                                Convertors.GetAnchorValue(RightAnchorPercentView, RightAnchorValueView, FormWidthView,
                                                          (MeasurementUnit) UnitView.Index) -
                                Convertors.GetAnchorValue(LeftAnchorPercentView, LeftAnchorValueView, FormWidthView,
                                                          (MeasurementUnit) UnitView.Index);
                XStretchingView = (initialAnchorsValue)/(TempInitialBoundingRectangleWidth/PageWidthView);
            }
            else
            {
                double difAtom = 0;
                if (RightAnchorPercentView)
                {
                    difAtom = (RightAnchorValueView - _beforeAnchorValue) *
                              PageWidthView / 100;
                }
                else
                {
                    difAtom = Convertors.UnitToDIP((MeasurementUnit)UnitView.Index, RightAnchorValueView - _beforeAnchorValue);
                }
                double formAngle = 0;
                if (difAtom > 0)
                {
                    formAngle = -(Math.PI);
                }
                double angleRadians = Math.PI * RotationView / 180;
                double angleBetween = formAngle - angleRadians;
                if (angleBetween < 0)
                {
                    angleBetween += 2 * Math.PI;
                }
                double diffX = Math.Cos(angleBetween) * Math.Abs(difAtom);
                double diffY = Math.Sin(angleBetween) * Math.Abs(difAtom);
                int newDifAtom = (difAtom < 0) ? 1 : -1;
                double diffAnchorTop = 0;
                double diffAnchorRight = 0;

                double quadrant = GetQuadrant();

                if (AspectRatioView)
                {
                    double ratio = OriginalWidthView / OriginalHeightView;
                    double forMyFormula = Math.Cos(angleRadians);
                    double DifAtomForMyFormula =  difAtom/ (Math.Cos(angleRadians) * PageWidthView);
                   
                    double widthFormula = HeightView * ratio;
                    double inchX = ratio / PageHeightView;
                    double tanAngle = Math.Sin(angleRadians) / (Math.Cos(angleRadians) * PageWidthView);

                    if (((RotationView == 90) || (RotationView == 270)))
                    {
                        diffY = -difAtom / Math.Sin(angleRadians);
                        if (difAtom >= 0)
                        {
                            diffX = -PageWidthView * (widthFormula - WidthView - (ratio * diffY / PageHeightView));
                        }
                        else
                        {
                            diffX = PageWidthView * (widthFormula - WidthView + (ratio * diffY / PageHeightView));
                        }
                    }
                    else if (RotationView == 180)
                    {
                        diffX = -difAtom;
                        if (difAtom >= 0)
                        {
                            diffY = -(PageHeightView / ratio) * (WidthView - widthFormula - diffX / PageWidthView);
                        }
                        else
                        {
                            diffY = PageHeightView / ratio * (WidthView - widthFormula + diffX / PageWidthView);
                        }
                    }
                    else
                    {
                        if (((quadrant == 1.0) && (difAtom >= 0)) ||
                            ((quadrant == 3.0) && (difAtom < 0)))
                        {
                            diffY = (WidthView - DifAtomForMyFormula - widthFormula) / (inchX + tanAngle);
                        }
                        else if (((quadrant == 1.0) && (difAtom < 0)) ||
                                 ((quadrant == 3.0) && (difAtom >= 0)))
                        {
                            diffY = (WidthView + DifAtomForMyFormula - widthFormula) / (-inchX - tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom >= 0)) ||
                                 ( quadrant == 4.0) && (difAtom < 0))
                        {
                            diffY = (WidthView + DifAtomForMyFormula - widthFormula) / (inchX - tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom < 0)) ||
                                 ( quadrant == 4.0) && (difAtom >= 0))
                        {
                            diffY = (WidthView - DifAtomForMyFormula - widthFormula) / (-inchX + tanAngle);
                        }
                        diffX = (difAtom + diffY * Math.Sin(angleRadians)) / (Math.Cos(angleRadians));
                    }
                }

                // Applied only if both dimensions stay positive; otherwise the right anchor
                // reverts.
                if (WidthView + (newDifAtom) * Math.Abs(diffX) / PageWidthView > 0 && HeightView + (newDifAtom) * Math.Abs(diffY) / PageHeightView > 0)
                {
                    WidthView += (newDifAtom) * Math.Abs(diffX) / PageWidthView;
                    HeightView += (newDifAtom) * Math.Abs(diffY) / PageHeightView;

                    if (quadrant == 1 || quadrant == 3)
                    {
                        diffAnchorTop = Utils.GetAnchorUpdate(0, 0, 1, 0, diffX, diffY, angleRadians);
                        diffAnchorRight = Utils.GetAnchorUpdate(0, 1, 0, 0, diffX, diffY, angleRadians);
                    }
                    else if (quadrant == 2 || quadrant == 4)
                    {
                        diffAnchorTop = Utils.GetAnchorUpdate(0, 1, 0, 0, diffX, diffY, angleRadians);
                        diffAnchorRight = Utils.GetAnchorUpdate(0, 0, 1, 0, diffX, diffY, angleRadians);
                    }
                    if (TopAnchorCheckView && BottomAnchorCheckView)
                    {
                        TopAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorTop), TopAnchorPercentView, (MeasurementUnit)UnitView.Index, FormHeightView);
                        BottomAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorRight), BottomAnchorPercentView, (MeasurementUnit)UnitView.Index, FormHeightView);
                    }
                }
                else
                {
                    RightAnchorValueView = _beforeAnchorValue;
                }
            }
        }

        /// <summary>
        /// Handles a bottom-edge move. With stretching, Y = (1 − top − bottom) / captured box
        /// height. Without stretching, the size follows the projected movement and the left/right
        /// pair is adjusted.
        /// </summary>
        private void UpdateSizeWhenBottomChanges()
        {
            if (AllowStretchingView)
            {
                double initialAnchorsValue = 1 - Convertors.GetAnchorValue(TopAnchorPercentView, TopAnchorValueView, FormHeightView, (MeasurementUnit) UnitView.Index) -
                                 Convertors.GetAnchorValue(BottomAnchorPercentView, BottomAnchorValueView, FormHeightView, (MeasurementUnit) UnitView.Index);
                YStretchingView = (initialAnchorsValue) / (TempInitialBoundingRectangleHeight / PageHeightView);
            }
            else
            {
                double difAtom = 0;
                if (BottomAnchorPercentView)
                {
                    difAtom = (BottomAnchorValueView - _beforeAnchorValue) *
                              PageHeightView / 100;
                }
                else
                {
                    difAtom = Convertors.UnitToDIP((MeasurementUnit)UnitView.Index, BottomAnchorValueView - _beforeAnchorValue);
                }
                // A zero or positive move maps to −π/2 and a negative one to π/2; at 0° a positive
                // move shrinks the height.
                double formAngle = -((Math.PI) / 2);
                if (difAtom < 0)
                {
                    formAngle = (Math.PI) / 2;
                }
                double angleRadians = Math.PI * RotationView / 180;
                double angleBetween = formAngle - angleRadians;
                if (angleBetween < 0)
                {
                    angleBetween += 2 * Math.PI;
                }
                double diffX = Math.Cos(angleBetween) * Math.Abs(difAtom);
                double diffY = Math.Sin(angleBetween) * Math.Abs(difAtom);
                int newDifAtom = (difAtom < 0) ? 1 : -1;
                double diffAnchorLeft = 0;
                double diffAnchorRight = 0;
                double quadrant = GetQuadrant();

                if (AspectRatioView)
                {
                    double ratio = OriginalWidthView / OriginalHeightView;
                    double diffAtomWithPageWidthView = difAtom / (Math.Sin(angleRadians) * PageWidthView);
        
                    double widthFormula = HeightView * ratio;
                    double inchX = ratio / PageHeightView;
                    double tanAngle = Math.Cos(angleRadians) / (Math.Sin(angleRadians) * PageWidthView);
                    // 0° and 360° are handled apart, because the general formulas divide by sin of
                    // the angle.
                    if (((RotationView == 0) || (RotationView == 360)))
                    {
                        diffY = difAtom / Math.Cos(angleRadians);
                        if (difAtom >= 0)
                        {
                            diffX = -PageWidthView * (widthFormula - WidthView - (ratio * difAtom / (Math.Cos(angleRadians) * PageHeightView)));
                        }
                        else
                        {
                            diffX = PageWidthView * (widthFormula - WidthView + (ratio * difAtom / (Math.Cos(angleRadians) * PageHeightView)));
                        }
                    }
                    else
                    {
                        if (((quadrant == 1.0) && (difAtom >= 0)) ||
                            ((quadrant == 3.0) && (difAtom < 0)))
                        {
                            diffY = (WidthView - diffAtomWithPageWidthView - widthFormula) / (-inchX - tanAngle);
                        }
                        else if (((quadrant == 1.0) && (difAtom < 0)) ||
                                 ((quadrant == 3.0) && (difAtom >= 0)))
                        {
                            diffY = (WidthView + diffAtomWithPageWidthView - widthFormula) / (inchX + tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom >= 0)) ||
                                 ( quadrant == 4.0) && (difAtom < 0))
                        {
                            diffY = (WidthView - diffAtomWithPageWidthView - widthFormula) / (inchX - tanAngle);
                        }
                        else if ((( quadrant == 2.0) && (difAtom < 0)) ||
                                 ( quadrant == 4.0) && (difAtom >= 0))
                        {
                            diffY = (WidthView + diffAtomWithPageWidthView - widthFormula) / (-inchX + tanAngle);
                        }
                        diffX = (difAtom - diffY * Math.Cos(angleRadians)) / (Math.Sin(angleRadians));
                    }
                }

                // Applied only if both dimensions stay positive; otherwise the bottom anchor
                // reverts.
                if (WidthView + (newDifAtom) * Math.Abs(diffX) / PageWidthView > 0 && HeightView + (newDifAtom) * Math.Abs(diffY) / PageHeightView > 0)
                {
                    WidthView += (newDifAtom) * Math.Abs(diffX) / PageWidthView;
                    HeightView += (newDifAtom) * Math.Abs(diffY) / PageHeightView;

                    if (quadrant == 1 || quadrant == 3)
                    {
                        diffAnchorLeft = Utils.GetAnchorUpdate(1, 0, 0, 0, diffX, diffY, angleRadians);
                        diffAnchorRight = Utils.GetAnchorUpdate(0, 0, 0, -1, diffX, diffY, angleRadians);
                    }
                    else if (quadrant == 2 || quadrant == 4)
                    {
                        diffAnchorLeft = Utils.GetAnchorUpdate(0, 0, 0, -1, diffX, diffY, angleRadians);
                        diffAnchorRight = Utils.GetAnchorUpdate(1, 0, 0, 0, diffX, diffY, angleRadians);
                    }

                    if (LeftAnchorCheckView && RightAnchorCheckView)
                    {
                        LeftAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorLeft), LeftAnchorPercentView, (MeasurementUnit)UnitView.Index, FormWidthView);
                        RightAnchorValueView -= (newDifAtom) * Convertors.GetConvertedAnchorValue(Math.Abs(diffAnchorRight), RightAnchorPercentView, (MeasurementUnit)UnitView.Index, FormWidthView);
                    }
                }
                else
                {
                    BottomAnchorValueView = _beforeAnchorValue;
                }
            }
        }
        #endregion

        #region Binding Methods

        /// <summary>
        /// Builds a MultiBinding over this component's properties for a converter. A multi-value
        /// converter receives its values by position, so the order in which bindings are added is
        /// part of the contract with PercentageToUnitBoundingConverter and
        /// PercentageToUnitObjectConverter. The object target gets the first four values and the
        /// bounding-rectangle target gets fourteen.
        /// </summary>
        public MultiBinding CreateHeightBinding(BindingTargetType target)
        {
            MultiBinding multiBinding = new MultiBinding();
            multiBinding.ConverterParameter = "WidthView";
            
            Binding bind = new Binding();
            bind.Source = this;
            bind.Path = new PropertyPath("WidthView");
            multiBinding.Bindings.Add(bind);
            
            Binding bind2 = new Binding();
            bind2.Source = this;
            bind2.Path = new PropertyPath("UnitView");
            multiBinding.Bindings.Add(bind2);
            
            Binding bind3 = new Binding();
            bind3.Source = this;
            bind3.Path = new PropertyPath("FormWidthView");
            multiBinding.Bindings.Add(bind3);
            
            Binding bind4 = new Binding();
            bind4.Source = this;
            bind4.Path = new PropertyPath("WidthPercentageCheckView");
            multiBinding.Bindings.Add(bind4);

            // The bounding-rectangle converter also receives rotation, stretch, form, page and
            // stretching-state values, covering the inputs GetSizeControlValue uses.
            if (target == BindingTargetType.BoundingRectangle)
            {
                multiBinding.Converter = new PercentageToUnitBoundingConverter();

                Binding bind5 = new Binding();
                bind5.Source = this;
                bind5.Path = new PropertyPath("HeightView");
                multiBinding.Bindings.Add(bind5);
                
                Binding bind6 = new Binding();
                bind6.Source = this;
                bind6.Path = new PropertyPath("RotationView");
                multiBinding.Bindings.Add(bind6);
                
                Binding bind7 = new Binding();
                bind7.Source = this;
                bind7.Path = new PropertyPath("RotationXStretchingView");
                multiBinding.Bindings.Add(bind7);
                
                Binding bind8 = new Binding();
                bind8.Source = this;
                bind8.Path = new PropertyPath("XStretchingView");
                multiBinding.Bindings.Add(bind8);
                
                Binding bind9 = new Binding();
                bind9.Source = this;
                bind9.Path = new PropertyPath("FormHeightView");
                multiBinding.Bindings.Add(bind9);
                
                Binding bind10 = new Binding();
                bind10.Source = this;
                bind10.Path = new PropertyPath("HeightAtomValue");
                // Computed values are bound OneWay, so a ConvertBack result is never pushed into
                // them.
                bind10.Mode = BindingMode.OneWay;
                multiBinding.Bindings.Add(bind10);
                
                Binding bind11 = new Binding();
                bind11.Source = this;
                bind11.Path = new PropertyPath("HeightPercentageCheckView");
                multiBinding.Bindings.Add(bind11);
               
                Binding bind12 = new Binding();
                bind12.Source = this;
                bind12.Path = new PropertyPath("AllowStretchingView");
                // The stretching switch and the captured box are only read by the converter, so
                // they are bound OneWay as well.
                bind12.Mode = BindingMode.OneWay;
                multiBinding.Bindings.Add(bind12);

                Binding bind13 = new Binding();
                bind13.Source = this;
                bind13.Path = new PropertyPath("InitialBoundingRectangleWidth");
                bind13.Mode = BindingMode.OneWay;
                multiBinding.Bindings.Add(bind13);
               
                Binding bind14 = new Binding();
                bind14.Source = this;
                bind14.Path = new PropertyPath("PageWidthView");
                multiBinding.Bindings.Add(bind14);
            }
            else
            {
                multiBinding.Converter = new PercentageToUnitObjectConverter();
            }

            return multiBinding;
        }      

        /// <summary>
        /// Mirror of CreateHeightBinding, with width and height swapped and the Y stretching values
        /// used; the same positional order applies.
        /// </summary>
        public MultiBinding CreateWidthBinding(BindingTargetType target)
        {
            MultiBinding multiBinding= new MultiBinding();
            multiBinding.ConverterParameter = "HeightView";
           
            Binding bind = new Binding();
            bind.Source = this;
            bind.Path = new PropertyPath("HeightView");
            multiBinding.Bindings.Add(bind);
            
            Binding bind2 = new Binding();
            bind2.Source = this;
            bind2.Path = new PropertyPath("UnitView");
            multiBinding.Bindings.Add(bind2);
          
            Binding bind3 = new Binding();
            bind3.Source = this;
            bind3.Path = new PropertyPath("FormHeightView");
            multiBinding.Bindings.Add(bind3);
            
            Binding bind4 = new Binding();
            bind4.Source = this;
            bind4.Path = new PropertyPath("HeightPercentageCheckView");
            multiBinding.Bindings.Add(bind4);

            // Same split as in CreateHeightBinding: fourteen values for the bounding-rectangle
            // converter, four for the object converter.
            if (target == BindingTargetType.BoundingRectangle)
            {
                multiBinding.Converter = new PercentageToUnitBoundingConverter();

                Binding bind5 = new Binding();
                bind5.Source = this;
                bind5.Path = new PropertyPath("WidthView");
                multiBinding.Bindings.Add(bind5);
                
                Binding bind6 = new Binding();
                bind6.Source = this;
                bind6.Path = new PropertyPath("RotationView");
                multiBinding.Bindings.Add(bind6);
                
                Binding bind7 = new Binding();
                bind7.Source = this;
                bind7.Path = new PropertyPath("RotationYStretchingView");
                multiBinding.Bindings.Add(bind7);
                
                Binding bind8 = new Binding();
                bind8.Source = this;
                bind8.Path = new PropertyPath("YStretchingView");
                multiBinding.Bindings.Add(bind8);
                
                Binding bind9 = new Binding();
                bind9.Source = this;
                bind9.Path = new PropertyPath("FormWidthView");
                multiBinding.Bindings.Add(bind9);
                
                Binding bind10 = new Binding();
                bind10.Source = this;
                // OneWay for the same reason as the computed height value in CreateHeightBinding.
                bind10.Path = new PropertyPath("WidthAtomValue");
                bind10.Mode = BindingMode.OneWay;
                multiBinding.Bindings.Add(bind10);
                
                Binding bind11 = new Binding();
                bind11.Source = this;
                bind11.Path = new PropertyPath("WidthPercentageCheckView");
                multiBinding.Bindings.Add(bind11);
               
                Binding bind12 = new Binding();
                bind12.Source = this;
                bind12.Path = new PropertyPath("AllowStretchingView");
                bind12.Mode = BindingMode.OneWay;
                multiBinding.Bindings.Add(bind12);

                Binding bind13 = new Binding();
                bind13.Source = this;
                bind13.Path = new PropertyPath("InitialBoundingRectangleHeight");
                bind13.Mode = BindingMode.OneWay;
                multiBinding.Bindings.Add(bind13);
               
                Binding bind14 = new Binding();
                bind14.Source = this;
                bind14.Path = new PropertyPath("PageHeightView");
                multiBinding.Bindings.Add(bind14);
            }
            else
            {
                multiBinding.Converter = new PercentageToUnitObjectConverter();
            }
            return multiBinding;            
        }
        #endregion
    }
}
