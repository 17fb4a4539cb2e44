/*
 * Code-behind for a WPF Atom that only loads its markup in the constructor and holds no state or
 * behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.FontsComponentNamespace
{
    /// <summary>
    /// Interaction logic for FontSubsetEmbedThresholdAtom.xaml
    /// </summary>
    public partial class FontSubsetEmbedThresholdAtom : Atom
    {
        public FontSubsetEmbedThresholdAtom()
        {
            InitializeComponent();
        }
    }
}
