/*
 * Makes the macro menu's items show macro names in whatever delimiters the program uses. The
 * constructor loads the XAML resources before calling ShowDelimiters, since that method reads the
 * "macroContextMenu" resource. Each change to MacroStart or MacroEnd reruns it and rewrites every
 * menu item's InputGestureText from its Tag. The Visibility properties raise no change notice, so
 * bindings see only values set before they read them.
 */
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFUtils.NovaUtil
{
    /// <summary>
    /// Holds the macro menu (resource "macroContextMenu"), which uses this object as DataContext:
    /// each item is shown per its XxxVisibility and displays the macro in the chosen delimiters.
    /// </summary>
    public partial class MacroContextMenu : FrameworkElement
    {
        /// <summary>
        /// These defaults match the bracket form of the Tag texts, so at first each gesture text
        /// equals its Tag.
        /// </summary>
        private string _macroStart = "[";
        private string _macroEnd = "]";

        public MacroContextMenu()
        {
            InitializeComponent();
            ShowDelimiters();
        }

        public string MacroStart
        {
            get { return _macroStart; }
            set { _macroStart = value; ShowDelimiters(); }
        }

        public string MacroEnd
        {
            get { return _macroEnd; }
            set { _macroEnd = value; ShowDelimiters(); }
        }

        /// <summary>
        /// Items that are not MenuItem, such as separators, are skipped. The text is rebuilt from
        /// the Tag each time rather than from the current gesture text, so repeated delimiter
        /// changes don't compound. For example, with MacroStart "&lt;" and MacroEnd "&gt;", a Tag
        /// "[Date]" shows "&lt;Date&gt;". Every MenuItem in the menu needs a Tag for this to run.
        /// </summary>
        private void ShowDelimiters()
        {
            foreach (object item in ((ContextMenu)Resources["macroContextMenu"]).Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                    menuItem.InputGestureText = menuItem.Tag.ToString().Replace("[", _macroStart).Replace("]", _macroEnd);
            }
        }

        /// <summary>
        /// Each of these properties defaults to Visibility.Visible, the enum's zero value, until it
        /// is set.
        /// </summary>
        public Visibility PageIndexVisibility { get; set; }
        public Visibility PageCountVisibility { get; set; }
        public Visibility DocumentNameVisibility { get; set; }
        public Visibility DocumentTitleVisibility { get; set; }
        public Visibility DocumentSubjectVisibility { get; set; }
        public Visibility DocumentAuthorVisibility { get; set; }
        public Visibility DateVisibility { get; set; }
        public Visibility YearVisibility { get; set; }
        public Visibility MonthVisibility { get; set; }
        public Visibility DayVisibility { get; set; }
        public Visibility TimeVisibility { get; set; }
        public Visibility HourVisibility { get; set; }
        public Visibility MinuteVisibility { get; set; }
        public Visibility SecondVisibility { get; set; }
        public Visibility CounterVisibility { get; set; }
        public Visibility WorkstationVisibility { get; set; }
        public Visibility UserNameVisibility { get; set; }
        public Visibility DomainVisibility { get; set; }
        public Visibility PDFFileNameVisibility { get; set; }
        public Visibility ApplicationNameVisibility { get; set; }
        public Visibility PrinterNameVisibility { get; set; }
        public Visibility ProfileNameVisibility { get; set; }
    }
}
