/*
 * Binds the thirteen advanced output options of an AdvancedOptionsPreset to bindable view
 * properties: twelve flags plus a page-selection string. InternalLoadData reads the current preset
 * into the view properties. Each setter stores the value and then calls NotifyPropertyChanged and
 * OnRefresh with its own name, so the UI follows every assignment. InternalStoreData writes the
 * edited values back into the same preset instance. The base class learns the preset class and how
 * to make a default one from CreateDefaultPresetInstance and GetPresetType. The preset is only
 * read in InternalLoadData and only written in InternalStoreData.
 */
using System;
using System.ComponentModel;
using System.Windows;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    public class AdvancedOptionsComponent : WAFramework.Component
    {
        #region ComponentViews

        /// <summary>
        /// View-side copies of the preset values; edits here stay local until InternalStoreData
        /// copies them back.
        /// </summary>
        private bool _optimizeImageSequencesView;
        private bool _optimizeTextView;
        private bool _correctLineWidthView;
        private bool _correctFillColorsView;
        private bool _printOnlyThesePagesView;
        /// <summary>
        /// Holds the page list as free text; the component keeps it unparsed, and it may be null
        /// when the preset's Pages was never set by Default.
        /// </summary>
        private string _pagesView;
        private bool _ignoreEmptyPagesView;
        private bool _imagePlaceholdersView;
        private bool _ignoreWhiteRectanglesView;
        private bool _silentPrintView;
        private bool _checkCreateFileView;
        private bool _addEmptyPageView;
        private bool _oddPagesView;

        #endregion

        #region ComponentViews Properties

        /// <summary>
        /// Every setter in this region follows the same order: field, then NotifyPropertyChanged,
        /// then OnRefresh, each with the literal property name. Renaming a property without
        /// changing its string breaks its notification.
        /// </summary>
        public bool OptimizeImageSequencesView
        {
            get { return _optimizeImageSequencesView; }
            set
            {
                _optimizeImageSequencesView = value;
                NotifyPropertyChanged("OptimizeImageSequencesView");
                OnRefresh("OptimizeImageSequencesView");
            }
        }

        public bool OptimizeTextView
        {
            get { return _optimizeTextView; }
            set
            {
                _optimizeTextView = value;
                NotifyPropertyChanged("OptimizeTextView");
                OnRefresh("OptimizeTextView");
            }
        }

        public bool CorrectLineWidthView
        {
            get { return _correctLineWidthView; }
            set
            {
                _correctLineWidthView = value;
                NotifyPropertyChanged("CorrectLineWidthView");
                OnRefresh("CorrectLineWidthView");
            }
        }

        public bool CorrectFillColorsView
        {
            get { return _correctFillColorsView; }
            set
            {
                _correctFillColorsView = value;
                NotifyPropertyChanged("CorrectFillColorsView");
                OnRefresh("CorrectFillColorsView");
            }
        }

        public bool PrintOnlyThesePagesView
        {
            get { return _printOnlyThesePagesView; }
            set
            {
                _printOnlyThesePagesView = value;
                NotifyPropertyChanged("PrintOnlyThesePagesView");
                OnRefresh("PrintOnlyThesePagesView");
            }
        }

        public string PagesView
        {
            get { return _pagesView; }
            set
            {
                _pagesView = value;
                NotifyPropertyChanged("PagesView");
                OnRefresh("PagesView");
            }
        }

        public bool IgnoreEmptyPagesView
        {
            get { return _ignoreEmptyPagesView; }
            set
            {
                _ignoreEmptyPagesView = value;
                NotifyPropertyChanged("IgnoreEmptyPagesView");
                OnRefresh("IgnoreEmptyPagesView");
            }
        }

        public bool ImagePlaceholdersView
        {
            get { return _imagePlaceholdersView; }
            set
            {
                _imagePlaceholdersView = value;
                NotifyPropertyChanged("ImagePlaceholdersView");
                OnRefresh("ImagePlaceholdersView");
            }
        }

        public bool IgnoreWhiteRectanglesView
        {
            get { return _ignoreWhiteRectanglesView; }
            set
            {
                _ignoreWhiteRectanglesView = value;
                NotifyPropertyChanged("IgnoreWhiteRectanglesView");
                OnRefresh("IgnoreWhiteRectanglesView");
            }
        }

        public bool SilentPrintView
        {
            get { return _silentPrintView; }
            set
            {
                _silentPrintView = value;
                NotifyPropertyChanged("SilentPrintView");
                OnRefresh("SilentPrintView");
            }
        }

        public bool CheckCreateFileView
        {
            get { return _checkCreateFileView; }
            set
            {
                _checkCreateFileView = value;
                NotifyPropertyChanged("CheckCreateFileView");
                OnRefresh("CheckCreateFileView");
            }
        }

        public bool AddEmptyPageView
        {
            get { return _addEmptyPageView; }
            set
            {
                _addEmptyPageView = value;
                NotifyPropertyChanged("AddEmptyPageView");
                OnRefresh("AddEmptyPageView");
            }
        }

        public bool OddPagesView
        {
            get { return _oddPagesView; }
            set
            {
                _oddPagesView = value;
                NotifyPropertyChanged("OddPagesView");
                OnRefresh("OddPagesView");
            }
        }

        #endregion

        public AdvancedOptionsComponent()
        {
            // The same GUID literal is assigned as the Component value in both
            // AdvancedOptionsPreset constructors, so it must be changed in all three places
            // together.
            GUID = new Guid("{08E82DE1-B0FC-4C0F-A6BA-9F2C4CC86BA3}");
        }

        /// <summary>
        /// Nothing to prepare for the view here; the override is intentionally empty.
        /// </summary>
        protected override void InternalInitView()
        {
        }

        protected override void InternalLoadData()
        {
            // The base load runs before CurrentPreset is read below.
            base.InternalLoadData();

            // Requires CurrentPreset to be an AdvancedOptionsPreset; otherwise the cast gives null
            // and the first property read fails.
            AdvancedOptionsPreset preset = CurrentPreset as AdvancedOptionsPreset;

            // Each assignment goes through a notifying setter, so one load raises thirteen change
            // notifications and thirteen refresh calls, one per property in this order.
            OptimizeImageSequencesView = preset.OptimizeImageSequences;
            OptimizeTextView = preset.OptimizeText;
            CorrectLineWidthView = preset.CorrectLineWidth;
            CorrectFillColorsView = preset.CorrectFillColors;
            PrintOnlyThesePagesView = preset.PrintOnlyThesePages;
            PagesView = preset.Pages;
            IgnoreEmptyPagesView = preset.IgnoreEmptyPages;
            ImagePlaceholdersView = preset.ImagePlaceholders;
            IgnoreWhiteRectanglesView = preset.IgnoreWhiteRectangles;
            SilentPrintView = preset.SilentPrint;
            CheckCreateFileView = preset.CheckCreateFile;
            AddEmptyPageView = preset.AddEmptyPage;
            OddPagesView = preset.OddPages;
        }

        protected override void InternalStoreData()
        {
            // The base store runs before the view values are written into the preset.
            base.InternalStoreData();

            // Writes into the same preset object that was loaded; no copy is made, so other
            // holders of that object see the new values at once.
            AdvancedOptionsPreset preset = CurrentPreset as AdvancedOptionsPreset;

            preset.OptimizeImageSequences = OptimizeImageSequencesView;
            preset.OptimizeText = OptimizeTextView;
            preset.CorrectLineWidth = CorrectLineWidthView;
            preset.CorrectFillColors = CorrectFillColorsView;
            preset.PrintOnlyThesePages = PrintOnlyThesePagesView;
            preset.Pages = PagesView;
            preset.IgnoreEmptyPages = IgnoreEmptyPagesView;
            preset.ImagePlaceholders = ImagePlaceholdersView;
            preset.IgnoreWhiteRectangles = IgnoreWhiteRectanglesView;
            preset.SilentPrint = SilentPrintView;
            preset.CheckCreateFile = CheckCreateFileView;
            preset.AddEmptyPage = AddEmptyPageView;
            preset.OddPages = OddPagesView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            AdvancedOptionsPreset preset = new AdvancedOptionsPreset();
            // Default is what sets Pages to an empty string; skipping it would leave Pages null
            // from its field declaration.
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(AdvancedOptionsPreset);
        }
    }
}
