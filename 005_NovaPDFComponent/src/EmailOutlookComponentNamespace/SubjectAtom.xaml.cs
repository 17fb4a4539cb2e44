/*
 * Backs the subject field. A button opens a macro context menu, and picking an item inserts its
 * macro tag at the caret in SubjectBox and pushes the text to the bound source. The menu is built
 * on the first click and reused after that. Macro delimiters come from the macroStart and macroEnd
 * globals when both exist. Text changes also update the source, and the first change moves the
 * caret to the end.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
  public partial class SubjectAtom : Atom
  {
    public SubjectAtom()
    {
      InitializeComponent();
    }

    private void MacroClick(object sender, RoutedEventArgs e)
    {
      // Later clicks reuse the cached menu, so its items are not subscribed to MacroMenuItem_Click
      // a second time.
      if (MAPISubjectMacroButton.ContextMenu == null)
      {
        // Page index, page count and counter macros are hidden; every other listed macro is shown.
        MacroContextMenu macroCM = new MacroContextMenu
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
        // Custom delimiters are applied only when both keys exist; otherwise the menu keeps its
        // own defaults.
        if ((DataContext as EmailOutlookComponent).GlobalValues != null && (DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd"))
        {
          macroCM.MacroStart = (DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString();
          macroCM.MacroEnd = (DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString();
        }

        // The menu comes from macroCM's resources and takes macroCM as its data context, so it can
        // bind to the visibility and delimiter settings above.
        MAPISubjectMacroButton.ContextMenu = macroCM.FindResource("macroContextMenu") as ContextMenu;
        MAPISubjectMacroButton.ContextMenu.DataContext = macroCM;
        // Only MenuItem entries get the handler; any other item in the menu is skipped.
        foreach (var item in MAPISubjectMacroButton.ContextMenu.Items)
        {
          if (item is MenuItem)
            (item as MenuItem).Click += MacroMenuItem_Click;
        }
      }
      if (MAPISubjectMacroButton.ContextMenu != null)
      {
        MAPISubjectMacroButton.ContextMenu.PlacementTarget = MAPISubjectMacroButton;
        // After opening the menu, the component is notified through OnChangedValue with the menu
        // as argument.
        MAPISubjectMacroButton.ContextMenu.IsOpen = true;
        (DataContext as EmailOutlookComponent).OnChangedValue(MAPISubjectMacroButton.ContextMenu);
      }
    }

    private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem item = sender as MenuItem;
      if (item != null)
      {
        // Tags are written with square brackets. When both delimiter globals exist, each "[" and
        // "]" is replaced; for example, "[Date]" with start "%" and end "%" becomes "%Date%".
        string itemTag = item.Tag.ToString();
        if ((DataContext as EmailOutlookComponent).GlobalValues != null && (DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd"))
        {
          itemTag = itemTag.Replace("[", (DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString());
          itemTag = itemTag.Replace("]", (DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString());
        }

        var index = SubjectBox.CaretIndex;
        // The tag is inserted at the caret and the caret moves past it. For example, index 3 and a
        // six-character tag leave the caret at 9.
        SubjectBox.Text = SubjectBox.Text.Insert(index, itemTag);
        // UpdateSource writes the new text to the bound property now, instead of waiting for the
        // binding's own update trigger.
        SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        SubjectBox.CaretIndex = index + itemTag.Length;
      }
    }
    /// <summary>
    /// Set after the first text change, so the caret is moved to the end only once.
    /// </summary>
    private bool _isCursorPositionForNameTextBoxInitialized = false;

    private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
      if (!_isCursorPositionForNameTextBoxInitialized)
      {
        // On the first change, typically when bound text first arrives, the caret goes to the end
        // instead of staying at 0.
        SubjectBox.CaretIndex = SubjectBox.Text.Length;
        _isCursorPositionForNameTextBoxInitialized = true;
      }
    }

    /// <summary>
    /// Lets callers place the caret after the existing subject text at any time.
    /// </summary>
    public void SetInitialCursorPositionForNameTextBox()
    {
      SubjectBox.CaretIndex = SubjectBox.Text.Length;
    }
  }
}
