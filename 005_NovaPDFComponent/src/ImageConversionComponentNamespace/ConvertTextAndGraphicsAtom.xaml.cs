/*
 * Code-behind for the text-and-graphics conversion Atom; its constructor only builds the interface
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.ImageConversionComponentNamespace
{
    /// <summary>
    /// Interaction logic for ConvertTextAndGraphicsAtom.xaml
    /// </summary>
    public partial class ConvertTextAndGraphicsAtom : Atom
    {
        public ConvertTextAndGraphicsAtom()
            : base()
        {
            InitializeComponent();
        }
    }
}
