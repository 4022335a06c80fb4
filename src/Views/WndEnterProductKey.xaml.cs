/*
 * A product-key entry window bound to a new RegisterViewModel and hidden from the taskbar. It
 * keeps focus on the key box, clears it on every visibility change, and moves the caret to the end
 * after each edit. Because the window is a singleton, the same instance is reused each time it is
 * shown.
 */
using System.Windows;
using System.Windows.Controls;
using SmartText.ViewModels;

namespace SmartText.Views
{
    /// <summary>
    /// Interaction logic for WndEnterProductKey.xaml
    /// </summary>
    public partial class WndEnterProductKey : Window
    {
        public WndEnterProductKey()
        {
            InitializeComponent();
            var registerViewModel = new RegisterViewModel();
            this.ShowInTaskbar = false;
            this.DataContext = registerViewModel;

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtProductKey.Focus();
        }
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            txtProductKey.Focus();
            // Runs on both hide and show, so a reopened window never shows a previously typed key.
            txtProductKey.Clear(); 
        }
        private void txtProductKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the caret after the last character so typing or pasting appends to the text.
            txtProductKey.CaretIndex = txtProductKey.Text.Length;
        }
    }
}
