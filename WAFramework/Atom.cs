using System.Windows;
using System.Windows.Controls;

namespace WAFramework
{
    /// <summary>What the program's restrictions allow for an atom.</summary>
    public class AtomBehavior
    {
        public bool IsVisible { get; set; } = true;
        public bool IsAvailable { get; set; } = true;
        public bool IsCollapsable { get; set; }
    }

    /// <summary>One piece of a settings page; its DataContext is the page's Component.</summary>
    public class Atom : UserControl
    {
        public AtomBehavior Behavior { get; set; } = new AtomBehavior();

        public void Show(bool show)
        {
            Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public virtual void Enable(bool enable)
        {
            IsEnabled = enable;
        }

        /// <summary>Hides a collapsible, visible atom when its group is collapsed, shows it when expanded.</summary>
        public void Collapse(bool collapse)
        {
            if (Behavior.IsCollapsable && Behavior.IsVisible)
                Show(!collapse);
        }

        public virtual void FocusDefault()
        {
            Focus();
        }
    }

    public class ExpandClickEventArgs : RoutedEventArgs
    {
        public ExpandClickEventArgs(RoutedEvent routedEvent, bool isExpanded) : base(routedEvent)
        {
            IsExpanded = isExpanded;
        }

        public bool IsExpanded { get; private set; }
    }

    public delegate void ExpandClickEventHandler(object sender, ExpandClickEventArgs e);
}

namespace WAFramework
{
    /// <summary>
    /// PasswordBox.Password is no dependency property, so an atom binds a password view through this
    /// attached property: PasswordBinding.Password="{Binding PasswordView}" on the PasswordBox.
    /// </summary>
    public static class PasswordBinding
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string),
            typeof(PasswordBinding), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        public static string GetPassword(DependencyObject box)
        {
            return (string)box.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject box, string value)
        {
            box.SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = (PasswordBox)d;
            box.PasswordChanged -= BoxPasswordChanged;
            if (box.Password != ((string)e.NewValue ?? ""))
                box.Password = (string)e.NewValue ?? "";
            box.PasswordChanged += BoxPasswordChanged;
        }

        private static void BoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            SetPassword(box, box.Password);
        }
    }
}
