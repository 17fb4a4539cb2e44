/*
 * Edits the viewer settings of a ViewerOptionsPreset through sixteen bindable View properties,
 * each backed by its own field. InternalLoadData copies the preset's values into those properties
 * after the base load, and InternalStoreData copies them back in the same order after the base
 * store. Every View setter raises NotifyPropertyChanged and then OnRefresh with its own name. The
 * list properties supply the values of each enum for the choice lists. CreateDefaultPresetInstance
 * and GetPresetType tell the framework which preset this page works on and how a default one is
 * built.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>Page of how a viewer opens the PDF (ViewerOptionsPreset); each choice list holds its enum's values.</summary>
    public class ViewerOptionsComponent : Component
    {
        /// <summary>
        /// Backing fields for the View properties, one per ViewerOptionsPreset setting; they hold
        /// the edited values between InternalLoadData and InternalStoreData.
        /// </summary>
        private bool _hideToolbars;
        private bool _showDocTitle;
        private bool _hideMenubar;
        private bool _resizeWindow;
        private bool _hideUser;
        private TransitionTypeType _transitionType;
        private TransitionDirType _transitionDirection;
        /// <summary>
        /// The two durations are plain ints with no range check here, so whatever a View setter
        /// receives is written to the preset unchanged.
        /// </summary>
        private int _transitionDuration;
        private int _pageDuration;
        /// <summary>
        /// _startPage and _pageNumber are stored independently: the page number is kept and saved
        /// even when the start page flag is false.
        /// </summary>
        private bool _startPage;
        private int _pageNumber;
        private ZoomType _zoom;
        private PageLayoutType _pageLayout;
        private PageModeType _pageMode;
        private FullScreenType _fullScreen;
        private PageScalingType _pageScaling;

        /// <summary>
        /// Only the GUID is set here; all values arrive later through InternalLoadData.
        /// </summary>
        public ViewerOptionsComponent()
        {
            // The GUID set in ViewerOptionsPreset.
            GUID = new Guid("{CA3F7215-72DA-4B1C-8E28-0B26CDD35466}");
        }

        /// <summary>
        /// Each list property calls Enum.GetValues on every read, so it returns a new array of the
        /// enum's values ordered by their underlying numbers.
        /// </summary>
        public Array TransitionTypeListView { get { return Enum.GetValues(typeof(TransitionTypeType)); } }
        public Array TransitionDirectionListView { get { return Enum.GetValues(typeof(TransitionDirType)); } }
        public Array ZoomListView { get { return Enum.GetValues(typeof(ZoomType)); } }
        public Array PageLayoutListView { get { return Enum.GetValues(typeof(PageLayoutType)); } }
        public Array PageModeListView { get { return Enum.GetValues(typeof(PageModeType)); } }
        public Array FullScreenListView { get { return Enum.GetValues(typeof(FullScreenType)); } }
        public Array PageScalingListView { get { return Enum.GetValues(typeof(PageScalingType)); } }
        /// <summary>
        /// Each setter stores the value and then notifies with no equality check, so assigning the
        /// same value still fires both calls. The name strings must match the property names
        /// exactly for bindings listening by name.
        /// </summary>
        public bool HideToolbarsView { get { return _hideToolbars; } set { _hideToolbars = value; NotifyPropertyChanged("HideToolbarsView"); OnRefresh("HideToolbarsView"); } }
        public bool ShowDocTitleView { get { return _showDocTitle; } set { _showDocTitle = value; NotifyPropertyChanged("ShowDocTitleView"); OnRefresh("ShowDocTitleView"); } }
        public bool HideMenubarView { get { return _hideMenubar; } set { _hideMenubar = value; NotifyPropertyChanged("HideMenubarView"); OnRefresh("HideMenubarView"); } }
        public bool ResizeWindowView { get { return _resizeWindow; } set { _resizeWindow = value; NotifyPropertyChanged("ResizeWindowView"); OnRefresh("ResizeWindowView"); } }
        public bool HideUserView { get { return _hideUser; } set { _hideUser = value; NotifyPropertyChanged("HideUserView"); OnRefresh("HideUserView"); } }
        public TransitionTypeType TransitionTypeView { get { return _transitionType; } set { _transitionType = value; NotifyPropertyChanged("TransitionTypeView"); OnRefresh("TransitionTypeView"); } }
        public TransitionDirType TransitionDirectionView { get { return _transitionDirection; } set { _transitionDirection = value; NotifyPropertyChanged("TransitionDirectionView"); OnRefresh("TransitionDirectionView"); } }
        public int TransitionDurationView { get { return _transitionDuration; } set { _transitionDuration = value; NotifyPropertyChanged("TransitionDurationView"); OnRefresh("TransitionDurationView"); } }
        public int PageDurationView { get { return _pageDuration; } set { _pageDuration = value; NotifyPropertyChanged("PageDurationView"); OnRefresh("PageDurationView"); } }
        public bool StartPageView { get { return _startPage; } set { _startPage = value; NotifyPropertyChanged("StartPageView"); OnRefresh("StartPageView"); } }
        public int PageNumberView { get { return _pageNumber; } set { _pageNumber = value; NotifyPropertyChanged("PageNumberView"); OnRefresh("PageNumberView"); } }
        public ZoomType ZoomView { get { return _zoom; } set { _zoom = value; NotifyPropertyChanged("ZoomView"); OnRefresh("ZoomView"); } }
        public PageLayoutType PageLayoutView { get { return _pageLayout; } set { _pageLayout = value; NotifyPropertyChanged("PageLayoutView"); OnRefresh("PageLayoutView"); } }
        public PageModeType PageModeView { get { return _pageMode; } set { _pageMode = value; NotifyPropertyChanged("PageModeView"); OnRefresh("PageModeView"); } }
        public FullScreenType FullScreenView { get { return _fullScreen; } set { _fullScreen = value; NotifyPropertyChanged("FullScreenView"); OnRefresh("FullScreenView"); } }
        public PageScalingType PageScalingView { get { return _pageScaling; } set { _pageScaling = value; NotifyPropertyChanged("PageScalingView"); OnRefresh("PageScalingView"); } }

        /// <summary>
        /// Runs after the base load and assigns through the setters rather than the fields, so
        /// every one of the sixteen properties notifies its bindings.
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            // The as cast expects CurrentPreset to be of the type GetPresetType returns.
            ViewerOptionsPreset p = CurrentPreset as ViewerOptionsPreset;
            HideToolbarsView = p.HideToolbars;
            ShowDocTitleView = p.ShowDocTitle;
            HideMenubarView = p.HideMenubar;
            ResizeWindowView = p.ResizeWindow;
            HideUserView = p.HideUser;
            TransitionTypeView = p.TransitionType;
            TransitionDirectionView = p.TransitionDirection;
            TransitionDurationView = p.TransitionDuration;
            PageDurationView = p.PageDuration;
            StartPageView = p.StartPage;
            PageNumberView = p.PageNumber;
            ZoomView = p.Zoom;
            PageLayoutView = p.PageLayout;
            PageModeView = p.PageMode;
            FullScreenView = p.FullScreen;
            PageScalingView = p.PageScaling;
        }

        /// <summary>
        /// Mirror of InternalLoadData, with the same sixteen settings in the same order. A setting
        /// added to one method has to be added to the other, or it will not round-trip.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            ViewerOptionsPreset p = CurrentPreset as ViewerOptionsPreset;
            p.HideToolbars = HideToolbarsView;
            p.ShowDocTitle = ShowDocTitleView;
            p.HideMenubar = HideMenubarView;
            p.ResizeWindow = ResizeWindowView;
            p.HideUser = HideUserView;
            p.TransitionType = TransitionTypeView;
            p.TransitionDirection = TransitionDirectionView;
            p.TransitionDuration = TransitionDurationView;
            p.PageDuration = PageDurationView;
            p.StartPage = StartPageView;
            p.PageNumber = PageNumberView;
            p.Zoom = ZoomView;
            p.PageLayout = PageLayoutView;
            p.PageMode = PageModeView;
            p.FullScreen = FullScreenView;
            p.PageScaling = PageScalingView;
        }

        /// <summary>
        /// A new preset filled by its own Default(), not a copy of the current one.
        /// </summary>
        public override Preset CreateDefaultPresetInstance()
        {
            ViewerOptionsPreset preset = new ViewerOptionsPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(ViewerOptionsPreset);
        }
    }
}
