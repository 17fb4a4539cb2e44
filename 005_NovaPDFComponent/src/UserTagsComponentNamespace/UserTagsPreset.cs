/*
 * Stores the user-tags component's settings as a serializable preset: the tag list, the selected
 * tag index, a remove policy, and options for detecting font, size, style and color. Default()
 * fills in a starting set of values. The copy constructor builds an independent copy from another
 * preset and duplicates each TagDefinition, so edits to the copy's tags don't reach the source's
 * tags. Unlike TagDefinition, its properties are plain field wrappers that raise no change
 * notification.
 */
using NovaPDFUtils;
using System;
using System.Collections.Generic;
using System.Windows;
using WAFramework;

namespace NovaPDFComponent.UserTagsComponentNamespace
{
    [Serializable]
    public class UserTagsPreset : Preset
    {
        #region Constructor
        /// <summary>
        /// This constructor itself assigns only Component. The tag list and the detection settings
        /// come from Default() or the property setters.
        /// </summary>
        public UserTagsPreset()
        {
            // Both constructors assign the same component GUID, so a copied preset stays tied to
            // the same component.
            this.Component = new Guid("acb4d7ed-0c99-47de-8930-e15a508dd667");
        }

        public UserTagsPreset(Preset fromPreset)
            : base(fromPreset)
        {
            this.Component = new Guid("acb4d7ed-0c99-47de-8930-e15a508dd667");
            // The base constructor receives the source as a Preset. The cast gives access to the
            // tag and detection fields declared in this class.
            UserTagsPreset roomPreset = fromPreset as UserTagsPreset;

            this.SelectedTagIndex = roomPreset.SelectedTagIndex;
            // Builds a new list of new TagDefinition objects instead of sharing the source list,
            // so adding, removing or editing tags in one preset leaves the other unchanged.
            this.Tags = new List<TagDefinition>();
            foreach (var tag in roomPreset.Tags)
            {
                this.Tags.Add(new TagDefinition(tag));
            }
            // The remaining fields are enums, numbers, bools or strings, so plain assignment is
            // enough.
            this.RemovePolicy = roomPreset.RemovePolicy;
            this.DetectFont = roomPreset.DetectFont;
            this.FontName = roomPreset.FontName;
            this.FontType = roomPreset.FontType;
            this.DetectSize = roomPreset.DetectSize;
            this.DetectionSize = roomPreset.DetectionSize;
            this.DetectionSizeMargin = roomPreset.DetectionSizeMargin;
            this.DetectStyle = roomPreset.DetectStyle;
            this.DetectBold = roomPreset.DetectBold;
            this.DetectItalic = roomPreset.DetectItalic;
            this.DetectColor = roomPreset.DetectColor;
            this.DetectionColor = roomPreset.DetectionColor;
        }
        #endregion

        #region  Variables
        
        private List<TagDefinition> _tags;
        private int _selectedTagIndex;
        private RemovePolicyType _removePolicy;
        private bool _detectFont;
        private string _fontName;
        private NovaUtil.FontType _fontType;
        private bool _detectSize;
        private double _detectionSize;
        private double _detectionSizeMargin;
        private bool _detectStyle;
        private bool _detectBold;
        private bool _detectItalic;
        private bool _detectColor;
        private string _detectionColor;

        #endregion

        #region Methods
        public override void Default()
        {
            this.Tags = new List<TagDefinition>();
            // -1 marks no selected tag, matching the ListView's SelectedIndex when nothing is
            // selected.
            this.SelectedTagIndex = -1;
            this.RemovePolicy = RemovePolicyType.RemoveNothing;
            this.DetectFont = true;
            this.FontName = "Arial";
            this.FontType = NovaUtil.FontType.Serif;
            this.DetectSize = true;
            // Size detection starts enabled, with a target of 16.0 and a margin of 0.5; this class
            // fixes no unit for them.
            this.DetectionSize = 16.0;
            this.DetectionSizeMargin = 0.5;
            this.DetectStyle = true;
            // Style detection starts on, with bold checked and italic unchecked.
            this.DetectBold = true;
            this.DetectItalic = false;
            this.DetectColor = false;
            // Color detection starts off. The color is kept as a #AARRGGBB string, and this
            // default is opaque black.
            this.DetectionColor = "#FF000000";

        }
        #endregion

        #region  Properties   
        /// <summary>
        /// Returns the list itself, not a copy, so callers that change it change the preset.
        /// </summary>
        public List<TagDefinition> Tags
        {
            set
            {
                _tags = value;
            }
            get
            {
                return _tags;
            }
        }

        public int SelectedTagIndex
        {
            set
            {
                _selectedTagIndex = value;
            }
            get
            {
                return _selectedTagIndex;
            }
        }

        public RemovePolicyType RemovePolicy
        {
            set
            {
                _removePolicy = value;
            }
            get
            {
                return _removePolicy;
            }
        }

        public bool DetectFont
        {
            set
            {
                _detectFont = value;
            }
            get
            {
                return _detectFont;
            }
        }

        public string FontName
        {
            set
            {
                _fontName = value;
            }
            get
            {
                return _fontName;
            }
        }

        public NovaUtil.FontType FontType
    	{
    		get { return _fontType;}
    		set { _fontType = value;}
    	}
	
        public bool DetectSize
        {
            set
            {
                _detectSize = value;
            }
            get
            {
                return _detectSize;
            }
        }

        public double DetectionSize
        {
            set
            {
                _detectionSize = value;
            }
            get
            {
                return _detectionSize;
            }
        }

        public double DetectionSizeMargin
        {
            set
            {
                _detectionSizeMargin = value;
            }
            get
            {
                return _detectionSizeMargin;
            }
        }

        public bool DetectStyle
        {
            set
            {
                _detectStyle = value;
            }
            get
            {
                return _detectStyle;
            }
        }

        public bool DetectBold
        {
            set
            {
                _detectBold = value;
            }
            get
            {
                return _detectBold;
            }
        }

        public bool DetectItalic
        {
            set
            {
                _detectItalic = value;
            }
            get
            {
                return _detectItalic;
            }
        }

        public bool DetectColor
        {
            set
            {
                _detectColor = value;
            }
            get
            {
                return _detectColor;
            }
        }

        public string DetectionColor
        {
            set
            {
                _detectionColor = value;
            }
            get
            {
                return _detectionColor;
            }
        }

        #endregion
    }
}
