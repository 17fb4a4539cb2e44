/*
 * Lets the user edit a bookmarks preset through properties that raise change notifications and
 * call OnRefresh on each set. InternalInitView fills the font list and nine heading-level entries
 * once, then resets the root bookmark, the definition list and the level settings.
 * InternalLoadData copies a BookmarksPreset into those properties, rebuilding one
 * HeadingDefinition per stored entry, and InternalStoreData writes them back in the same shape.
 * UseLevelsView is capped at the highest heading level in the list, and OpenToLevelView is capped
 * at UseLevelsView. Adding, copying and removing definitions keep their numbered names and the
 * level cap current, and changing the selection can raise a one-time warning about invalid
 * detection options.
 */
using NovaPDFComponent.BookmarksComponentNamespace.BookmarkDefinition;
using NovaPDFUtils.NovaUtil;
using CustomControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public class BookmarksComponent : Component
    {
        #region Private fields

        /// <summary>
        /// Loaded in the constructor; supplies the heading-level labels, the definition name prefix
        /// and the captions and texts of both message boxes.
        /// </summary>
        private ResourceDictionary _resources;
        /// <summary>
        /// True only while UseLevelsView holds a value below the current highest heading level.
        /// UpdateUseLevelsToMaxHeadingLevel leaves such a value alone instead of raising it.
        /// </summary>
        private bool _customUseLevels;
        /// <summary>
        /// Reset to true on every selection change and cleared once CheckDetectionOptions has shown
        /// its dialog, so the warning appears at most once per selection.
        /// </summary>
        private bool _displayInvalidDetectionOptionsWarningMessage;

        private bool _allowMultilineBookmarksView;
        private bool _matchBookmarksRegardlessOfLevelView;
        private int _useLevelsView;
        private int _openToLevelView;
        private RootBookmark _rootBookmarkView;
        private ObservableCollection<HeadingDefinition> _headingDefinitionListView;
        private HeadingDefinition _selectedHeadingDefinitionView;
        private int _selectedHeadingIndexView;

        private ObservableCollection<FontData> _fontListView;
        [NonSerialized] private List<ComboData> _headingLevelListView;

        #endregion

        #region Constructors

        public BookmarksComponent()
        {
            // A fixed identifier for this component, assigned to the base class's GUID.
            GUID = new Guid("{52F32B5D-26BA-4171-B444-AB219A223B0F}");

            _resources = new ResourceDictionary();
            // A relative pack URI into the NovaPDFComponent assembly. Every _resources lookup
            // below depends on this dictionary loading.
            _resources.Source = new Uri(@"/NovaPDFComponent;component/BookmarksComponent/bookmarksresources.xaml",
                                        UriKind.Relative);
        }

        #endregion

        #region Protected methods

        protected override void InternalInitView()
        {
            // Installed fonts are read only when no list is set yet, so later re-initialisations
            // keep the same FontData objects.
            if (FontListView == null)
            {
                var reader = new FontReader();
                FontListView = reader.InstalledFonts;
            }

            // Builds nine entries with Index 0 to 8, labelled from the resource keys Heading1 to
            // Heading9. Index 0 is Heading1, so the level number is Index + 1.
            if (HeadingLevelListView == null)
            {
                HeadingLevelListView = new List<ComboData>();
                for (var index = 0; index < 9; ++index)
                {
                    HeadingLevelListView.Add(new ComboData(index, _resources[@"Heading" + (index + 1)].ToString()));
                }
            }

            // The list must be replaced before UseLevelsView is set, because its setter reads the
            // list through GetMaxHeadingLevel. An empty list gives a maximum of 1, so
            // UseLevelsView and OpenToLevelView both settle at 1.
            RootBookmarkView = new RootBookmark(this);
            HeadingDefinitionListView = new ObservableCollection<HeadingDefinition>();
            // Setting a null selection runs CheckDetectionOptions, which does nothing for null.
            SelectedHeadingDefinitionView = null;
            SelectedHeadingIndexView = -1;
            UseLevelsView = 1;
            OpenToLevelView = 1;

            _customUseLevels = false;
            _displayInvalidDetectionOptionsWarningMessage = true;
        }

        protected override void InternalLoadData()
        {
            //load base component data
            base.InternalLoadData();

            //load the bookmarks current table data
            var bookmarksPreset = CurrentPreset as BookmarksPreset;

            // The preset was obtained with as, so these lines assume CurrentPreset is a
            // BookmarksPreset.
            AllowMultilineBookmarksView = bookmarksPreset.AllowMultilineBookmarks;
            MatchBookmarksRegardlessOfLevelView = bookmarksPreset.MatchBookmarksRegardlessOfLevel;

            // Copies values onto the existing RootBookmarkView object rather than replacing it, so
            // it stays the instance created in InternalInitView.
            RootBookmarkView.Bold = bookmarksPreset.RootBookmark.Bold;
            RootBookmarkView.Color = bookmarksPreset.RootBookmark.Color;
            RootBookmarkView.Enabled = bookmarksPreset.RootBookmark.Enabled;
            RootBookmarkView.Italic = bookmarksPreset.RootBookmark.Italic;
            RootBookmarkView.Name = bookmarksPreset.RootBookmark.Name;

            HeadingDefinitionListView.Clear();
            StoreEnabled = false;
            foreach (var headingDefinitionData in bookmarksPreset.HeadingDefinitionList)
            {
                // Starts from the defaults: a name from the current count, the first heading level
                // and the Arial font. Most of these are overwritten below.
                var headingDefinition = CreateHeadingDefinition();

                headingDefinition.Description = headingDefinitionData.Description;
                headingDefinition.Enabled = headingDefinitionData.Enabled;
                // The stored level is an index that is mapped back to the shared entry in
                // HeadingLevelListView. An index outside 0 to 8 throws.
                headingDefinition.HeadingLevel = HeadingLevelListView[headingDefinitionData.HeadingLevel];
                headingDefinition.Name = headingDefinitionData.Name;

                headingDefinition.DetectionOptions.DetectBold = headingDefinitionData.DetectionOptions.DetectBold;
                headingDefinition.DetectionOptions.DetectColor = headingDefinitionData.DetectionOptions.DetectColor;
                headingDefinition.DetectionOptions.DetectFont = headingDefinitionData.DetectionOptions.DetectFont;
                headingDefinition.DetectionOptions.DetectionColor = headingDefinitionData.DetectionOptions.DetectionColor;
                // The font is matched by name only, against the installed list. Without a match, a
                // new Arial FontData is created that is not an entry of FontListView.
                var found = false;
                foreach (var entry in FontListView)
                {
                    if (entry.FontName == headingDefinitionData.DetectionOptions.FontName)
                    {
                        headingDefinition.DetectionOptions.DetectionFont = entry;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    headingDefinition.DetectionOptions.DetectionFont = new FontData("Arial", FontType.Normal);
                }
                headingDefinition.DetectionOptions.DetectionSize = headingDefinitionData.DetectionOptions.DetectionSize;
                headingDefinition.DetectionOptions.DetectionSizeMargin =
                    headingDefinitionData.DetectionOptions.DetectionSizeMargin;
                headingDefinition.DetectionOptions.DetectItalic = headingDefinitionData.DetectionOptions.DetectItalic;
                headingDefinition.DetectionOptions.DetectSize = headingDefinitionData.DetectionOptions.DetectSize;
                headingDefinition.DetectionOptions.DetectStyle = headingDefinitionData.DetectionOptions.DetectStyle;

                headingDefinition.DisplayOptions.Bold = headingDefinitionData.DisplayOptions.Bold;
                headingDefinition.DisplayOptions.Color = headingDefinitionData.DisplayOptions.Color;
                headingDefinition.DisplayOptions.Italic = headingDefinitionData.DisplayOptions.Italic;

                HeadingDefinitionListView.Add(headingDefinition);
            }
            // Set once the loaded definitions are listed, so its clamp compares against their
            // highest level and not the previous list's.
            UseLevelsView = bookmarksPreset.UseLevels;
            // Must be set before GetDefaultHeadingDefinition, which reads it. That call turns -1
            // into 0 when the list has entries, and an index past the end of the list throws.
            SelectedHeadingIndexView = bookmarksPreset.SelectedHeadingIndex;
            // Setting the selection runs CheckDetectionOptions, so the invalid-options dialog can
            // appear during a load.
            SelectedHeadingDefinitionView = GetDefaultHeadingDefinition();
            // Set after UseLevelsView so the clamp uses the loaded value. For example, stored
            // UseLevels 3 with definitions reaching only level 2 gives 2, and a stored OpenToLevel
            // of 3 then becomes 2.
            OpenToLevelView = bookmarksPreset.OpenToLevel;
        }

        protected override void InternalStoreData()
        {
            //store base component data
            base.InternalStoreData();

            //store current bookmarks table data
            var bookmarksPreset = CurrentPreset as BookmarksPreset;

            bookmarksPreset.AllowMultilineBookmarks = AllowMultilineBookmarksView;
            bookmarksPreset.MatchBookmarksRegardlessOfLevel = MatchBookmarksRegardlessOfLevelView;
            bookmarksPreset.UseLevels = UseLevelsView;
            bookmarksPreset.OpenToLevel = OpenToLevelView;
            bookmarksPreset.RootBookmark.Bold = RootBookmarkView.Bold;
            bookmarksPreset.RootBookmark.Color = RootBookmarkView.Color;
            bookmarksPreset.RootBookmark.Enabled = RootBookmarkView.Enabled;
            bookmarksPreset.RootBookmark.Italic = RootBookmarkView.Italic;
            bookmarksPreset.RootBookmark.Name = RootBookmarkView.Name;
            bookmarksPreset.SelectedHeadingIndex = SelectedHeadingIndexView;
            // The stored list is rebuilt from scratch with new HeadingDefinitionData objects, in
            // the same order as the view list.
            bookmarksPreset.HeadingDefinitionList.Clear();
            foreach (var headingDefinition in HeadingDefinitionListView)
            {
                var headingDefinitionData = new HeadingDefinitionData();
                headingDefinitionData.Description = headingDefinition.Description;
                headingDefinitionData.Enabled = headingDefinition.Enabled;
                // Only the level's Index is stored; InternalLoadData turns it back into the shared
                // entry.
                headingDefinitionData.HeadingLevel = headingDefinition.HeadingLevel.Index;
                headingDefinitionData.Name = headingDefinition.Name;

                headingDefinitionData.DetectionOptions.DetectBold = headingDefinition.DetectionOptions.DetectBold;
                headingDefinitionData.DetectionOptions.DetectColor = headingDefinition.DetectionOptions.DetectColor;
                headingDefinitionData.DetectionOptions.DetectFont = headingDefinition.DetectionOptions.DetectFont;
                headingDefinitionData.DetectionOptions.DetectionColor = headingDefinition.DetectionOptions.DetectionColor;
                // Both font name and type are written, though loading matches on the name alone.
                headingDefinitionData.DetectionOptions.FontName = headingDefinition.DetectionOptions.DetectionFont.FontName;
                headingDefinitionData.DetectionOptions.FontType = headingDefinition.DetectionOptions.DetectionFont.FontType;
                headingDefinitionData.DetectionOptions.DetectionSize = headingDefinition.DetectionOptions.DetectionSize;
                headingDefinitionData.DetectionOptions.DetectionSizeMargin =
                    headingDefinition.DetectionOptions.DetectionSizeMargin;
                headingDefinitionData.DetectionOptions.DetectItalic = headingDefinition.DetectionOptions.DetectItalic;
                headingDefinitionData.DetectionOptions.DetectSize = headingDefinition.DetectionOptions.DetectSize;
                headingDefinitionData.DetectionOptions.DetectStyle = headingDefinition.DetectionOptions.DetectStyle;

                headingDefinitionData.DisplayOptions.Bold = headingDefinition.DisplayOptions.Bold;
                headingDefinitionData.DisplayOptions.Color = headingDefinition.DisplayOptions.Color;
                headingDefinitionData.DisplayOptions.Italic = headingDefinition.DisplayOptions.Italic;

                bookmarksPreset.HeadingDefinitionList.Add(headingDefinitionData);
            }
        }

        #endregion

        #region Preset methods

        /// <summary>
        /// Returns a new preset filled by its own Default method.
        /// </summary>
        public override Preset CreateDefaultPresetInstance()
        {
            var bookmarksPreset = new BookmarksPreset();
            bookmarksPreset.Default();
            return bookmarksPreset;
        }

        public override Type GetPresetType()
        {
            return typeof(BookmarksPreset);
        }

        #endregion

        #region Public Properties

        public bool AllowMultilineBookmarksView
        {
            get { return _allowMultilineBookmarksView; }
            set
            {
                _allowMultilineBookmarksView = value;
                NotifyPropertyChanged(@"AllowMultilineBookmarksView");
                OnRefresh(@"AllowMultilineBookmarksView");
            }
        }

        public bool MatchBookmarksRegardlessOfLevelView
        {
            get { return _matchBookmarksRegardlessOfLevelView; }
            set
            {
                _matchBookmarksRegardlessOfLevelView = value;
                NotifyPropertyChanged(@"MatchBookmarksRegardlessOfLevelView");
                OnRefresh(@"MatchBookmarksRegardlessOfLevelView");
            }
        }

        /// <summary>
        /// The highest allowed value is the highest heading level in the list. For example, with a
        /// maximum of 3, setting 2 keeps 2 and marks it custom. Setting 3 or 5 stores 3 and clears
        /// the custom flag.
        /// </summary>
        public int UseLevelsView
        {
            get { return _useLevelsView; }
            set
            {
                var maxLevel = GetMaxHeadingLevel();
                if (value < maxLevel)
                {
                    _useLevelsView = value;
                    _customUseLevels = true;
                }
                else
                {
                    _useLevelsView = maxLevel;
                    _customUseLevels = false;
                }

                NotifyPropertyChanged(@"UseLevelsView");
                OnRefresh(@"UseLevelsView");

                // _useLevelsView is already updated here, so the OpenToLevelView setter clamps
                // against the new value and raises its own notifications.
                if (OpenToLevelView > _useLevelsView)
                {
                    OpenToLevelView = _useLevelsView;
                }
            }
        }

        /// <summary>
        /// Only an upper bound is applied; values below 1 pass through unchanged.
        /// </summary>
        public int OpenToLevelView
        {
            get { return _openToLevelView; }
            set
            {
                //can not open to level a value greater than start to level
                _openToLevelView = value <= UseLevelsView ? value : UseLevelsView;

                NotifyPropertyChanged(@"OpenToLevelView");
                OnRefresh(@"OpenToLevelView");
            }
        }

        public RootBookmark RootBookmarkView
        {
            get { return _rootBookmarkView; }
            set
            {
                _rootBookmarkView = value;
                NotifyPropertyChanged(@"RootBookmarkView");
                OnRefresh(@"RootBookmarkView");
            }
        }

        public ObservableCollection<HeadingDefinition> HeadingDefinitionListView
        {
            get { return _headingDefinitionListView; }
            set
            {
                _headingDefinitionListView = value;
                NotifyPropertyChanged(@"HeadingDefinitionListView");
                OnRefresh(@"HeadingDefinitionListView");
            }
        }

        /// <summary>
        /// The invalid-options check, and any dialog, runs before the change is announced. The
        /// notifications then run with StoreEnabled off, and its earlier value is restored
        /// afterwards.
        /// </summary>
        public HeadingDefinition SelectedHeadingDefinitionView
        {
            get { return _selectedHeadingDefinitionView; }
            set
            {
                _selectedHeadingDefinitionView = value;

                _displayInvalidDetectionOptionsWarningMessage = true;
                CheckDetectionOptions();

                var storeEnabled = StoreEnabled;
                StoreEnabled = false;

                NotifyPropertyChanged(@"SelectedHeadingDefinitionView");
                OnRefresh(@"SelectedHeadingDefinitionView");

                StoreEnabled = storeEnabled;
            }
        }

        /// <summary>
        /// As with the selected definition, the notifications run with StoreEnabled off and its
        /// previous value is restored afterwards.
        /// </summary>
        public int SelectedHeadingIndexView
        {
            get { return _selectedHeadingIndexView; }
            set
            {
                _selectedHeadingIndexView = value;

                var storeEnabled = StoreEnabled;
                StoreEnabled = false;

                NotifyPropertyChanged(@"SelectedHeadingIndexView");
                OnRefresh(@"SelectedHeadingIndexView");

                StoreEnabled = storeEnabled;
            }
        }

        public ObservableCollection<FontData> FontListView
        {
            get { return _fontListView; }
            set
            {
                _fontListView = value;
                NotifyPropertyChanged(@"FontListView");
                OnRefresh(@"FontListView");
            }
        }

        public List<ComboData> HeadingLevelListView
        {
            get { return _headingLevelListView; }
            set
            {
                _headingLevelListView = value;
                NotifyPropertyChanged(@"HeadingLevelListView");
                OnRefresh(@"HeadingLevelListView");
            }
        }

        /// <summary>
        /// Raises the notification and refresh for any named property without changing a value.
        /// </summary>
        public void SaveData(string property)
        {
            NotifyPropertyChanged(property);
            OnRefresh(property);
        }

        public void AddHeadingDefinition()
        {
            HeadingDefinition headingDefinition;
            // With this limit, the highest number a new name gets is 99, which still fits the
            // two-digit name format.
            if (HeadingDefinitionListView.Count < 99)
            {
                headingDefinition = CreateHeadingDefinition();
                HeadingDefinitionListView.Add(headingDefinition);
                NotifyPropertyChanged("HeadingDefinitionListView");

                // Selecting the new definition resets the warning flag and runs the
                // detection-options check on it.
                SelectedHeadingDefinitionView = headingDefinition;
            }
            else
            {
                var messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.OK, MessageBoxWindow.BoxType.Standard);

                messageBox.MessageCaption = _resources[@"WindowTitle"].ToString();
                messageBox.MessageText = _resources[@"DefinitionMessage"].ToString();

                // The dialog gets an owner and icon only when a window is registered under
                // MainWindow in GlobalValues.
                if (GlobalValues.ContainsKey(@"MainWindow"))
                {
                    messageBox.Owner = GlobalValues[@"MainWindow"] as Window;
                    messageBox.Icon = (GlobalValues[@"MainWindow"] as Window).Icon;
                }

                messageBox.ShowDialog();
            }
        }

        public void CopyHeadingDefinition(HeadingDefinition headingDefinition)
        {
            if (headingDefinition != null)
            {
                // The copy is named from the current count and pointed at the same owning
                // component as the source, its options too (the component is not serialized).
                // Its level and font are the source's entries of the lists the combo boxes show.
                var headingDefinitionCopy = ObjectCopier.Clone(headingDefinition);
                // Gives the copy the source's owning component, since the clone does not carry it.
                headingDefinitionCopy.Component = headingDefinition.Component;
                headingDefinitionCopy.DetectionOptions.Component = headingDefinitionCopy.DisplayOptions.Component = headingDefinition.Component;
                headingDefinitionCopy.HeadingLevel = headingDefinition.HeadingLevel;
                headingDefinitionCopy.DetectionOptions.DetectionFont = headingDefinition.DetectionOptions.DetectionFont;
                // The name comes from the count before the copy is added. With three definitions,
                // the copy's number is 04.
                headingDefinitionCopy.Name = GetNextHeadingDefinitionName();
                HeadingDefinitionListView.Add(headingDefinitionCopy);
                NotifyPropertyChanged("HeadingDefinitionListView");
                SelectedHeadingDefinitionView = headingDefinitionCopy;
            }
        }

        /// <summary>
        /// removedIndex is expected to be the position the item held. Every later definition is
        /// renamed from its new position, replacing any name it had. For example, removing index 1
        /// of four renumbers the last two to 02 and 03.
        /// </summary>
        public void RemoveHeadingDefinition(HeadingDefinition headingDefinition, int removedIndex)
        {
            if (headingDefinition != null)
            {
                HeadingDefinitionListView.Remove(headingDefinition);

                for (var index = removedIndex; index < HeadingDefinitionListView.Count; ++index)
                {
                    HeadingDefinitionListView[index].Name = GetNextHeadingDefinitionName(index);
                }

                // Removing the only definition at the top level can lower the maximum, so the
                // level cap is recomputed here.
                UpdateUseLevelsToMaxHeadingLevel();

                NotifyPropertyChanged("HeadingDefinitionListView");
            }
        }

        /// <summary>
        /// Lowers UseLevelsView when it exceeds the highest heading level, and raises it to that
        /// level when it is lower and not custom. For example, with a maximum of 4, a value of 2
        /// set by default becomes 4, while a custom 2 stays.
        /// </summary>
        public void UpdateUseLevelsToMaxHeadingLevel()
        {
            var maxHeadingLevel = GetMaxHeadingLevel();
            // When UseLevelsView already equals the maximum, nothing is set and no notification is
            // raised.
            if (UseLevelsView > maxHeadingLevel || (UseLevelsView < maxHeadingLevel && !_customUseLevels))
            {
                UseLevelsView = maxHeadingLevel;
            }
        }

        public void CheckDetectionOptions()
        {
            // The dialog appears only for an enabled selection whose options fail IsValid, and
            // only while the flag is still set.
            if (
                SelectedHeadingDefinitionView != null
                && SelectedHeadingDefinitionView.Enabled
                && !SelectedHeadingDefinitionView.DetectionOptions.IsValid()
                && _displayInvalidDetectionOptionsWarningMessage
                )
            {
                var messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Yes, MessageBoxWindow.BoxType.Confirmation);

                messageBox.MessageCaption = _resources["WindowTitle"].ToString();
                messageBox.MessageText = _resources["InvalidHeadingDefinition"].ToString();

                if (GlobalValues.ContainsKey(@"MainWindow"))
                {
                    messageBox.Owner = GlobalValues[@"MainWindow"] as Window;
                    messageBox.Icon = (GlobalValues[@"MainWindow"] as Window).Icon;
                }

                var messageBoxResult = messageBox.ShowDialog();
                // ShowDialog returns a nullable bool, so only an explicit true disables the
                // definition. A closed or cancelled dialog leaves it enabled.
                if (messageBoxResult == true)
                {
                    SelectedHeadingDefinitionView.Enabled = false;
                }

                // Cleared whatever the answer, so further calls on the same selection stay silent
                // until the selection changes.
                _displayInvalidDetectionOptionsWarningMessage = false;
            }
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Returns the first installed font named Arial, or null when there is none. New
        /// definitions then get a null font.
        /// </summary>
        private FontData GetDefaultFont()
        {
            FontData defaultFont = null;
            foreach (var font in FontListView)
            {
                if (font.FontName == "Arial")
                {
                    defaultFont = font;
                    break;
                }
            }

            return defaultFont;
        }

        /// <summary>
        /// The first entry: Index 0, labelled Heading1.
        /// </summary>
        private ComboData GetDefaultHeadingLevel()
        {
            return HeadingLevelListView[0];
        }

        /// <summary>
        /// Returns the definition at the selected index. With no selection and a non-empty list, it
        /// also moves the selection index to 0. It returns null for an empty list.
        /// </summary>
        private HeadingDefinition GetDefaultHeadingDefinition()
        {
            if (SelectedHeadingIndexView > -1)
            {
                return HeadingDefinitionListView[SelectedHeadingIndexView];
            }
            else if (HeadingDefinitionListView.Count > 0)
            {
                SelectedHeadingIndexView = 0;
                return HeadingDefinitionListView[SelectedHeadingIndexView];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Appends the position plus one as two digits to the resource prefix: 0 gives 01 and 9
        /// gives 10.
        /// </summary>
        private string GetNextHeadingDefinitionName(int previousHeadingDefinitionNumber)
        {
            return String.Format(_resources["Definition"].ToString() + (previousHeadingDefinitionNumber + 1).ToString("00"));
        }

        /// <summary>
        /// Uses the current count, so the name is the one for the next position to be added; a null
        /// list gives 01.
        /// </summary>
        private string GetNextHeadingDefinitionName()
        {
            var count = HeadingDefinitionListView != null ? HeadingDefinitionListView.Count : 0;
            return GetNextHeadingDefinitionName(count);
        }

        private HeadingDefinition CreateHeadingDefinition()
        {
            return new HeadingDefinition(
                GetNextHeadingDefinitionName(), 
                GetDefaultHeadingLevel(),
                GetDefaultFont(),
                this
                );
        }

        /// <summary>
        /// Returns a level from 1 to 9, and 1 for an empty list. For example, definitions at Index
        /// 0 and 2 give 3.
        /// </summary>
        private int GetMaxHeadingLevel() //required to use Level parameter
        {
            var level = 1; //start with minimal value that is level 1
            foreach (var headingDefinition in HeadingDefinitionListView)
            {
                var ask = headingDefinition.HeadingLevel.Index + 1;  //from 0 to 8 so need +1 to add to required level 1 to 9
                if (level < ask)
                {
                    level = ask;
                }
            }
            return level;
        }

        #endregion
    }
}
