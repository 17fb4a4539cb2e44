/*
 * Defines a component and its preset, linked by one shared GUID, and draws a schematic page
 * preview. GetPreview scales the requested size into device-independent units. It then draws short
 * lines in the top-left quarter beside a rectangle in the top-right quarter, and full-width lines
 * down the lower half. A nearly transparent white border goes on top. The default preset comes
 * from CreateDefaultPresetInstance, but its Default step sets nothing for this preset type.
 */
using System;
using System.Xml.Serialization;
using WAFramework;
using NovaPDFUtils;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace NovaPDFComponent.ContentComponentNamespace
{
    public class ContentComponent : Component
    {
        /*******************************
         *** CONSTRUCTORS *************
         *****************************/
        public ContentComponent()
        {
            // Must stay equal to the GUID that both ContentPreset constructors assign to
            // Component.
            this.GUID = new Guid("{FC2522D5-2BAF-4374-AE9B-2736D4A183F0}");
        }
        /**************************
         ***** INT. OVERRIDES *****
         *************************/
        protected override void InternalInitView()
        {
        }
        protected override void InternalLoadData()
        {
            base.InternalLoadData();
        }
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
        }
        public override Preset CreateDefaultPresetInstance()
        {
            ContentPreset p = new ContentPreset();
            p.Default();
            return p;
        }
        public override Type GetPresetType()
        {
            return typeof(ContentPreset);
        }
        public override object GetPreview(double width = -1, double height = -1)
        {
            GridContainer rootTable = new GridContainer();
            rootTable.ObjectType = ObjectType.UNKNOWN;
            // Divides by 1000, by 2.54 and by 10 and multiplies by 96 to get WPF
            // device-independent units at 96 per inch; e.g. 210000 gives about 79.4. The default
            // of -1 gives a size of zero.
            rootTable.Width = Math.Max(0, width / 1000 * 96 / 2.54 / 10);
            rootTable.Height = Math.Max(0, height / 1000 * 96 / 2.54 / 10);
            // The margins are a tenth of each side. For a 210000 by 297000 request, width 79.37
            // gives edge 7.94, and height 1122.52 gives xOffset 112.25.
            double edge = rootTable.Width / 10;            
            double xOffset = rootTable.Height / 10;
            Pen columnsDividerPen = new Pen(Brushes.Black, 3);
            double lineHeight = 50;
            // Each line is budgeted twice lineHeight, so 1122.52 / 100 truncates to 11; for small
            // heights this is zero or less and the loops draw nothing.
            int lines = (int)(rootTable.Height / (lineHeight * 2));

            //draw background lines
            for (int i = 0; i < lines - 2; ++i)
            {
                // The top block has lines - 2 short lines, 50 apart, starting at xOffset and
                // running from edge to the middle less edge; the example draws 9 of them.
                Line backgroundLine = new Line();
                backgroundLine.X1 = edge;
                backgroundLine.Y1 = xOffset + lineHeight * i;
                backgroundLine.X2 = rootTable.Width / 2 - edge;
                backgroundLine.Y2 = xOffset + lineHeight * i;
                backgroundLine.StrokeThickness = 3;
                backgroundLine.Stroke = Brushes.Black;
                rootTable.Children.Add(backgroundLine);
            }

            Rectangle leftRect = new Rectangle();
            leftRect.Width = rootTable.Width / 2 - edge;
            // If the preview is small enough this height is held at zero.
            leftRect.Height = Math.Max(0, rootTable.Height / 2 - xOffset - lineHeight);

            leftRect.StrokeThickness = 3;
            leftRect.Stroke = Brushes.Black;
            leftRect.VerticalAlignment = VerticalAlignment.Top;
            leftRect.HorizontalAlignment = HorizontalAlignment.Left;
            // Shifted to start at the horizontal centre and at xOffset, so its right side stops
            // edge short of the right border; in the example it is 399 tall.
            leftRect.RenderTransform = new TranslateTransform(rootTable.Width / 2, xOffset);
            rootTable.Children.Add(leftRect);

            //draw background lines
            for (int i = 0; i < lines; ++i)
            {
                // The lower block has lines full-width lines, 50 apart, starting at mid-height;
                // the example's 11 lines end at 1061.26, inside the 1122.52 height.
                Line backgroundLine = new Line();
                backgroundLine.X1 = edge;
                backgroundLine.Y1 = rootTable.Height / 2 + lineHeight * i;
                backgroundLine.X2 = rootTable.Width - edge;
                backgroundLine.Y2 = rootTable.Height / 2 + lineHeight * i;
                backgroundLine.StrokeThickness = 3;
                backgroundLine.Stroke = Brushes.Black;
                rootTable.Children.Add(backgroundLine);
            }

            Border bound = new Border();
            bound.Background = Brushes.White;
            // Added last, so it lies above every shape, and at 0.01 opacity the white is nearly
            // invisible.
            bound.Opacity = 0.01;

            rootTable.Children.Add(bound);

            return rootTable;
        }
    }
    /*******************************
     ********** PRESET ***************
     *****************************/    
    [Serializable]
    public class ContentPreset : Preset
    {
        public ContentPreset() : base() {
            this.Component = new Guid("{FC2522D5-2BAF-4374-AE9B-2736D4A183F0}");
        }
        public ContentPreset(Preset fromPreset) : base(fromPreset) {
            this.Component = new Guid("{FC2522D5-2BAF-4374-AE9B-2736D4A183F0}");
        }
        public override void Default()
        {
        }
    }    
}
