/*
 * Code-behind for a WAFramework Atom whose constructor does nothing beyond loading its
 * XAML-defined interface.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    public partial class RequestDeliveryReceiptAtom : Atom
    {
        public RequestDeliveryReceiptAtom()
        {
            InitializeComponent();
        }
    }
}
