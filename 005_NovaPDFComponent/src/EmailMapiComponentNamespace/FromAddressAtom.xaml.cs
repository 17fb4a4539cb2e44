/*
 * Backs the From-address editor. A button opens a macro context menu, built on the first click and
 * then kept on the button, and picking an item inserts that macro's text at the caret in
 * FromAddressBox. Both handlers read the EmailMapiComponent in the DataContext; its GlobalValues
 * may supply macroStart and macroEnd delimiters, which replace the menu defaults and the square
 * brackets in inserted text. After an insert, the binding source is pushed so the component
 * receives the new address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using System.Xml.Serialization;
using System.Net.Mime;


namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for FromAddressAtom.xaml
    /// </summary>
    public partial class FromAddressAtom : WAFramework.Atom
    {
        public FromAddressAtom()
        {
            InitializeComponent();           
        }


        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Building only while no menu exists means click handlers are attached once and later
            // clicks reuse the same menu.
            if (MAPIFromMacroButton.ContextMenu == null)
            {
                // Only five macros are made visible: workstation, user name, domain, printer name
                // and profile name.
                var aux = new NovaUtil.MacroContextMenu{                     
                   
                    PageIndexVisibility = Visibility.Collapsed,
                    PageCountVisibility = Visibility.Collapsed,
                    DocumentNameVisibility = Visibility.Collapsed,
                    DocumentTitleVisibility = Visibility.Collapsed,
                    DocumentSubjectVisibility = Visibility.Collapsed,
                    DocumentAuthorVisibility = Visibility.Collapsed,
                    DateVisibility = Visibility.Collapsed,
                    YearVisibility = Visibility.Collapsed,
                    MonthVisibility = Visibility.Collapsed,
                    DayVisibility = Visibility.Collapsed,
                    TimeVisibility = Visibility.Collapsed,
                    HourVisibility = Visibility.Collapsed,
                    MinuteVisibility = Visibility.Collapsed,
                    SecondVisibility = Visibility.Collapsed,
                    CounterVisibility = Visibility.Collapsed,
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,
                    PDFFileNameVisibility = Visibility.Collapsed,
                    ApplicationNameVisibility = Visibility.Collapsed,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };

                // Delimiters are copied only when both keys are present; if either is missing the
                // helper keeps its own values.
                if (((this.DataContext as EmailMapiComponent).GlobalValues != null) &&
                  ((this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart"))
                  && ((this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd")))
                {
                    aux.MacroStart = (this.DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString();
                    aux.MacroEnd = (this.DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString();
                }
                // The menu comes from the helper's macroContextMenu resource, with the helper set
                // as its DataContext.
                MAPIFromMacroButton.ContextMenu = aux.FindResource("macroContextMenu") as ContextMenu;
                MAPIFromMacroButton.ContextMenu.DataContext = aux;
                // Only MenuItem entries get the click handler; any other item in the menu is
                // skipped.
                foreach (var item in MAPIFromMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }

            // The menu is anchored to the button and opened, and the component is then told
            // through OnChangedValue.
            if (MAPIFromMacroButton.ContextMenu != null)
            {
                MAPIFromMacroButton.ContextMenu.PlacementTarget = MAPIFromMacroButton;
                MAPIFromMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailMapiComponent).OnChangedValue(MAPIFromMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi != null)
            {
                // The macro text comes from the item's Tag. Its [ and ] are replaced by the
                // configured delimiters, so with "<" and ">" a tag "[X]" becomes "<X>".
                var mc = mi.Tag.ToString();

                if (((this.DataContext as EmailMapiComponent).GlobalValues != null) &&
                      ((this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart"))
                      && ((this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd")))
                {
                    mc = mc.Replace("[", (this.DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString());
                    mc = mc.Replace("]", (this.DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString());
                }

                // Inserted at the caret: text "ab" with caret 1 and macro "[X]" becomes "a[X]b".
                var pos = FromAddressBox.CaretIndex;
                FromAddressBox.Text = FromAddressBox.Text.Insert(pos, mc);

                // this fixes the data binding...
                FromAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // Assigning Text moves the caret, so it is set past the inserted macro (1 + 3 = 4
                // in the example), letting repeated picks follow one another.
                FromAddressBox.CaretIndex = pos + mc.Length;
            }
        }
    }
}
