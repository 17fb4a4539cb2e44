/*
 * Header control for a group. It shows a title and optional add and remove buttons, and turns the
 * clicks of those inner buttons into its own bubbling routed events, AddButtonClick and
 * RemoveButtonClick. Containers handle those events as they bubble, and set the title and button
 * visibility through dependency properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for GroupHeader.xaml
    /// </summary>
    public partial class GroupHeader : UserControl
    {

        #region Attributes
        
        /// <summary>
        /// Registered without metadata, so the title stays null until a parent sets it, as
        /// NovaWork.CreateGroup does from the group data.
        /// </summary>
        public static readonly DependencyProperty GroupTitleProperty = 
            DependencyProperty.Register("GroupTitle", typeof(string), typeof(GroupHeader));

        /// <summary>
        /// Both buttons start collapsed, so a parent must set them to Visible to show them, as
        /// NovaWork.UpdateRemoveButtons does for the remove button.
        /// </summary>
        public static readonly DependencyProperty AddButtonVisibilityProperty =
            DependencyProperty.Register("AddButtonVisibility", typeof(Visibility), typeof(GroupHeader),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty RemoveButtonVisibilityProperty =
            DependencyProperty.Register("RemoveButtonVisibility", typeof(Visibility), typeof(GroupHeader),
            new PropertyMetadata(Visibility.Collapsed));

        private bool _isExpanded = false;

        private Path _expandPath = null;
        private Path _collapsePath = null;

        #endregion




        #region Events

        /// <summary>
        /// Wraps the routed event in a CLR event so handlers can be attached with += in code or in
        /// XAML.
        /// </summary>
        public event RoutedEventHandler AddButtonClick
        {
            add { AddHandler(AddButtonClickEvent, value); }
            remove { RemoveHandler(AddButtonClickEvent, value); }
        }


        public event RoutedEventHandler RemoveButtonClick
        {
            add { AddHandler(RemoveButtonClickEvent, value); }
            remove { RemoveHandler(RemoveButtonClickEvent, value); }
        }

        #endregion

        #region Metodi


        /// <summary>
        /// Reuses the inner button's click arguments, retags them as AddButtonClickEvent and raises
        /// them from this control. Listeners then see an AddButtonClick bubbling up from the header
        /// instead of a plain button click.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = AddButtonClickEvent;
            RaiseEvent(e);
        }


        /// <summary>
        /// Same retag-and-raise step as the add button, but for RemoveButtonClickEvent.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = RemoveButtonClickEvent;
            RaiseEvent(e);
        }

        #endregion

        #region Ctor

        public GroupHeader()
        {
            InitializeComponent();

            // Runs after InitializeComponent because GroupHeaderBorder exists only once the XAML
            // has loaded; this brush replaces any border color set in markup.
            GroupHeaderBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0xa2, 0x00, 0x25));
        }

        #endregion

        #region Properties

        #region GroupTitle
        public string GroupTitle
        {
            get { return (string)GetValue(GroupTitleProperty); }
            set { SetValue(GroupTitleProperty, value); }
        }     
        #endregion
        #region AddButtonVisibility

        public Visibility AddButtonVisibility
        {
            get { return (Visibility)GetValue(AddButtonVisibilityProperty); }
            set { SetValue(AddButtonVisibilityProperty, value); }
        }

        #endregion
        #region RemoveButtonVisibility

        public Visibility RemoveButtonVisibility
        {
            get { return (Visibility)GetValue(RemoveButtonVisibilityProperty); }
            set { SetValue(RemoveButtonVisibilityProperty, value); }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Bubble routing lets an enclosing NovaWork catch the click without holding a reference to
        /// this header.
        /// </summary>
        public static readonly RoutedEvent AddButtonClickEvent =
            EventManager.RegisterRoutedEvent("AddButtonClick", RoutingStrategy.Bubble, 
                typeof(RoutedEventHandler), typeof(GroupHeader));

        public static readonly RoutedEvent RemoveButtonClickEvent =
            EventManager.RegisterRoutedEvent("RemoveButtonClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(GroupHeader));
                

        #endregion
    }
}
