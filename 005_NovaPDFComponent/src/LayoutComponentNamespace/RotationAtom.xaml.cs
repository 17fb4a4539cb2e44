/*
 * Code-behind for the rotation atom: after each spinner change it wraps the angle by whole turns
 * into the open range -360 to 360, so 725 becomes 5, -400 becomes -40 and 360 becomes 0.
 */
using System.Windows;
using Microsoft.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    public partial class RotationAtom : Atom
    {
        public RotationAtom()
        {
            InitializeComponent();
        }

        private void DoubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            while (RotationSpinner.Value >= 360)
            {
                RotationSpinner.Value -= 360;
            }
            while (RotationSpinner.Value <= -360)
            {
                RotationSpinner.Value += 360;
            }
        }
    }
}
