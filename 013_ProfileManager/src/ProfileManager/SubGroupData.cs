/*
 * Holds the panel name, type, name and header-visibility flag for one settings subgroup.
 */
using System;
using System.Windows;

namespace ProfileManager
{
    public class SubGroupData
    {
        public string StackPanelName { get; set; }
        public Type GroupType { get; set; }
        public string GroupName { get; set; }
        public bool HideSecondGroupHeader { get; set; }
    }
}
