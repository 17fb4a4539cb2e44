/*
 * Describes one navigable view: its tab position, its GUI handler (null until assigned), preset
 * type, breadcrumb entry and semantic name.
 */
using System;
using WAFramework;

namespace ProfileManager
{
    class NovaView
    {
        /// <summary>
        /// Default constructor. Initialize properties
        /// </summary>
        public NovaView()
        {
            this.GuiHandler = null;
        }

        public int TabIndex { get; set; }

        public NovaWork GuiHandler { get; set; }

        public Type PresetType { get; set; }

        public NovaCrumb Crumb { get; set; }

		public string Semantic { get; set; }

    }
}
