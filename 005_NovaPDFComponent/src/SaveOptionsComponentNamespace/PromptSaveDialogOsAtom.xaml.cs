/*
 * Code-behind for another framework atom; its constructor only loads its XAML markup, and the
 * class holds no other behavior.
 */
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for PromptSaveDialogOsAtom.xaml
    /// </summary>
    public partial class PromptSaveDialogOsAtom : Atom
    {
        public PromptSaveDialogOsAtom()
        {
            this.InitializeComponent();
        }        
    }
}
