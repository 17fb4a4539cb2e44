/*
 * Code-behind for MergeWithExistingFileAtom, a WAFramework.Atom; its constructor only loads the
 * XAML-defined layout through InitializeComponent and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.MergeComponentNamespace
{
    /// <summary>
    /// Interaction logic for MergeWithExistingFileAtom.xaml
    /// </summary>
    public partial class MergeWithExistingFileAtom : WAFramework.Atom
    {
        public MergeWithExistingFileAtom()
        {
            InitializeComponent();
        }
    }
}
