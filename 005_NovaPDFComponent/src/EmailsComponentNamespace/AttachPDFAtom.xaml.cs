/*
 * Code-behind for an Atom-derived element whose constructor only loads the layout defined in its
 * XAML through InitializeComponent.
 */
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NovaPDFUtils.AutoCompletion;
using NovaPDFUtils;
using WAFramework;

namespace NovaPDFComponent.EmailsComponentNamespace
{   
    public partial class AttachPDFAtom : Atom
    {
        public AttachPDFAtom()
        {
            this.InitializeComponent();
        }
    }
}
