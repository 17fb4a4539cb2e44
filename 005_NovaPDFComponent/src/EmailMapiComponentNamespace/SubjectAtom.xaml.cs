/*
 * Lets the user type an email subject and insert macro placeholders into it from a context menu.
 * MacroClick builds the macro menu on the first click, taking macro delimiters from the
 * EmailMapiComponent DataContext's GlobalValues, wires each menu item to MacroMenuItem_Click, and
 * opens the menu. MacroMenuItem_Click puts the configured delimiters into the chosen macro and
 * inserts it at the caret of SubjectBox. Every text change is pushed to the bound source, and the
 * caret is moved to the end of the text once.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using Microsoft.Win32;
using System.Windows.Interop;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
  public partial class SubjectAtom : WAFramework.Atom
  {
    /// <summary>
    /// Set by the first TextChanged so that the caret is moved to the end only once.
    /// </summary>
    private bool _isCursorPositionForNameTextBoxInitialized;

    public SubjectAtom()
    {
      this.InitializeComponent();
    }

    private void MacroClick(object sender, RoutedEventArgs e)
    {
      // The menu is built once and kept on the button, so later clicks reuse it and its handlers
      // are not attached again.
      if (this.MAPISubjectMacroButton.ContextMenu == null)
      {
        NovaPDFUtils.NovaUtil.MacroContextMenu macroContextMenu = new NovaPDFUtils.NovaUtil.MacroContextMenu()
        {
          PageIndexVisibility = Visibility.Collapsed,
          PageCountVisibility = Visibility.Collapsed,
          DocumentNameVisibility = Visibility.Visible,
          DocumentTitleVisibility = Visibility.Visible,
          DocumentSubjectVisibility = Visibility.Visible,
          DocumentAuthorVisibility = Visibility.Visible,
          DateVisibility = Visibility.Visible,
          YearVisibility = Visibility.Visible,
          MonthVisibility = Visibility.Visible,
          DayVisibility = Visibility.Visible,
          TimeVisibility = Visibility.Visible,
          HourVisibility = Visibility.Visible,
          MinuteVisibility = Visibility.Visible,
          SecondVisibility = Visibility.Visible,
          CounterVisibility = Visibility.Collapsed,
          WorkstationVisibility = Visibility.Visible,
          UserNameVisibility = Visibility.Visible,
          DomainVisibility = Visibility.Visible,
          PDFFileNameVisibility = Visibility.Visible,
          ApplicationNameVisibility = Visibility.Visible,
          PrinterNameVisibility = Visibility.Visible,
          ProfileNameVisibility = Visibility.Visible
        };

        // Delimiters are copied only when both keys exist. Otherwise the menu keeps its own
        // MacroStart and MacroEnd.
        if ((this.DataContext as EmailMapiComponent).GlobalValues != null)
          if ((this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart") &&
            (this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd"))
          {
            macroContextMenu.MacroStart = (this.DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString();
            macroContextMenu.MacroEnd = (this.DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString();
          }
        // The ContextMenu comes from the MacroContextMenu's resources, and that MacroContextMenu
        // becomes its DataContext.
        MAPISubjectMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as ContextMenu;
        MAPISubjectMacroButton.ContextMenu.DataContext = macroContextMenu;
        foreach (UIElement element in MAPISubjectMacroButton.ContextMenu.Items)
        {
          // Only MenuItem entries get the click handler, and other item types are skipped.
          if (element is MenuItem)
          {
            (element as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
          }
        }
      }
      if (this.MAPISubjectMacroButton.ContextMenu != null)
      {
        // Anchors the popup at the button before opening it.
        this.MAPISubjectMacroButton.ContextMenu.PlacementTarget = this.MAPISubjectMacroButton;
        this.MAPISubjectMacroButton.ContextMenu.IsOpen = true;
        (this.DataContext as EmailMapiComponent).OnChangedValue(this.MAPISubjectMacroButton.ContextMenu);
      }
    }
    private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem item = sender as MenuItem;
      if (item != null)
      {
        // The Tag holds the macro with square brackets. With macroStart "<" and macroEnd ">", the
        // Tag "[date]" becomes "<date>". Every bracket is replaced, not just the first.
        var subMacro = item.Tag.ToString();
        //replacing macro values
        if ((this.DataContext as EmailMapiComponent).GlobalValues != null)
          if ((this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart") &&
            (this.DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd"))
          {
            subMacro = subMacro.Replace("[", (this.DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString());
            subMacro = subMacro.Replace("]", (this.DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString());
          }
        //insert at caret
        var caretIndex = SubjectBox.CaretIndex;
        // The caret is read before Text is replaced and then set after the inserted macro. For
        // example, caret 4 plus a 6-character macro leaves the caret at 10.
        this.SubjectBox.Text = this.SubjectBox.Text.Insert(caretIndex, subMacro);
        // Pushes the new text to the bound source right away.
        this.SubjectBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
        this.SubjectBox.CaretIndex = caretIndex + subMacro.Length;
      }
    }

    private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Sends each edit to the bound source as it happens.
      this.SubjectBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();

      if (!_isCursorPositionForNameTextBoxInitialized)
      {
        // first time only init cursor position of textbox
        this.SubjectBox.CaretIndex = this.SubjectBox.Text.Length;
        _isCursorPositionForNameTextBoxInitialized = true;
      }
    }

    public void SetInitialCursorPositionForNameTextBox()
    {
      // Moves the caret to the end whenever it is called, regardless of the flag.
      this.SubjectBox.CaretIndex = this.SubjectBox.Text.Length;
    }
  }
}
