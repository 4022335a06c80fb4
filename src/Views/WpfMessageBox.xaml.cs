/*
 * Provides a modal message box whose static Show overloads all funnel into the one taking button
 * and image. That method resets the static _result, creates a new window into the static
 * _messageBox, sets text, buttons, icon and support e-mail line, then blocks in ShowDialog.
 * Button_Click stores the pressed button in _result and closes, and Show returns it. Only the
 * MessageBoxType overload blurs the main window first.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using SmartText.Common;
using SmartText.Design;

namespace SmartText.Views
{
    /// <summary>
    /// Interaction logic for WpfMessageBox.xaml
    /// </summary>
    public partial class WpfMessageBox : Window
    {
        private static WpfMessageBox _messageBox;
        /// <summary>
        /// Reset to No before each display, so closing the box without a button returns No.
        /// </summary>
        private static MessageBoxResult _result = MessageBoxResult.No;

        private WpfMessageBox()
        {
            InitializeComponent();
            // Show assigns _messageBox only after this constructor returns, so this acts on an
            // instance from an earlier Show that Button_Click has not cleared.
            if (_messageBox != null)
            {
                _messageBox.txtEmail.Visibility = Visibility.Collapsed;
                _messageBox.lblDeleteWarning.Visibility = Visibility.Collapsed;
            }
        }

        public static MessageBoxResult Show(string caption, string msg, MessageBoxType type, bool displaySupportEmailId)
        {
            // Apply blur effect
            var mainWindow = (WndMain)AppCommon.ServiceProvider.GetService(typeof(WndMain));
            mainWindow.ApplyBlurEffect(true);

            // Only Error and Warning pass displaySupportEmailId on; for example Error with true
            // gives an OK-only box with the error icon and the e-mail line shown.
            switch (type)
            {
                case MessageBoxType.ConfirmationWithYesNo:
                    return Show(caption, msg, MessageBoxButton.YesNo, MessageBoxImage.Question, false);
                case MessageBoxType.ConfirmationWithYesNoCancel:
                    return Show(caption, msg, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, false);
                case MessageBoxType.Information:
                    return Show(caption, msg, MessageBoxButton.OK, MessageBoxImage.Information, false);
                case MessageBoxType.Error:
                    return Show(caption, msg, MessageBoxButton.OK, MessageBoxImage.Error, displaySupportEmailId);
                case MessageBoxType.Warning:
                    return Show(caption, msg, MessageBoxButton.OK, MessageBoxImage.Warning, displaySupportEmailId);
            }
            // An unlisted type returns No without showing a dialog.
            return MessageBoxResult.No;
        }

        public static MessageBoxResult Show(string msg, MessageBoxType type, bool displaySupportEmailId)
        {
            return Show(string.Empty, msg, type, displaySupportEmailId);
        }

        public static MessageBoxResult Show(string msg, bool displaySupportEmailId = false)
        {
            return Show(string.Empty, msg, MessageBoxButton.OK, MessageBoxImage.None, displaySupportEmailId);
        }

        public static MessageBoxResult Show(string caption, string text, bool displaySupportEmailId)
        {
            return Show(caption, text, MessageBoxButton.OK, MessageBoxImage.None, displaySupportEmailId);
        }

        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, bool displaySupportEmailId)
        {
            return Show(caption, text, button, MessageBoxImage.None, displaySupportEmailId);
        }

        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, MessageBoxImage image, bool displaySupportEmailId = false)
        {
            _result = MessageBoxResult.No;
            _messageBox = new WpfMessageBox();
            _messageBox.txtMsg.Text = text;
            // SetImageOfMessageBox shows the delete warning again only for the Question image.
            _messageBox.lblDeleteWarning.Visibility = Visibility.Collapsed;


            // set visibility of buttons
            SetVisibilityOfButtons(button);

            // set image for messages
            SetImageOfMessageBox(image);

            _messageBox.txtEmail.Visibility = displaySupportEmailId == true ? Visibility.Visible : Visibility.Collapsed;

            // Blocks until Button_Click or any other close ends the dialog; _result holds the
            // answer by then.
            _messageBox.ShowDialog();

            return _result;
        }

        private static void SetVisibilityOfButtons(MessageBoxButton button)
        {
            // make all the buttons default to false
            ResetDefault();

            // Buttons are only collapsed here, the new window supplying their initial visibility.
            // YesNoCancel hides only OK and makes Yes default; an unlisted value leaves every
            // button as created and none default.
            switch (button)
            {
                case MessageBoxButton.OK:
                    _messageBox.btnCancel.Visibility = Visibility.Collapsed;
                    _messageBox.btnNo.Visibility = Visibility.Collapsed;
                    _messageBox.btnYes.Visibility = Visibility.Collapsed;
                    _messageBox.btnOk.IsDefault = true;
                    break;
                case MessageBoxButton.OKCancel:
                    _messageBox.btnNo.Visibility = Visibility.Collapsed;
                    _messageBox.btnYes.Visibility = Visibility.Collapsed;
                    _messageBox.btnOk.IsDefault = true;
                    break;
                case MessageBoxButton.YesNo:
                    _messageBox.btnOk.Visibility = Visibility.Collapsed;
                    _messageBox.btnCancel.Visibility = Visibility.Collapsed;
                    _messageBox.btnYes.IsDefault = true;
                    break;
                case MessageBoxButton.YesNoCancel:
                    _messageBox.btnOk.Visibility = Visibility.Collapsed;
                    _messageBox.btnYes.IsDefault = true;
                    break;
                default: // by default
                    break;
            }
        }

        private static void ResetDefault()
        {
            _messageBox.btnCancel.IsDefault = false;
            _messageBox.btnNo.IsDefault = false;
            _messageBox.btnYes.IsDefault = false;
            _messageBox.btnOk.IsDefault = false;
        }

        private static void SetImageOfMessageBox(MessageBoxImage image)
        {
            // set the margins first
            _messageBox.Margin = new Thickness(4, 10, 10, 5);
            switch (image)
            {
                    case MessageBoxImage.Warning:
                    _messageBox.SetImage("Warning.png");
                    break;

                case MessageBoxImage.Question:
                    _messageBox.SetImage("Question.png");
                    _messageBox.lblDeleteWarning.Visibility = Visibility.Visible;
                    break;

                case MessageBoxImage.Information:
                    _messageBox.SetImage("Information.png");
                    break;

                case MessageBoxImage.Error:
                    _messageBox.SetImage("Error.png");
                    break;

                    // With no icon the image is collapsed and the message gets an even 10 margin
                    // on every side.
                    default: // set the margins correctly
                        _messageBox.img.Visibility = Visibility.Collapsed;
                     
                        _messageBox.txtMsg.Margin = new Thickness(10, 10, 10, 10);
                        break;

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than the four buttons yields None.
            if (sender == btnOk)
            {
                _result = MessageBoxResult.OK;
            }
            else if (sender == btnYes)
            {
                _result = MessageBoxResult.Yes;
            }
            else if (sender == btnNo)
            {
                _result = MessageBoxResult.No;
            }
            else if (sender == btnCancel)
            {
                _result = MessageBoxResult.Cancel;
            }
            else
            {
                _result = MessageBoxResult.None;
            }

            _messageBox.Close();
            // Clearing the static field ends this box's shared state before Show returns.
            _messageBox = null;
        }

        private void SetImage(string imageName)
        {
            // The path is relative and built from the file name, e.g. Warning.png becomes
            // ..\Images\Warning.png.
            var uri = new Uri($"..\\Images\\{imageName}", UriKind.RelativeOrAbsolute);
            img.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
        }
    }
}
