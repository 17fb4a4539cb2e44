/*
 * Declares an observable string list and three atom classes whose constructors only load their
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    /// <summary>
    /// Adding or removing items raises change notifications, so controls bound to this list refresh
    /// themselves.
    /// </summary>
    public class StringCollection : System.Collections.ObjectModel.ObservableCollection<string>
    {
    }

    public partial class PromptSaveDialogAtom : WAFramework.Atom
    {
        /// <summary>
        /// InitializeComponent builds the XAML content, so named elements are null until it runs.
        /// </summary>
        public PromptSaveDialogAtom() { InitializeComponent(); }
    }
    public partial class PromptSaveDialogBasicAtom : WAFramework.Atom
    {
        public PromptSaveDialogBasicAtom() { InitializeComponent(); }
    }
    public partial class PromptSaveDialogExtendedAtom : WAFramework.Atom
    {
        public PromptSaveDialogExtendedAtom() { InitializeComponent(); }
    }
}
