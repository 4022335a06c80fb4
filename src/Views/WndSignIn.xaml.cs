/*
 * Drives a sign-in window whose tab order, focus and closing follow flags raised by a
 * SignInViewModel. The constructor installs that view model as DataContext when none is set and
 * listens to its PropertyChanged. The handler restarts the program on registration success,
 * applies tab order on request, closes once a trial e-mail is sent and clears the password boxes.
 * A masked PasswordBox and a plain TextBox are kept in step by their change handlers, swapped by
 * the toggle, and both feed the view model's SecureString.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using SmartText.Common;
using SmartText.User_Controls;
using SmartText.ViewModels;
using static SmartText.ViewModels.RegisterViewModel;
using TextBox = System.Windows.Controls.TextBox;

namespace SmartText.Views
{
    /// <summary>
    /// Interaction logic for WndSignIn.xaml
    /// </summary>
    public partial class WndSignIn : Window
    {
        public WndSignIn()
        {
            InitializeComponent();

            SignInViewModel viewModel = new SignInViewModel();
            if (DataContext == null || !(DataContext is SignInViewModel))
            {
                DataContext = viewModel;
            }

            // Subscribe to ViewModel changes
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Loaded += WndSignIn_Loaded;
        }

        private void WndSignIn_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = sender as SignInViewModel;

            if (viewModel != null)
            {
                // On registration success a new copy of the running executable is started from its
                // main module path and this application shuts down, so the program restarts.
                if (e.PropertyName == "IsRegisterSuccess")
                {
                    System.Diagnostics.Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                    Application.Current.Shutdown();
                }

                // Tab order and first focus depend on WndType. Any other kind of window leaves the
                // order unchanged.
                if (e.PropertyName == "IsApplyTabIndexSetting" && viewModel.IsApplyTabIndexSetting)
                {
                    // Each case numbers only the controls it uses, starting at 0, and focuses the
                    // index-0 control; for example a product key window gives tbProductKey 0,
                    // tbEmail 1, btnActivateApp 2 and puts the caret in tbProductKey.
                    switch (viewModel.WndType)
                    {
                        case Constants.ACTIVATE_BY_PRODUCTKEY_WND:
                            this.tbProductKey.TabIndex = 0;
                            this.tbEmail.TabIndex = 1;
                            this.btnActivateApp.TabIndex = 2;
                            this.tbProductKey.Focus();
                            break;

                        case Constants.ACTIVATE_BY_LOGIN_WND:
                            // In the login window, a visible e-mail box means e-mail and
                            // password entry; otherwise the user picks from the product key list.
                            // The password tab slot goes to whichever password box is showing.
                            if (this.tbEmail.Visibility == Visibility.Visible)
                            {
                                this.tbEmail.TabIndex = 0;
                                if (this.passwordBox.Visibility == Visibility.Visible)
                                {
                                    this.passwordBox.TabIndex = 1;
                                }
                                else
                                {
                                    this.passwordBoxPlaintText.TabIndex = 1;
                                }
                                this.btnActivateApp.TabIndex = 2;
                                this.tbEmail.Focus();
                            }
                            else
                            {
                                this.cbxProductKeys.TabIndex = 0;
                                this.btnActivateApp.TabIndex = 1;
                                this.cbxProductKeys.Focus();
                            }
                            break;
                        case Constants.ACTIVATE_START_TRAIL_WND:
                            this.tbEmail.TabIndex = 0;
                            this.btnActivateApp.TabIndex = 1;
                            this.tbEmail.Focus();
                            break;
                    }
                    // Resetting the flag consumes the request; the order is applied again only
                    // when the view model sets it to true once more.
                    viewModel.IsApplyTabIndexSetting = false;
                }

                if (e.PropertyName.Equals("IsEmailForTrialStartSentSuccess") && viewModel.IsEmailForTrialStartSentSuccess)
                {
                    // Window_Closed then sees IsEmailForTrialStartSentSuccess set and leaves the
                    // token source alone.
                    Close();
                }

                if (e.PropertyName.Equals("ClearPasswordField") && viewModel.ClearPasswordField)
                {
                    // Only the visible box is cleared; the hidden one follows through the change
                    // handlers that mirror the visible box into it.
                    if (this.passwordBox.Visibility == Visibility.Visible)
                    {
                        passwordBox.Password = string.Empty;
                    }
                    if (passwordBoxPlaintText.Visibility == Visibility.Visible)
                    {
                        passwordBoxPlaintText.Text = string.Empty;
                    }
                }
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The cast throws if DataContext is not a SignInViewModel. The view model gets a fresh
            // SecureString, filled character by character, on every change.
            SignInViewModel viewModel = (SignInViewModel)DataContext;

            SecureString tempSecurePwdString = new SecureString();
            string tempPasswordString = passwordBox.Password;
            foreach (char passwordChar in tempPasswordString)
            {
                tempSecurePwdString.AppendChar(passwordChar);
            }
            viewModel.Password = tempSecurePwdString;
            // Mirroring only while the masked box is visible stops the two handlers echoing into
            // each other; when the plain box is showing it is the source.
            if (passwordBox.Visibility == Visibility.Visible)
            {
                passwordBoxPlaintText.Text = passwordBox.Password;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SignInViewModel viewModel = (SignInViewModel)DataContext;

            // The source is cancelled only if not already cancelled and no trial e-mail was sent.
            if (!viewModel.cancellationTokenSource.IsCancellationRequested && !viewModel.IsEmailForTrialStartSentSuccess)
            {
                viewModel.cancellationTokenSource.Cancel();
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the caret at the end of the product key after every text change, programmatic
            // ones included.
            this.tbProductKey.CaretIndex = this.tbProductKey.Text.Length;
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps each control's layout slot, so toggling does not
            // reflow the window.
            if (passwordBox.Visibility == Visibility.Visible)
            {
                passwordBox.Visibility = Visibility.Hidden;
                passwordBoxPlaintText.Visibility = Visibility.Visible;
            }
            else
            {
                passwordBox.Visibility = Visibility.Visible;
                passwordBoxPlaintText.Visibility = Visibility.Hidden;
            }

        }
        private void passwordBoxPlaintText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the plain box is showing it drives the masked box, whose PasswordChanged
            // handler then updates the view model's SecureString.
            if (passwordBoxPlaintText.Visibility == Visibility.Visible)
            {
                passwordBox.Password = passwordBoxPlaintText.Text;
            }
        }

        private void PwToggleButton_Checked(object sender, RoutedEventArgs e)
        {
           
        }

        private void PwToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        public void Refresh()
        {
            // Forces a synchronous layout pass, then invalidates rendering so the window redraws.
            UpdateLayout();
            InvalidateVisual();
        }
    }
}
