/*
 * Declares the viewer options area's enumerations: page layout, page mode, full-screen panels,
 * transition direction and kind, zoom, and page scaling. None sets explicit values, so each
 * member's number is its position from 0. All but TransitionDirType begin with ViewerDefault,
 * which is therefore 0 in each and is what a zero-initialised field of these types holds.
 */
using System;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{

    #region enums

    /// <summary>
    /// page layout types
    /// </summary>
    [Serializable]
    public enum PageLayoutType
    {
        /// <summary>
        /// Values run from 0 for ViewerDefault to 6 for TwoPageScrollingRight.
        /// </summary>
        ViewerDefault,
        SinglePageView,
        SinglePageScrolling,
        TwoPageViewLeft,
        TwoPageViewRight,
        TwoPageScrollingLeft,
        TwoPageScrollingRight
    }

    /// <summary>
    /// page mode type
    /// </summary>
    [Serializable]
    public enum PageModeType
    {
        /// <summary>
        /// The first four names match FullScreenType with the same numbers 0 to 3; only this enum
        /// adds FullScreenMode, as 4.
        /// </summary>
        ViewerDefault,
        ShowNone,
        ShowBookmarks,
        ShowPageThumbnails,
        FullScreenMode
    }

    /// <summary>
    /// full screen options
    /// </summary>
    [Serializable]
    public enum FullScreenType
    {
        ViewerDefault,
        ShowNone,
        ShowBookmarks,
        ShowPageThumbnails
    }

    /// <summary>
    /// transition direction types
    /// </summary>
    [Serializable]
    public enum TransitionDirType
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// transition types
    /// </summary>
    [Serializable]
    public enum TransitionTypeType
    {
        /// <summary>
        /// Fourteen members: ViewerDefault is 0 and Fade is 13.
        /// </summary>
        ViewerDefault,
        Replace,
        Split,
        Blinds,
        Box,
        Wipe,
        Dissolve,
        Glitter,
        FlyIn,
        FlyOut,
        Push,
        Cover,
        Uncover,
        Fade
    }

    /// <summary>
    /// zoom type
    /// </summary>
    [Serializable]
    public enum ZoomType
    {
        /// <summary>
        /// The six fit and default modes take 0 to 5 and the fixed percentages follow, so Percent25
        /// is 6, Percent100 is 9 and Percent400 is 13.
        /// </summary>
        ViewerDefault,
        FitPage,
        FitWidth,
        FitHeight,
        ActualSize,
        FitVisible,
        Percent25,
        Percent50,
        Percent75,
        Percent100,
        Percent150,
        Percent200,
        Percent300,
        Percent400

    }

    /// <summary>
    /// page scaling type
    /// </summary>
    [Serializable]
    public enum PageScalingType
    {
        /// <summary>
        /// Only two values: ViewerDefault is 0 and None is 1.
        /// </summary>
        ViewerDefault,
        None
    }

    #endregion enums

}
