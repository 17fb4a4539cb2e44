/*
 * Holds the serializable values behind AdvancedOptionsComponent: twelve boolean options and a
 * page-list string, each exposed through a plain get/set property. New instances get their values
 * from the field initializers, and Default resets them explicitly. The copy constructor clones
 * every value from another preset of this type. Both constructors stamp the same component GUID,
 * which ties the preset to its component.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.ComponentModel;
using WAFramework;
using System.Xml.Serialization;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    // Preset holding the advanced option values
    [Serializable]
	public class AdvancedOptionsPreset : Preset
	{
        #region PresetValues

        /// <summary>
        /// The properties only read and write their fields, with no notification or validation;
        /// change tracking happens in the component's view properties.
        /// </summary>
        public bool SilentPrint
        {
            get { return _silentPrint; }
            set { _silentPrint = value; }
        }

        public bool OptimizeImageSequences
        {
            get { return _optimizeImageSequences; }
            set { _optimizeImageSequences = value; }
        }

        public bool OptimizeText
        {
            get { return _optimizeText;}
            set { _optimizeText = value; }
        }

        public bool CorrectLineWidth
        {
            get { return _correctLineWidth; }
            set { _correctLineWidth = value; }
        }

        public bool CorrectFillColors
        {
            get { return _correctFillColors; }
            set { _correctFillColors = value; }
        }

        public bool PrintOnlyThesePages
        {
            get { return _printOnlyThesePages; }
            set { _printOnlyThesePages = value; }
        }

        public string Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        public bool IgnoreEmptyPages
        {
            get { return _ignoreEmptyPages; }
            set { _ignoreEmptyPages = value; }
        }

        public bool ImagePlaceholders
        {
            get { return _imagePlaceholders; }
            set { _imagePlaceholders = value; }
        }

        public bool IgnoreWhiteRectangles
        {
            get { return _ignoreWhiteRectangles; }
            set { _ignoreWhiteRectangles = value; }
        }

        public bool CheckCreateFile
        {
            get { return _checkCreateFile; }
            set { _checkCreateFile = value; }
        }

        public bool AddEmptyPage
        {
            get { return _addEmptyPage; }
            set { _addEmptyPage = value; }
        }

        public bool OddPages
        {
            get { return _oddPages; }
            set { _oddPages = value; }
        }


        #endregion

        #region SerializableData

        /// <summary>
        /// Initial values apply when an instance is created. All flags start false except
        /// _checkCreateFile.
        /// </summary>
        bool _silentPrint = false;
        bool _optimizeImageSequences = false;
        bool _optimizeText = false;
        bool _correctLineWidth = false;
        bool _correctFillColors = false;
        bool _printOnlyThesePages = false;
        /// <summary>
        /// No initializer, so a preset built with the parameterless constructor keeps null here
        /// until Default assigns an empty string.
        /// </summary>
        string _pages;
        bool _ignoreEmptyPages = false;
        bool _imagePlaceholders = false;
        bool _ignoreWhiteRectangles = false;
        bool _checkCreateFile = true;
        bool _addEmptyPage = false;
        bool _oddPages = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets only the component GUID. All other values come from the field initializers and
        /// Default is not called, so Pages stays null.
        /// </summary>
        public AdvancedOptionsPreset()
        {
        this.Component = new Guid("{08E82DE1-B0FC-4C0F-A6BA-9F2C4CC86BA3}");

        }

        /// <summary>
        /// The base copy runs first. Component is then set again, and all thirteen values are
        /// copied from the source preset.
        /// </summary>
        public AdvancedOptionsPreset(Preset fromPreset) : base(fromPreset)
        {
            this.Component = new Guid("{08E82DE1-B0FC-4C0F-A6BA-9F2C4CC86BA3}");

            // The source must be an AdvancedOptionsPreset; for any other type the as-cast gives
            // null and the copies below cannot run.
            AdvancedOptionsPreset preset = fromPreset as AdvancedOptionsPreset;

            OptimizeImageSequences = preset.OptimizeImageSequences;
            OptimizeText = preset.OptimizeText;
            CorrectLineWidth = preset.CorrectLineWidth;
            CorrectFillColors = preset.CorrectFillColors;
            PrintOnlyThesePages = preset.PrintOnlyThesePages;
            Pages = preset.Pages;
            IgnoreEmptyPages = preset.IgnoreEmptyPages;
            ImagePlaceholders = preset.ImagePlaceholders;
            IgnoreWhiteRectangles = preset.IgnoreWhiteRectangles;
            SilentPrint = preset.SilentPrint;
            CheckCreateFile = preset.CheckCreateFile;
            AddEmptyPage = preset.AddEmptyPage;
            OddPages = preset.OddPages;
        }

        #endregion

        #region methods

        /// <summary>
        /// Matches the field initializers except for Pages, which becomes an empty string instead
        /// of null. CheckCreateFile is the only option reset to true.
        /// </summary>
        public override void Default()
        {
            OptimizeImageSequences = false;
            OptimizeText = false;
            CorrectLineWidth = false;
            CorrectFillColors = false;
            PrintOnlyThesePages = false;
            Pages = "";
            IgnoreEmptyPages = false;
            ImagePlaceholders = false;
            IgnoreWhiteRectangles = false;
            SilentPrint = false;
            CheckCreateFile = true;
            AddEmptyPage = false;
            OddPages = false;
        }

        #endregion
    }
}
