/*
 * Code-behind for the lookup-address atom; it only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;


namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for LookupAddressAtom.xaml
    /// </summary>
    public partial class LookupAddressAtom : WAFramework.Atom
    {
        public LookupAddressAtom()
        {
            InitializeComponent();           
        }
    }
}
