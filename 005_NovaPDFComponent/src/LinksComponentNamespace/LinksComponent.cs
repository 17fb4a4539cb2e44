/*
 * Keeps the Links settings in step between a LinksPreset and a set of bindable properties, each of
 * which calls NotifyPropertyChanged when set. InternalLoadData copies nine preset fields into
 * those properties, and InternalStoreData copies the same nine back, so both rely on CurrentPreset
 * being a LinksPreset. CreateDefaultPresetInstance and GetPresetType tie the component to
 * LinksPreset. BordersPresetView is separate state. RefreshHandlerImpl sets it from another
 * component's current preset, and PresetSelectionChangedHandlerImpl sets it from a selection. It
 * is never written to the preset, and its notification is raised while StoreEnabled is false.
 */
using System;
using WAFramework;
using System.Windows;
using NovaPDFComponent.BordersComponentNamespace;

namespace NovaPDFComponent.LinksComponentNamespace
{
    //This class contains the logic which is used when executing the Links component.
    public class LinksComponent : Component
    {

        //=================================================================================
        public LinksComponent()
            : base()
        {
            //The guid should uniquely identify the component. The guid has to
            //be unique among all the UserMode components.
            GUID = new Guid("{092D67A1-13DD-4826-BC12-99812B4E72BF}");

        }
        //=================================================================================
        protected override void InternalInitView()
        {
            // Only the base initialization runs; the component adds no view setup of its own.
            base.InternalInitView();

        }
        //=================================================================================
        protected override void InternalLoadData()
        {
            // The base load runs first, and then the preset values overwrite whatever the
            // properties held before.
            base.InternalLoadData();

            // CurrentPreset must be a LinksPreset. Any other type makes p null, and the first
            // property read then throws a NullReferenceException.
            LinksPreset p = CurrentPreset as LinksPreset;
            // Each assignment goes through a setter that calls NotifyPropertyChanged, so bound
            // atoms hear about all nine values, even ones that did not change.
            this.EnableBorderView = p.EnableBorder;
            this.DetectFileNamesView = p.DetectFileNames;
            this.CheckFileExistsView = p.CheckFileExists;
            this.UnderlineView = p.Underline;
            this.TextColorSameAsBorderView = p.TextColorSameAsBorder;

            this.OverwriteColorView = p.OverwriteColor;
            // The border color stays a string in both directions; this class does no parsing or
            // checking of its format.
            this.LinkBorderColorView = p.LinkBorderColor;
            this.OpenInNewTabView = p.OpenInNewTab;
            // DetectPhoneLinks is the last of the nine copied fields. A field added to LinksPreset
            // needs a matching line here and in InternalStoreData.
            this.DetectPhoneLinksView = p.DetectPhoneLinks;
        }
        //=================================================================================
        protected override void InternalStoreData()
        {
            // Mirror of InternalLoadData: the same nine fields are written back, with the same
            // LinksPreset requirement on CurrentPreset. BordersPresetView takes no part in this
            // exchange.
            base.InternalStoreData();

            LinksPreset p = CurrentPreset as LinksPreset;
            p.EnableBorder = this.EnableBorderView;
            p.DetectFileNames = this.DetectFileNamesView;
            p.CheckFileExists = this.CheckFileExistsView;
            p.Underline = this.UnderlineView;
            p.TextColorSameAsBorder = this.TextColorSameAsBorderView;

            p.OverwriteColor = this.OverwriteColorView;
            p.LinkBorderColor = this.LinkBorderColorView;
            p.OpenInNewTab = this.OpenInNewTabView;
            p.DetectPhoneLinks = this.DetectPhoneLinksView;
        }
        //=================================================================================
        public override Preset CreateDefaultPresetInstance()
        {
            // A new LinksPreset is built on each call, so no instance is shared between callers.
            LinksPreset p = new LinksPreset();

            //init the preset also
            p.Default();

            return p;
        }
        //=================================================================================
        public override Type GetPresetType()
        {
            //The preset to be used by the Links component
            return typeof(LinksPreset);
        }
            
        //=================================================================================
        public void RefreshHandlerImpl(object sender, string info)
        {
            // sender has to be a Component. If its CurrentPreset is not a BordersPreset,
            // BordersPresetView becomes null rather than keeping its old value.
            BordersPresetView = (sender as Component).CurrentPreset as BordersPreset;
        }

        //=================================================================================
        public void PresetSelectionChangedHandlerImpl(object sender, RoutedEventArgs args)
        {

            // args must be a SelectionChangedEventArgs; otherwise si is null and the Count check
            // throws.
            System.Windows.Controls.SelectionChangedEventArgs si = args as System.Windows.Controls.SelectionChangedEventArgs;
            // A change that only removes items leaves BordersPresetView as it was. When several
            // items are added, only the first is used, and an item that is not a BordersPreset
            // sets it to null.
            if (si.AddedItems.Count > 0)
            {
                BordersPresetView = si.AddedItems[0] as BordersPreset;
            }

        }


        //=================================================================================
        public bool EnableBorderView
        {
            // This setter has no equality check, like the other bool properties below, so
            // assigning the current value still raises a change notification.
            get { return enableBorderView; }
            set
            {
                enableBorderView = value;

                NotifyPropertyChanged("EnableBorderView");
            }
        }
        private bool enableBorderView;

        //=================================================================================
        public bool DetectFileNamesView
        {
            get { return detectFileNamesView; }
            set
            {
                detectFileNamesView = value;

                NotifyPropertyChanged("DetectFileNamesView");
            }
        }
        private bool detectFileNamesView;

        //=================================================================================
        public bool CheckFileExistsView
        {
            get { return checkFileExistsView; }
            set
            {
                checkFileExistsView = value;

                NotifyPropertyChanged("CheckFileExistsView");
            }
        }
        private bool checkFileExistsView;

        //=================================================================================
        public bool UnderlineView
        {
            get { return underlineView; }
            set
            {
                underlineView = value;

                NotifyPropertyChanged("UnderlineView");
            }
        }
        private bool underlineView;

        //=================================================================================
        public bool TextColorSameAsBorderView
        {
            get { return textColorSameAsBorderView; }
            set
            {
                textColorSameAsBorderView = value;

                NotifyPropertyChanged("TextColorSameAsBorderView");
            }
        }
        private bool textColorSameAsBorderView;
        

        //=================================================================================
        public BordersPreset BordersPresetView
        {
            get { return bordersPresetView; }
            set
            {
                bordersPresetView = value;

                // StoreEnabled is false only while listeners handle the BordersPresetView
                // notification. It is then set to true, even if it was false before this setter
                // ran.
                StoreEnabled = false;
                NotifyPropertyChanged("BordersPresetView");
                StoreEnabled = true;
            }
        }
        /// <summary>
        /// Holds the borders preset most recently delivered by either handler; it is neither loaded
        /// from nor stored to the LinksPreset.
        /// </summary>
        private BordersPreset bordersPresetView;

        //=================================================================================
        public bool OverwriteColorView
        {
            get { return overwriteColorView; }
            set
            {
                overwriteColorView = value;

                NotifyPropertyChanged("OverwriteColorView");
            }
        }
        private bool overwriteColorView;

        

        //=================================================================================
        public string LinkBorderColorView
        {
            get { return linkBorderColorView; }
            set
            {
                linkBorderColorView = value;

                NotifyPropertyChanged("LinkBorderColorView");
            }
        }
        private string linkBorderColorView;
        

        //=================================================================================
        public bool OpenInNewTabView
        {
            get { return openInNewTabView; }
            set
            {
                openInNewTabView = value;

                NotifyPropertyChanged("OpenInNewTabView");
            }
        }
        private bool openInNewTabView;

        //=================================================================================
        public bool DetectPhoneLinksView
        {
            get { return detectPhoneLinksView; }
            set
            {
                detectPhoneLinksView = value;

                NotifyPropertyChanged("DetectPhoneLinksView");
            }
        }
        private bool detectPhoneLinksView;
    }
}
