/*
 * Edits the custom document properties of a preset as a list of key, value and checked entries.
 * MetadataPreset stores the list. MetadataComponent copies it into ItemsDataView on load and lets
 * the atoms change entries in place or add and remove them through NewCustomProperty and
 * RemoveCustomProperty. It copies the list back on store. Every crossing between preset and view
 * makes fresh ItemsData copies, so the two never share entries and view edits reach the preset
 * only through SaveData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WAFramework;

namespace NovaPDFComponent.MetadataComponentNamespace
{
    /// <summary>A custom document property; Checked ones are written into the PDF.</summary>
    [Serializable]
    public class ItemsData
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool Checked { get; set; }

        /// <summary>
        /// A field-by-field copy; all three fields are values or immutable strings, so the copy is
        /// fully independent of the original.
        /// </summary>
        public ItemsData Copy()
        {
            return new ItemsData { Key = Key, Value = Value, Checked = Checked };
        }
    }

    /// <summary>The custom document properties, in order.</summary>
    [Serializable]
    public class MetadataPreset : Preset
    {
        // A new GUID: no component of this area was in the tree.
        public static readonly Guid ComponentGuid = new Guid("{8D0B6C1E-4A2F-4E97-9B35-61C2F0A7D4E8}");

        public MetadataPreset()
        {
            Component = ComponentGuid;
            ItemsData = new List<ItemsData>();
        }

        /// <summary>
        /// fromPreset must be a MetadataPreset whose ItemsData is set; its entries are copied one
        /// by one rather than sharing the list.
        /// </summary>
        public MetadataPreset(Preset fromPreset) : base(fromPreset)
        {
            Component = ComponentGuid;
            ItemsData = (fromPreset as MetadataPreset).ItemsData.Select(i => i.Copy()).ToList();
        }

        public override void Default()
        {
            ItemsData = new List<ItemsData>();
        }

        public List<ItemsData> ItemsData { get; set; }
    }

    /// <summary>Page of the custom properties: a list the atoms edit in place, then SaveData.</summary>
    public class MetadataComponent : Component
    {
        private List<ItemsData> _itemsDataView = new List<ItemsData>();
        private ItemsData _selectedItemDataView;
        /// <summary>
        /// -1 means nothing is selected; otherwise it is the position of SelectedItemDataView in
        /// ItemsDataView.
        /// </summary>
        private int _selectedItemIndexView = -1;

        public MetadataComponent()
        {
            GUID = MetadataPreset.ComponentGuid;
        }

        public List<ItemsData> ItemsDataView
        {
            get { return _itemsDataView; }
            set { _itemsDataView = value; NotifyPropertyChanged("ItemsDataView"); }
        }

        public ItemsData SelectedItemDataView
        {
            get { return _selectedItemDataView; }
            set { _selectedItemDataView = value; NotifyPropertyChanged("SelectedItemDataView"); }
        }

        public int SelectedItemIndexView
        {
            get { return _selectedItemIndexView; }
            set { _selectedItemIndexView = value; NotifyPropertyChanged("SelectedItemIndexView"); }
        }

        /// <summary>Inserts a new property (a copy of copyFrom, if given) at index and selects it.</summary>
        public void NewCustomProperty(ItemsData copyFrom, int index)
        {
            // A fresh entry is named from the current count: with two entries it becomes
            // Property3, with an empty value and checked.
            ItemsData item = copyFrom != null ? copyFrom.Copy() : new ItemsData { Key = "Property" + (ItemsDataView.Count + 1), Value = "", Checked = true };
            // Clamps the position into 0..Count, so 7 with three entries appends at 3 and -2
            // inserts at 0.
            index = Math.Max(0, Math.Min(index, ItemsDataView.Count));
            ItemsDataView.Insert(index, item);
            SelectedItemIndexView = index;
            SelectedItemDataView = item;
            SaveData();
        }

        /// <summary>Removes the selected property; the one after it (or the last) becomes selected.</summary>
        public void RemoveCustomProperty()
        {
            if (SelectedItemDataView == null)
                return;
            // Removes by reference, since ItemsData does not override Equals.
            ItemsDataView.Remove(SelectedItemDataView);
            // Keeps the same index, so the next entry takes the removed one's place; removing
            // index 2 of three leaves two entries and selects index 1, and emptying the list gives
            // -1 with a null selection.
            SelectedItemIndexView = Math.Min(SelectedItemIndexView, ItemsDataView.Count - 1);
            SelectedItemDataView = SelectedItemIndexView >= 0 ? ItemsDataView[SelectedItemIndexView] : null;
            SaveData();
        }

        /// <summary>Stores the list after the atoms changed it in place.</summary>
        public void SaveData()
        {
            // When StoreEnabled is false, edits stay only in ItemsDataView.
            if (StoreEnabled)
                StoreData();
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            ItemsDataView = (CurrentPreset as MetadataPreset).ItemsData.Select(i => i.Copy()).ToList();
            // Selection resets to the first entry, or to none when the list is empty.
            SelectedItemIndexView = ItemsDataView.Count > 0 ? 0 : -1;
            SelectedItemDataView = ItemsDataView.FirstOrDefault();
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            (CurrentPreset as MetadataPreset).ItemsData = ItemsDataView.Select(i => i.Copy()).ToList();
        }

        public override Preset CreateDefaultPresetInstance()
        {
            MetadataPreset preset = new MetadataPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(MetadataPreset);
        }
    }
}
