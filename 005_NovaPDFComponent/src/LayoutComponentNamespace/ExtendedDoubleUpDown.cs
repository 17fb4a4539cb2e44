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
            // Read once here; sp and tb don't follow later changes to Spinner or TextBox.
            sp = Spinner;
            tb = TextBox;
        }

        public override  void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
