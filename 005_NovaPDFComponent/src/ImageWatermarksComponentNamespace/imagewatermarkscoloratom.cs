/*
 * Code-behind for a WPF Atom whose constructor only loads its XAML-defined content through
 * InitializeComponent, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using Microsoft.Windows.Controls;
using System.Windows.Controls.Primitives;
using CustomControls;
using Microsoft.Win32;
using WAFramework;
using NovaPDFUtils;

namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    /// <summary>
    /// Interaction logic for ImageWatermarksColorAtom.xaml
    /// </summary>
    public partial class ImageWatermarksColorAtom : Atom
    {
        public ImageWatermarksColorAtom()
        {
            // Builds the visual tree declared in the matching XAML.
            InitializeComponent();
        }
    }
}
