/*
 * A dialog that defaults its data context to a new SignInViewModel. When it closes after a
 * trial-start email was sent successfully, it cancels that view model's token source if it has not
 * already been cancelled.
 */
using System;
using System.Windows;
using SmartText.ViewModels;
using static SmartText.ViewModels.RegisterViewModel;

namespace SmartText.Views
{
    /// <summary>
    /// Interaction logic for EmailSentMessageBox.xaml
    /// </summary>
    public partial class EmailSentMessageBox : Window
    {
        public EmailSentMessageBox()
        {
            InitializeComponent();
            this.Closed += EmailSentMessageBox_Closed;
            var signInViewModel = new SignInViewModel();
            // A SignInViewModel already set from XAML is kept, and the new instance is dropped.
            if (this.DataContext == null || this.DataContext is not SignInViewModel)
            {
                this.DataContext = signInViewModel;
            }
        }
        private void EmailSentMessageBox_Closed(object sender, EventArgs e)
        {
            // A direct cast, so it throws InvalidCastException if the DataContext was later
            // replaced with another type.
            var viewModel = (SmartText.ViewModels.RegisterViewModel.SignInViewModel)this.DataContext;
            if (!viewModel.cancellationTokenSource.IsCancellationRequested && viewModel.IsEmailForTrialStartSentSuccess)
            {
                viewModel.cancellationTokenSource.Cancel();
            }
        }
    }
}
