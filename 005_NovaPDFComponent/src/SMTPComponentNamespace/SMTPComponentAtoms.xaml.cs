/*
 * Code-behind for SMTPServerAtom, whose constructor only loads the layout defined in its XAML
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils.AutoCompletion;
using CryptUtil;
using NovaPDFUtils;

namespace NovaPDFComponent.SMTPComponentNamespace
{
    public partial class SMTPServerAtom : Atom
    {
        public SMTPServerAtom() : base()
        {
            InitializeComponent();          
        }
        
    }
}
