/*
 * Shows a sign-in options window over a RegisterViewModel, installed as DataContext only when none
 * is set. The view model's PropertyChanged is hooked on Loaded, and the window closes once
 * registration succeeds with a true view model DialogResult; closing without a true window
 * DialogResult shuts the whole application down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SmartText.User_Controls;
using SmartText.ViewModels;
using static SmartText.ViewModels.RegisterViewModel;

namespace SmartText.Views
{
    /// <summary>
    /// Interaction logic for WndSignInOptions.xaml
    /// </summary>
    public partial class WndSignInOptions : Window
    {
        public WndSignInOptions()
        {
            InitializeComponent();

            RegisterViewModel viewModel = new RegisterViewModel();
            if (DataContext == null || !(DataContext is RegisterViewModel))
            {
                DataContext = viewModel;
            }

            // Subscribe to ViewModel changes
            Loaded += WndSignInOptions_Loaded;
        }
        private void WndSignInOptions_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribe to ViewModel changes
            var viewModel = DataContext as RegisterViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check if the IsRegisterSuccess property was updated
            if (e.PropertyName == "IsRegisterSuccess")
            {
                var viewModel = sender as RegisterViewModel;
                // This DialogResult belongs to the view model, not the window; false leaves the
                // window open.
                if (viewModel != null && viewModel.DialogResult)
                {
                    Close();
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A window DialogResult that is false or never set ends the application; only true
            // lets the program continue.
            if (DialogResult == false || DialogResult == null)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
