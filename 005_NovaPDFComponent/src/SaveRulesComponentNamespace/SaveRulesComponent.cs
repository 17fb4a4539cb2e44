/*
 * Edits an ordered list of save rules, each a RuleDefinition with a name, text, format,
 * description, enabled flag and RuleType. SaveRulesComponent keeps working copies in RulesView:
 * InternalLoadData copies the SaveRulesPreset's rules in, and InternalStoreData copies them back
 * out, so edits reach the preset only on store. NewRule and RemoveRule change the list and move
 * the selection, which is held both as an index (SelectedRuleIndexView) and as an object
 * (SelectedRuleView). SaveRuleDataAtom fills its rule-type list through RuleTypeConverter, and on
 * each key press in its text box it calls SaveData on the component in its DataContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using NovaPDFUtils;
using WAFramework;

namespace NovaPDFComponent.SaveRulesComponentNamespace
{
    /// <summary>
    /// One rule as shown in the view and stored in the preset. Every setter raises PropertyChanged
    /// with the property's name, even when the new value equals the old one.
    /// </summary>
    [Serializable]
    public class RuleDefinition : INotifyPropertyChanged
    {
        private string _name;
        private string _text;
        private string _format;
        private string _description;
        private bool _enabled;

        private RuleType _ruleType;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }

        public string Format
        {
            get { return _format; }
            set
            {
                _format = value;
                NotifyPropertyChanged("Format");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                NotifyPropertyChanged("Enabled");
            }
        }

        public RuleType RuleType
        {
            get { return _ruleType; }
            set
            {
                _ruleType = value;
                NotifyPropertyChanged("RuleType");
            }
        }

        #region Constructors

        /// <summary>
        /// New rules start enabled with RuleType.RemoveAtBeginning and empty strings rather than
        /// nulls. The values go through the setters, but no handler can be attached yet, so no
        /// events reach anyone.
        /// </summary>
        public RuleDefinition()
        {
            Enabled = true;
            Name = string.Empty;
            RuleType = RuleType.RemoveAtBeginning;
            Text = string.Empty;
            Format = string.Empty;
            Description = string.Empty;            
        }

        /// <summary>
        /// Copies the six values field by field into a new object. Handlers attached to the
        /// source's PropertyChanged are not carried over, so load, store and NewRule each hand out
        /// rule objects that are not shared between preset and view.
        /// </summary>
        public RuleDefinition(RuleDefinition definition)
        {
            Enabled = definition.Enabled;
            Name = definition.Name;
            RuleType = definition.RuleType;
            Text = definition.Text;
            Format = definition.Format;
            Description = definition.Description;
        }

        #endregion

        #region Notifier

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read only once, for the null check. With no subscribers the call does
        /// nothing.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
    /// <summary>
    /// Interaction logic for SaveRuleDataAtom.xaml
    /// </summary>
    public partial class SaveRuleDataAtom : Atom
    {
        /// <summary>
        /// The four display entries are added in this fixed order, so their positions in
        /// TypeTextBox follow RemoveAtBeginning, RemoveAtEnd, RemoveAll, UseRegularExpression. The
        /// converter is called with null for target type, parameter and culture.
        /// </summary>
        public SaveRuleDataAtom()
        {
            InitializeComponent();
            RuleTypeConverter converter = new RuleTypeConverter();

            TypeTextBox.Items.Add(converter.Convert(RuleType.RemoveAtBeginning, null, null, null));
            TypeTextBox.Items.Add(converter.Convert(RuleType.RemoveAtEnd,  null, null, null));
            TypeTextBox.Items.Add(converter.Convert(RuleType.RemoveAll,  null, null, null));
            TypeTextBox.Items.Add(converter.Convert(RuleType.UseRegularExpression,  null, null, null));
        }

        /// <summary>
        /// Runs on every key press, before the text box applies the key. It casts DataContext to
        /// SaveRulesComponent and calls SaveData, so the DataContext must be that component.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as SaveRulesComponent).SaveData();
        }
    }

    /// <summary>
    /// View-model for the rule list. It is tied to its preset by the GUID set in the constructor.
    /// </summary>
    public class SaveRulesComponent : WAFramework.Component
    {
        private ObservableCollection<RuleDefinition> _rulesView;
        private RuleDefinition _selectedRuleView;
        private int _selectedRuleIndexView;

        public SaveRulesComponent()
        {
           this.GUID = new Guid("{12C9D271-50EB-40B6-8D42-D6F5F1CE6A5D}");
        }

        /// <summary>
        /// Starts with an empty list and -1, meaning nothing is selected, until InternalLoadData
        /// runs.
        /// </summary>
        protected override void InternalInitView()
        {
            RulesView = new ObservableCollection<RuleDefinition>();
            SelectedRuleIndexView = -1;
        }


        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            var data = CurrentPreset as SaveRulesPreset;

            // If the preset holds no list, RulesView keeps its current contents, but the selection
            // is still reloaded below.
            if (data.Rules != null)
            {
                try
                {
                    // Any exception from Clear is swallowed, and the copy loop still runs.
                    RulesView.Clear();
                }
                catch
                {
                }
                foreach (RuleDefinition d in data.Rules)
                {
                    RulesView.Add(new RuleDefinition(d));
                }
            }
            // The index must be set before GetRuleData, which reads it. With -1 and a non-empty
            // list, GetRuleData moves the selection to 0.
            SelectedRuleIndexView = data.SelectedRuleIndex;
            SelectedRuleView = GetRuleData();
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            var data = CurrentPreset as SaveRulesPreset;

            // Replaces the preset's rules with fresh copies, so later view edits cannot reach the
            // stored preset. An exception from Clear is swallowed as on load.
            if (RulesView != null)
            {
                try
                {
                    data.Rules.Clear();
                }
                catch
                {
                }
                foreach (RuleDefinition d in RulesView)
                {
                    data.Rules.Add(new RuleDefinition(d));
                }
            }
            data.SelectedRuleIndex = SelectedRuleIndexView;
        }

        /// <summary>
        /// Reports RulesView as changed through both channels, NotifyPropertyChanged and OnRefresh,
        /// without touching the list.
        /// </summary>
        public void SaveData()
        {
            NotifyPropertyChanged("RulesView");
            OnRefresh("RulesView");
        }

        /// <summary>
        /// Resolves the selected rule from the index. Example: index -1 with three rules sets the
        /// index to 0 and returns the first rule. Index -1 with no rules returns null. An index of
        /// 0 or more is used as is.
        /// </summary>
        private RuleDefinition GetRuleData()
        {
            if (SelectedRuleIndexView > -1)
            {
                return RulesView[SelectedRuleIndexView];
            }
            else if (RulesView.Count > 0)
            {
                SelectedRuleIndexView = 0;
                return RulesView[SelectedRuleIndexView];
            }
            return null;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            SaveRulesPreset data = new SaveRulesPreset();
            data.Default();

            return data;
        }

        public override Type GetPresetType()
        {
            return typeof(SaveRulesPreset);
        }

        /// <summary>
        /// Inserts either a default rule or a copy of data at pos, which must lie between 0 and
        /// RulesView.Count. The new rule then becomes SelectedRuleView.
        /// </summary>
        public void NewRule(RuleDefinition data, int pos)
        {
            RuleDefinition def;

            if (data == null)
            {
                def = new RuleDefinition();
            }
            else
            {
                def = new RuleDefinition(data);
            }
            RulesView.Insert(pos, def);
            SelectedRuleView = def;

            NotifyPropertyChanged("RulesView");
        }

        /// <summary>
        /// Removes the selected rule, then selects the one before it. Example: removing index 2 of
        /// four leaves three rules and selects index 1. Removing index 0 selects the new first
        /// rule.
        /// </summary>
        public void RemoveRule()
        {
            int pos = SelectedRuleIndexView;
            RulesView.Remove(SelectedRuleView);

            // When the list becomes empty, both selection properties keep their old values.
            if (RulesView.Count > 0)
            {
                if (pos > 0)
                {
                    SelectedRuleIndexView = pos - 1;
                }
                else
                {
                    SelectedRuleIndexView = 0;
                }
                SelectedRuleView = RulesView[SelectedRuleIndexView];
            }
            NotifyPropertyChanged("RulesView");
        }
        #region Properties

        public ObservableCollection<RuleDefinition> RulesView
        {
            get { return _rulesView; }
            set
            {
                _rulesView = value;
                NotifyPropertyChanged("RulesView");
            }
        }

        /// <summary>
        /// PredefinedSelectedValue takes the current index as text, so the index should be set
        /// before the object. GetRuleData and RemoveRule both follow that order.
        /// </summary>
        public RuleDefinition SelectedRuleView
        {
            get
            {
                return _selectedRuleView;
            }
            set
            {
                _selectedRuleView = value;
                PredefinedSelectedValue = _selectedRuleIndexView.ToString();
                // StoreEnabled is turned off only while the change notice is raised, then restored
                // to whatever it was before, not forced to true.
                var sto = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("SelectedRuleView");
                StoreEnabled = sto;
            }
        }

        public int SelectedRuleIndexView
        {
            get
            {
                return _selectedRuleIndexView;
            }
            set
            {
                _selectedRuleIndexView = value;
                // Same StoreEnabled save and restore as in SelectedRuleView, around this
                // property's change notice.
                var sto = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("SelectedRuleIndexView");
                StoreEnabled = sto;
            }
        }
        #endregion
    }
}
