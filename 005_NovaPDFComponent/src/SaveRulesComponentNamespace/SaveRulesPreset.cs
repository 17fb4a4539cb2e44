/*
 * Holds a list of save rules and the selected index as a serializable Preset. The copy constructor
 * gives each copy its own list of rules, and Default resets to an empty list with no selection.
 */
using System;
using System.Collections.Generic;

using WAFramework;

namespace NovaPDFComponent.SaveRulesComponentNamespace
{
    [Serializable]
    public class SaveRulesPreset:Preset
    {
        private List<RuleDefinition> _rules;
        private int _selectedRuleIndex;

        public SaveRulesPreset()
        {
            // Both constructors set Component to the same fixed GUID.
            this.Component = new Guid("{12c9d271-50eb-40b6-8d42-d6f5f1ce6a5d}");
        }

        public SaveRulesPreset(Preset fromPreset):base(fromPreset)
        {
            this.Component = new Guid("{12c9d271-50eb-40b6-8d42-d6f5f1ce6a5d}");
            // fromPreset is expected to be a SaveRulesPreset. Its rules are copied one by one into
            // a new list, so adding or removing rules here leaves the source's list alone.
            SaveRulesPreset preset = fromPreset as SaveRulesPreset;
            this.SelectedRuleIndex = preset.SelectedRuleIndex;

            this.Rules = new List<RuleDefinition>();

            foreach (RuleDefinition def in preset.Rules)
            {
                this.Rules.Add(new RuleDefinition(def));
            }
        }

        public override void Default()
        {
            this.Rules = new List<RuleDefinition>();
            // -1 means no rule is selected, the same value a ListView reports when nothing is
            // selected.
            this.SelectedRuleIndex = -1;
        }

        public List<RuleDefinition> Rules
        {
            get { return _rules; }
            set { _rules = value; }
        }

        public int SelectedRuleIndex
        {
            get { return _selectedRuleIndex; }
            set { _selectedRuleIndex = value; }
        }
    }
}
