/*
 * Exposes the spinner and text box of a double up-down control as public fields for outside code.
 */
using System.Windows.Controls;
using Microsoft.Windows.Controls;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    public class ExtendedDoubleUpDown:DoubleUpDown
    {
        public Spinner sp;
        public TextBox tb;
        public ExtendedDoubleUpDown() : base()
        {
            // Read here and again once the template is applied.
            sp = Spinner;
            tb = TextBox;
        }

        public override  void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Read after the base call, so the fields hold the parts from the newly applied
            // template.
            sp = Spinner;
            tb = TextBox;
        }
    }
}
