/*
 * Code-behind for the run-type panel. It only loads the panel's XAML layout.
 */
using System.Windows.Controls;
using System.Windows.Forms;
using WAFramework;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
  /// <summary>
  /// Interaction logic for RunTypeAtom.xaml
  /// </summary>
  public partial class RunTypeAtom : Atom
  {
    public RunTypeAtom()
    {
      InitializeComponent();
    }
  }
}
