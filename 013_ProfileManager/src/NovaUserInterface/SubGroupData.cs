using System;
using WAFramework;

namespace NovaUserInterface
{
    /// <summary>
    /// This class holds sub-groups information 
    /// </summary>
    public class SubGroupData
    {
        /// <summary>
        /// All three properties start as null and nothing here checks them.
        /// </summary>
        public string StackPanelName { get; set; }
        public Type GroupType { get; set; }
        public string GroupName { get; set; }
    }
}
