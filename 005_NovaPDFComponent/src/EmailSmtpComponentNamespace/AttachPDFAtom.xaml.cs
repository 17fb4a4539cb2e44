/*
 * Code-behind for the PDF attachment atom; it only loads its XAML layout and adds no logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for AttachPDFAtom.xaml
    /// </summary>
    public partial class AttachPDFAtom : Atom
    {
        public AttachPDFAtom() : base()
        {
            InitializeComponent();
        }
    }
}
