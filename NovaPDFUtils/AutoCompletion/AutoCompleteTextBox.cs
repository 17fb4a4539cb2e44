using System.Windows.Controls;

namespace NovaPDFUtils.AutoCompletion
{
    /// <summary>The text box of the macro-enabled settings fields (the pages use only TextBox members).</summary>
    public class AutoCompleteTextBox : TextBox
    {
    }
}
