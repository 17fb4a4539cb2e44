/*
 * Holds the serializable settings for a bookmarks preset: how headings are detected, what each
 * heading definition contains, and the preset options that hold them. Each class has a default
 * constructor that fills in starting values and a copy constructor. The copy constructors build
 * new nested option objects, so editing a copy leaves the source untouched. BookmarksPreset ties
 * itself to one component by a fixed GUID and starts with an empty definition list. Default() then
 * adds one definition with default values.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    /// <summary>
    /// Each Detect flag switches one matching criterion on or off. The value fields beside a flag
    /// hold the settings for that criterion.
    /// </summary>
    [Serializable]
    public class HeadingDefinitionDetectionOptionsData
    {
        public bool DetectFont;
        public string FontName;
        public NovaPDFUtils.NovaUtil.FontType FontType;

        public bool DetectSize;
        public double DetectionSize;
        public double DetectionSizeMargin;

        public bool DetectStyle;
        public bool DetectBold;
        public bool DetectItalic;

        public bool DetectColor;
        public string DetectionColor;

        /// <summary>
        /// Starting criteria: Arial as a standard font type, size 16 with a 0.5 margin, and bold
        /// required but italic not. Color detection is off, though an ARGB color string is still
        /// stored.
        /// </summary>
        public HeadingDefinitionDetectionOptionsData()
        {
            DetectFont = true;
            FontName = "Arial";
            FontType = NovaPDFUtils.NovaUtil.FontType.StandardType;

            DetectSize = true;
            DetectionSize = 16;
            DetectionSizeMargin = 0.5;

            DetectStyle = true;
            DetectBold = true;
            DetectItalic = false;

            DetectColor = false;
            DetectionColor = "#FF000000";
        }

        /// <summary>
        /// Copies field by field. The copy needs a non-null source.
        /// </summary>
        public HeadingDefinitionDetectionOptionsData(HeadingDefinitionDetectionOptionsData copy)
        {
            DetectFont = copy.DetectFont;
            FontName = copy.FontName;
            FontType = copy.FontType;

            DetectSize = copy.DetectSize;
            DetectionSize = copy.DetectionSize;
            DetectionSizeMargin = copy.DetectionSizeMargin;

            DetectStyle = copy.DetectStyle;
            DetectBold = copy.DetectBold;
            DetectItalic = copy.DetectItalic;

            DetectColor = copy.DetectColor;
            DetectionColor = copy.DetectionColor;
        }
    }

    /// <summary>
    /// One heading definition: its name, the heading level it maps to, whether it is enabled, and
    /// its detection and display options.
    /// </summary>
    [Serializable]
    public class HeadingDefinitionData
    {    
        public string Name;
        public string Description;
        public int HeadingLevel;
        public bool Enabled;

        public HeadingDefinitionDetectionOptionsData DetectionOptions;
        public HeadingDefinitionDisplayOptionsData DisplayOptions;
        

        /// <summary>
        /// A new definition is named Definition01, sits at level 0, is enabled, and gets fresh
        /// default detection and display options.
        /// </summary>
        public HeadingDefinitionData()
        {
            Name = "Definition01";
            HeadingLevel = 0;
            Enabled = true;

            DetectionOptions = new HeadingDefinitionDetectionOptionsData();
            DisplayOptions = new HeadingDefinitionDisplayOptionsData();
        }

        /// <summary>
        /// Builds new detection and display option objects from the source's, so the two
        /// definitions share no mutable options.
        /// </summary>
        public HeadingDefinitionData(HeadingDefinitionData copy)
        {
            Name = copy.Name;
            HeadingLevel = copy.HeadingLevel;
            Enabled = copy.Enabled;
            
            DetectionOptions = new HeadingDefinitionDetectionOptionsData(copy.DetectionOptions);
            DisplayOptions = new HeadingDefinitionDisplayOptionsData(copy.DisplayOptions);
        }
    }

    [Serializable]
    public class BookmarksPreset : Preset
    {
        /// <summary>
        /// Starts with an empty definition list and a new root bookmark. The selected heading index
        /// is -1, which matches no list position. Default() adds the first definition.
        /// </summary>
        public BookmarksPreset()
        {
            // The same GUID literal appears in both constructors. Both must change together for
            // copies to keep belonging to the same component.
            Component = Guid.Parse("{52F32B5D-26BA-4171-B444-AB219A223B0F}");

            HeadingDefinitionList = new List<HeadingDefinitionData>();
            RootBookmark = new RootBookmarkData();
            SelectedHeadingIndex = -1;
        }
        
        /// <summary>
        /// Expects fromPreset to be a BookmarksPreset, since all of its bookmark fields are read
        /// from that cast. The GUID is set again after the base copy runs.
        /// </summary>
        public BookmarksPreset(Preset fromPreset) : base(fromPreset)
        {
            Component = Guid.Parse("{52F32B5D-26BA-4171-B444-AB219A223B0F}");

            BookmarksPreset copyPreset = fromPreset as BookmarksPreset;
            AllowMultilineBookmarks = copyPreset.AllowMultilineBookmarks;

            MatchBookmarksRegardlessOfLevel = copyPreset.MatchBookmarksRegardlessOfLevel;
            UseLevels = copyPreset.UseLevels;
            OpenToLevel = copyPreset.OpenToLevel;

            // The root bookmark and each definition are rebuilt through their copy constructors, a
            // deep copy. The list itself is new, so adding to or removing from one preset's list
            // does not affect the other.
            RootBookmark = new RootBookmarkData(copyPreset.RootBookmark);

            HeadingDefinitionList = new List<HeadingDefinitionData>();
            foreach (HeadingDefinitionData def in copyPreset.HeadingDefinitionList)
            {
                HeadingDefinitionList.Add(new HeadingDefinitionData(def));
            }
            SelectedHeadingIndex = copyPreset.SelectedHeadingIndex;
        }

        /// <summary>
        /// Adds one new definition to the current list without clearing it. On a freshly built
        /// preset this leaves exactly one definition. UseLevels and OpenToLevel both start at 1.
        /// </summary>
        public override void Default()
        {
            AllowMultilineBookmarks = false;
            
            MatchBookmarksRegardlessOfLevel = false;
            HeadingDefinitionList.Add(new HeadingDefinitionData());
            UseLevels = 1;
            OpenToLevel = 1;

            SelectedHeadingIndex = -1;
        }

        private bool _allowMultilineBookmarks;
        public bool AllowMultilineBookmarks
        {
            get
            {
                return _allowMultilineBookmarks;
            }
            set
            {
                _allowMultilineBookmarks = value;
            }
        }

        private bool _matchBookmarksRegardlessOfLevel;
        public bool MatchBookmarksRegardlessOfLevel
        {
            get
            {
                return this._matchBookmarksRegardlessOfLevel;
            }
            set
            {
                _matchBookmarksRegardlessOfLevel = value;
            }
        }

        private int _useLevels;
        /// <summary>
        /// A plain int with no range check. The setter stores any value as given.
        /// </summary>
        public int UseLevels
        {
            get
            {
                return _useLevels;
            }
            set
            {
                _useLevels = value;
            }
        }

        private int _openToLevel;
        /// <summary>
        /// Also unchecked. The setter stores any value as given.
        /// </summary>
        public int OpenToLevel
        {
            get
            {
                return _openToLevel;
            }
            set
            {
                _openToLevel = value;
            }
        }

        private RootBookmarkData _rootBookmark;
        public RootBookmarkData RootBookmark
        {
            get
            {
                return _rootBookmark;
            }
            set
            {
                _rootBookmark = value;
            }
        }

        private List<HeadingDefinitionData> _headingDefinitionList;
        /// <summary>
        /// The setter stores the assigned list by reference, so later changes through either holder
        /// are visible to both.
        /// </summary>
        public List<HeadingDefinitionData> HeadingDefinitionList
        {
            get
            {
                return _headingDefinitionList;
            }
            set
            {
                _headingDefinitionList = value;
            }
        }

        private int _selectedHeadingIndex;
        /// <summary>
        /// Holds a position in HeadingDefinitionList. Nothing here keeps it within the list's
        /// bounds when the list changes.
        /// </summary>
        public int SelectedHeadingIndex
        {
            get
            {
                return _selectedHeadingIndex;
            }
            set
            {
                _selectedHeadingIndex = value;
            }
        }
    }
}
