/*
 * Stores one preset's viewer options as sixteen plain properties. They cover hiding of toolbars,
 * menu bar and HideUser; document title display; transition type, direction and duration; page
 * duration; zoom; start page and page number; layout; window resizing; page mode; full screen; and
 * page scaling. A preset is either filled by Default or copied from another preset through the
 * copy constructor, and both constructors stamp the same component GUID. The setters do no
 * checking and raise no notification.
 */
namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    using System;
    using System.Windows;
    using System.Windows.Markup;
    using NovaPDFUtils;
    using System.Windows.Controls;
    using WAFramework;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Formatters that honor this attribute store the private fields, so renaming or retyping a
    /// field changes the stored form.
    /// </summary>
    [Serializable]
    public class ViewerOptionsPreset : Preset
    {
        #region Private Members

        /// <summary>
        /// One backing field per property, each read and written only through its accessor.
        /// </summary>
        private bool _hideToolbars;
        private bool _showDocTitle;
        private TransitionTypeType _transitionType;
        private TransitionDirType _transitionDirection;
        private int _transitionDuration;
        private int _pageDuration;
        private ZoomType _zoom;
        private bool _startPage;
        private int _pageNumber;
        private PageLayoutType _pageLayout;
        private bool _hideMenubar;
        private bool _resizeWindow;
        private bool _hideUser;
        private PageModeType _pageMode;
        private FullScreenType _fullScreen;
        private PageScalingType _pageScaling;

        #endregion

        #region Constructors

        public ViewerOptionsPreset(): base()
        {
            // Fixed component identifier stored in the base Preset's Component, identical in both
            // constructors.
            this.Component = new Guid("{CA3F7215-72DA-4B1C-8E28-0B26CDD35466}");
        }

        /// <summary>
        /// The argument must be a ViewerOptionsPreset. It is cast with 'as', so any other preset
        /// type leaves p null and the first read below throws a NullReferenceException.
        /// </summary>
        public ViewerOptionsPreset(Preset fromPreset) 
            : base(fromPreset)
        {
            this.Component = new Guid("{CA3F7215-72DA-4B1C-8E28-0B26CDD35466}");

            ViewerOptionsPreset p = fromPreset as ViewerOptionsPreset;

            // Every setting is copied, in the same order that Default assigns them.
            this.HideToolbars = p.HideToolbars;
            this.ShowDocTitle = p.ShowDocTitle;
            this.TransitionType = p.TransitionType;
            this.TransitionDirection = p.TransitionDirection;
            this.TransitionDuration = p.TransitionDuration;
            this.PageDuration = p.PageDuration;
            this.Zoom = p.Zoom;
            this.StartPage = p.StartPage;
            this.PageNumber = p.PageNumber;
            this.PageLayout = p.PageLayout;
            this.HideMenubar = p.HideMenubar;
            this.ResizeWindow = p.ResizeWindow;
            this.HideUser = p.HideUser;
            this.PageMode = p.PageMode;
            this.FullScreen = p.FullScreen;
            this.PageScaling = p.PageScaling;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Defaults: toolbars and menu bar shown, document title shown, Replace transition in
        /// Horizontal direction, transition duration 2, page duration 3, start page off with page
        /// number 1, window resizing and HideUser off, and ViewerDefault for zoom, layout, page
        /// mode, full screen and scaling.
        /// </summary>
        public override void Default()
        {
            this.HideToolbars = false;
            this.ShowDocTitle = true;
            this.TransitionType = TransitionTypeType.Replace;
            this.TransitionDirection = TransitionDirType.Horizontal;
            this.TransitionDuration = 2;
            this.PageDuration = 3;
            this.Zoom = ZoomType.ViewerDefault;
            this.StartPage = false;
            this.PageNumber = 1;
            this.PageLayout = PageLayoutType.ViewerDefault;
            this.HideMenubar = false;
            this.ResizeWindow = false;
            this.HideUser = false;
            this.PageMode = PageModeType.ViewerDefault;
            this.FullScreen = FullScreenType.ViewerDefault;
            this.PageScaling = PageScalingType.ViewerDefault;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Plain accessors with no validation, so any value assigned is kept as is.
        /// </summary>
        public bool HideToolbars
        {
            get { return _hideToolbars; }
            set { _hideToolbars = value; }
        }
                
        public bool ShowDocTitle
        {
            get { return _showDocTitle; }
            set { _showDocTitle = value; }
        }

        public TransitionTypeType TransitionType
        {
            get { return _transitionType; }
            set { _transitionType = value; }
        }

        public TransitionDirType TransitionDirection
        {
            get { return _transitionDirection;}
            set { _transitionDirection = value; }
        }

        /// <summary>
        /// Any int is accepted here and in PageDuration, including zero or negative values; Default
        /// sets 2 and 3.
        /// </summary>
        public int TransitionDuration
        {
            get { return _transitionDuration; }
            set { _transitionDuration = value; }
        }

        public int PageDuration
        {
            get { return _pageDuration; }
            set { _pageDuration = value; }
        }

        public ZoomType Zoom
        {
            get{return _zoom;}
            set{_zoom=value;}
        }

        public bool StartPage
        {
            get { return _startPage; }
            set { _startPage = value; }
        }

        /// <summary>
        /// Any int is accepted; Default sets 1.
        /// </summary>
        public int PageNumber
        {
            get{return _pageNumber;}
            set{_pageNumber=value;}
        }

        public PageLayoutType PageLayout
        {
            get { return _pageLayout; }
            set { _pageLayout = value; }
        }

        public bool HideMenubar
        {
            get { return _hideMenubar; }
            set { _hideMenubar = value; }
        }

        public bool ResizeWindow
        {
            get { return _resizeWindow; }
            set { _resizeWindow = value; }
        }

        public bool HideUser
        {
            get { return _hideUser; }
            set { _hideUser = value; }
        }

        public PageModeType PageMode
        {
            get { return _pageMode; }
            set { _pageMode = value; }
        }

        public FullScreenType FullScreen
        {
            get { return _fullScreen; }
            set { _fullScreen = value; }
        }

        public PageScalingType PageScaling
        {
            get { return _pageScaling; }
            set { _pageScaling = value; }
        }

        #endregion
    }

}
