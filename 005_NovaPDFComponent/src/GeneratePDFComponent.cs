/*
 * Defines a component and its preset that hold no settings of their own. Both classes use the same
 * fixed GUID, with the preset recording it as its Component and the component assigning it to
 * GUID. The load, store and view hooks do nothing beyond what the base classes do.
 */
using System;
using System.Xml.Serialization;
using WAFramework;
using System.Windows;
using System.Windows.Markup;
using System.Drawing.Imaging;
using CryptUtil;
using ServiceClient;

namespace NovaPDFComponent
{
    namespace GeneratePDFComponent
    {
        // ************************************************************************************************
        #region Preset
        // ************************************************************************************************

        [Serializable]
        public class GeneratePDFPreset : Preset
        {

            /// <summary>
            /// Records the same GUID that GeneratePDFComponent assigns to itself; the two values
            /// must stay equal.
            /// </summary>
            public GeneratePDFPreset()
                : base()
            {
                Component = new Guid("{1E96DFF0-0B64-4EC5-AD9C-EB5167673A3A}");
            }

            /// <summary>
            /// The base constructor copies fromPreset, and the Component GUID is then set to this
            /// type's value whatever the source preset held.
            /// </summary>
            public GeneratePDFPreset(Preset fromPreset)
                : base(fromPreset)
            {
                Component = new Guid("{1E96DFF0-0B64-4EC5-AD9C-EB5167673A3A}");
            }

            /// <summary>
            /// There are no fields, so there is nothing to reset.
            /// </summary>
            public override void Default()
            {
            }
        }// Preset

        #endregion

        // ************************************************************************************************
        # region Component


        public class GeneratePDFComponent : Component
        {

            public GeneratePDFComponent()
                : base()
            {
                GUID = new Guid("{1E96DFF0-0B64-4EC5-AD9C-EB5167673A3A}");
            }

            // ********************************************************************
            #region Initialization and data
            // ********************************************************************
            protected override void InternalInitView() //fresh instance
            {              
            }

            /// <summary>
            /// Only base loading runs; this component has no View properties to fill.
            /// </summary>
            protected override void InternalLoadData()
            { 
                base.InternalLoadData();
            }

            protected override void InternalStoreData()
            {
                base.InternalStoreData();
            }

            #endregion

            // ********************************************************************
            #region IComponent
            // ********************************************************************

            public override Preset CreateDefaultPresetInstance()
            {
                // Default() does nothing here, so this is a plain new preset that carries only its
                // Component GUID.
                GeneratePDFPreset preset = new GeneratePDFPreset();
                preset.Default();

                return preset;
            }

            public override Type GetPresetType()
            {
                return typeof(GeneratePDFPreset);
            }
           
            #endregion
        } // GeneratePDFComponent
        # endregion
    } // GeneratePDFComponent namespace
}
