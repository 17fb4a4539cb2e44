using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CustomControls
{
    /// <summary>
    /// The message box of the suite: a caption, a text, the icon of the message type, the buttons of
    /// the box type and, on request, an input line. <see cref="Result"/> tells which button closed
    /// it; closing it any other way leaves <see cref="ActualResult.Cancel"/>. OK and Yes close it
    /// with DialogResult true, No and Cancel with false.
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        /// <summary>The icon shown. The programs spell the same kind in several ways; each spelling is an alias.</summary>
        public enum MessageType
        {
            Information,
            Info = Information,
            InformationMessage = Information,
            MSG_INFORMATION_ICON = Information,
            Message = Information,
            OK = Information,
            Question,
            question = Question,
            MSG_QUESTION_ICON = Question,
            YesNoQuestion = Question,
            Yes = Question,
            Warning,
            warning = Warning,
            WARNING = Warning,
            Error,
            error = Error,
            ERROR = Error
        }

        /// <summary>The buttons shown. Aliases as in <see cref="MessageType"/>.</summary>
        public enum BoxType
        {
            Ok,
            OK = Ok,
            ok = Ok,
            ONE = Ok,
            Standard = Ok,
            OkCancel,
            OKCancel = OkCancel,
            okstop = OkCancel,
            YesNo,
            YESNO = YesNo,
            YES_NO = YesNo,
            Confirmation = YesNo,
            YesNoCancel,
            SaveState = YesNoCancel,
            ResizableYesNo,
            ResizableNoButtons
        }

        /// <summary>The button that closed the box.</summary>
        public enum ActualResult
        {
            Cancel,
            OK,
            Yes,
            YES = Yes,
            No,
            NO = No
        }

        public ActualResult Result { get; private set; } = ActualResult.Cancel;

        public MessageBoxWindow() : this(MessageType.Information, BoxType.Ok)
        {
        }

        public MessageBoxWindow(MessageType messageType, BoxType boxType)
        {
            InitializeComponent();

            var icon = messageType == MessageType.Error ? SystemIcons.Error
                : messageType == MessageType.Warning ? SystemIcons.Warning
                : messageType == MessageType.Question ? SystemIcons.Question
                : SystemIcons.Information;
            MessageIcon.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            bool okBox = boxType == BoxType.Ok || boxType == BoxType.OkCancel;
            bool yesNoBox = boxType == BoxType.YesNo || boxType == BoxType.YesNoCancel || boxType == BoxType.ResizableYesNo;
            OkButton.Visibility = okBox ? Visibility.Visible : Visibility.Collapsed;
            YesButton.Visibility = NoButton.Visibility = yesNoBox ? Visibility.Visible : Visibility.Collapsed;
            CancelButton.Visibility = boxType == BoxType.OkCancel || boxType == BoxType.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            if (boxType == BoxType.ResizableYesNo || boxType == BoxType.ResizableNoButtons)
            {
                ResizeMode = ResizeMode.CanResize;
                SizeToContent = SizeToContent.Manual;
                Width = 480;
                Height = 240;
                MaxWidth = double.PositiveInfinity;
            }
        }

        public string MessageCaption
        {
            get { return Title; }
            set { Title = value; }
        }

        public string MessageText
        {
            get { return MessageTextBlock.Text; }
            set { MessageTextBlock.Text = value; }
        }

        /// <summary>What the user typed in the input line, whichever way the box was closed.</summary>
        public string Input
        {
            get { return InputTextBox.Text; }
        }

        public void SetInputTextBoxVisibility(Visibility visibility)
        {
            InputTextBox.Visibility = visibility;
            if (visibility == Visibility.Visible)
                InputTextBox.Focus();
        }

        public void SetNoButtonVisibility(Visibility visibility)
        {
            NoButton.Visibility = visibility;
        }

        public void SetYesButtonContent(object content)
        {
            YesButton.Content = content;
        }

        public void SetYes1ButtonContent(object content)
        {
            SetYesButtonContent(content);
        }

        public void SetNo1ButtonContent(object content)
        {
            NoButton.Content = content;
        }

        private void Close(ActualResult result, bool dialogResult)
        {
            Result = result;
            DialogResult = dialogResult;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close(ActualResult.OK, true);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Close(ActualResult.Yes, true);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Close(ActualResult.No, false);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close(ActualResult.Cancel, false);
        }
    }
}
