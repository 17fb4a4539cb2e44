using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NovaPDFComponent.ContentComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using WAFramework;

namespace LayoutEditor
{
    /// <summary>
    /// A kind of object on the page: the link under the profile, the area whose presets it takes
    /// and the licence feature that allows adding it. The page content has no feature: each profile
    /// has one, which is placed but neither added nor removed.
    /// </summary>
    public class LayoutKind
    {
        public LayoutKind(string semantic, Guid component, LicFeatureType? feature, string label)
        {
            Semantic = semantic;
            Component = component;
            Feature = feature;
            Label = label;
        }

        public string Semantic { get; private set; }
        public Guid Component { get; private set; }
        public LicFeatureType? Feature { get; private set; }
        public string Label { get; private set; }
    }

    /// <summary>One object of the profile: its area's preset and the LayoutsPreset (under the preset's LAYOUT) that places it.</summary>
    public class LayoutObject
    {
        public LayoutKind Kind { get; internal set; }
        public Preset Preset { get; internal set; }
        public LayoutsPreset Layout { get; internal set; }
        /// <summary>The placement panel (LayoutComponent) editing Layout, once the object was selected.</summary>
        public Component Panel { get; internal set; }

        public override string ToString()
        {
            return Kind.Label + ": " + Preset.Metadata.Name;
        }
    }

    /// <summary>
    /// What the Layout tab does to the current profile, apart from drawing it: the profile's objects
    /// in stacking order (back to front), adding one from an area's presets where the licence allows
    /// it, removing and restacking them, and storing their panels and stacking order before a save.
    /// Every change raises PreModify first.
    /// </summary>
    public class ProfileLayout
    {
        /// <summary>The editor's page: A4 in points. Sizes of the layouts are fractions of it.</summary>
        public const double PageWidth = 595, PageHeight = 842;

        public static readonly LayoutKind TextWatermark = new LayoutKind(Semantics.TEXT_WATERMARK, TextWatermarksPreset.ComponentGuid, LicFeatureType.TEXT_WATERMARKS, "Text watermark");
        public static readonly LayoutKind ImageWatermark = new LayoutKind(Semantics.IMAGE_WATERMARK, new ImageWatermarksPreset().Component, LicFeatureType.IMAGE_WATERMARKS, "Image watermark");
        public static readonly LayoutKind Overlay = new LayoutKind(Semantics.OVERLAY, new OverlaysPreset().Component, LicFeatureType.OVERLAY, "Overlay");
        public static readonly LayoutKind Signature = new LayoutKind(Semantics.SIGNATURE, new SignaturesPreset().Component, LicFeatureType.SIGNATURE, "Signature");
        public static readonly LayoutKind Content = new LayoutKind(Semantics.CONTENT, new ContentPreset().Component, null, "Content");
        public static readonly LayoutKind[] Kinds = { TextWatermark, ImageWatermark, Overlay, Signature, Content };

        private bool storing;

        public ILayoutEditorData Data { get; set; }
        /// <summary>The profile shown; null when none is selected.</summary>
        public Preset Profile { get; private set; }
        /// <summary>The profile's objects, back to front.</summary>
        public List<LayoutObject> Objects { get; } = new List<LayoutObject>();

        /// <summary>Raised before the editor changes the profile.</summary>
        public event Component.PreModifyEventHandler PreModify;

        /// <summary>Takes the current profile's objects, ordered by their layouts' ZIndex.</summary>
        public void Load()
        {
            Objects.Clear();
            Profile = Data?.GetCurrentProfile();
            if (Profile == null)
                return;
            foreach (LayoutKind kind in Kinds.Where(k => Profile.References.ContainsKey(k.Semantic)))
                foreach (Preset preset in Profile.References[kind.Semantic].Where(p => p.References.ContainsKey(Semantics.LAYOUT)))
                    foreach (LayoutsPreset layout in preset.References[Semantics.LAYOUT].OfType<LayoutsPreset>())
                        Objects.Add(new LayoutObject { Kind = kind, Preset = preset, Layout = layout });
            Objects.Sort((a, b) => a.Layout.ZIndex.CompareTo(b.Layout.ZIndex));
        }

        /// <summary>Objects of the kind may be added: a profile is shown and the kind's licence feature is on.</summary>
        public bool CanAdd(LayoutKind kind)
        {
            return Profile != null && kind.Feature != null && Licensed(kind.Feature.Value);
        }

        /// <summary>The area's presets an object of the kind can be made from; none when the kind can't be added.</summary>
        public Collection<Preset> PresetsOf(LayoutKind kind)
        {
            if (!CanAdd(kind))
                return new Collection<Preset>();
            return new Collection<Preset>(Data.GetPresetsForComponent(kind.Component).Where(CertificateLicensed).ToList());
        }

        /// <summary>
        /// Puts the preset on the page, in front: it joins the profile under the kind's semantic (once;
        /// another object of the same preset shares it) and gets a new contextual LayoutsPreset under
        /// its LAYOUT, stored with the profile. Null when the kind or the preset isn't allowed.
        /// </summary>
        public LayoutObject Add(LayoutKind kind, Preset preset)
        {
            if (!CanAdd(kind) || !CertificateLicensed(preset))
                return null;
            LayoutsPreset layout = (LayoutsPreset)Data.RequestNewContextualPreset(Semantics.PROFILE + "/" + kind.Semantic + "/" + Semantics.LAYOUT);
            OnPreModify();
            Preset owner = Profile.References.ContainsKey(kind.Semantic) ? Profile.References[kind.Semantic].FirstOrDefault(p => p.Id == preset.Id) : null;
            if (owner == null)
                Profile.AddReference(kind.Semantic, owner = preset);
            // As the import makes the objects' layouts: the profile's own, without the content's border.
            layout.Id = Guid.NewGuid();
            layout.IsDefault = false;
            layout.IsTemporary = true;
            layout.IsPrivate = Profile.IsPrivate;
            layout.Creator = Profile.Creator;
            layout.Metadata.Name = preset.Metadata.Name;
            layout.XStretching = layout.YStretching = layout.RotationXStretching = layout.RotationYStretching = 1.0;
            layout.References.Clear();
            owner.AddReference(Semantics.LAYOUT, layout);
            LayoutObject added = new LayoutObject { Kind = kind, Preset = owner, Layout = layout };
            Objects.Add(added);
            return added;
        }

        /// <summary>Takes the object off the page; its preset leaves the profile with its last object. The content stays.</summary>
        public void Remove(LayoutObject removed)
        {
            if (removed.Kind.Feature == null)
                return;
            OnPreModify();
            removed.Preset.RemoveReference(Semantics.LAYOUT, removed.Layout);
            if (removed.Preset.References[Semantics.LAYOUT].Count == 0)
                Profile.RemoveReference(removed.Kind.Semantic, removed.Preset);
            Objects.Remove(removed);
        }

        /// <summary>Moves the object one place to the front (true) or to the back (false).</summary>
        public void Move(LayoutObject moved, bool forward)
        {
            int index = Objects.IndexOf(moved), other = forward ? index + 1 : index - 1;
            if (index < 0 || other < 0 || other >= Objects.Count)
                return;
            OnPreModify();
            Objects[index] = Objects[other];
            Objects[other] = moved;
        }

        /// <summary>Hands a placement panel to the object; its edits raise PreModify.</summary>
        public void Attach(LayoutObject placed, Component panel)
        {
            placed.Panel = panel;
            panel.PreModifyEvent += OnPanelPreModify;
        }

        /// <summary>Stores each object's panel into its LayoutsPreset.</summary>
        public void SaveTransforms()
        {
            storing = true;
            try
            {
                foreach (LayoutObject placed in Objects.Where(o => o.Panel != null))
                    placed.Panel.StoreData();
            }
            finally
            {
                storing = false;
            }
        }

        /// <summary>Sets the layouts' ZIndex from the stacking order, 5 apart from 5 on, as the import numbers them.</summary>
        public void CheckZIndexes()
        {
            for (int i = 0; i < Objects.Count; i++)
                Objects[i].Layout.ZIndex = (i + 1) * 5;
        }

        /// <summary>
        /// Where the layout puts its object on the page (PageWidth × PageHeight): the object's box
        /// before rotation { left, top, width, height } and its rotation in degrees, counter-clockwise
        /// about the box's centre. The anchors hold the box around the rotated object: an edge anchor
        /// its distance from that edge, a centre anchor the centre's distance from the page's middle
        /// (to the right, upwards); offsets in thousandths of a millimetre of the form, or percent.
        /// </summary>
        public static double[] PageBounds(LayoutsPreset layout)
        {
            double cos = Math.Abs(Math.Cos(layout.Rotation)), sin = Math.Abs(Math.Sin(layout.Rotation));
            double width = layout.Width * PageWidth, height = layout.Height * PageHeight;
            double boxWidth = cos * width + sin * height, boxHeight = sin * width + cos * height;
            double x = layout.LeftAnchor.IsUsed ? Fraction(layout.LeftAnchor, layout.FormWidth) * PageWidth + boxWidth / 2
                : layout.RightAnchor.IsUsed ? (1 - Fraction(layout.RightAnchor, layout.FormWidth)) * PageWidth - boxWidth / 2
                : (0.5 + Fraction(layout.HorizontalAnchor, layout.FormWidth)) * PageWidth;
            double y = layout.TopAnchor.IsUsed ? Fraction(layout.TopAnchor, layout.FormHeight) * PageHeight + boxHeight / 2
                : layout.BottomAnchor.IsUsed ? (1 - Fraction(layout.BottomAnchor, layout.FormHeight)) * PageHeight - boxHeight / 2
                : (0.5 - Fraction(layout.VerticalAnchor, layout.FormHeight)) * PageHeight;
            return new[] { x - width / 2, y - height / 2, width, height, layout.Rotation * 180 / Math.PI };
        }

        private static double Fraction(Anchor anchor, double formSize)
        {
            return anchor.UsedPercentage ? anchor.Offset / 100 : anchor.Offset / formSize;
        }

        private bool Licensed(LicFeatureType feature)
        {
            return Data.GetLicFeature(feature) == "1";
        }

        /// <summary>A signature with a certificate file or one of the system's needs that certificate's feature too.</summary>
        private bool CertificateLicensed(Preset preset)
        {
            SignaturesPreset signature = preset as SignaturesPreset;
            if (signature == null || signature.CertificateType == CertificateType.User)
                return true;
            return Licensed(signature.CertificateType == CertificateType.File ? LicFeatureType.FILE_CERTIFICATE : LicFeatureType.SYSTEM_CERTIFICATE);
        }

        private void OnPanelPreModify()
        {
            if (!storing)
                OnPreModify();
        }

        private void OnPreModify()
        {
            PreModify?.Invoke();
        }
    }
}
