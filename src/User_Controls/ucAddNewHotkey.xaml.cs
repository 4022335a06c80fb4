/*
 * Lets the user record a hotkey for an equation by pressing keys in a text box. The control
 * creates its own EquationViewModel, turns each key press into text such as "Ctrl+Shift+K", and
 * stores it on the selected equation. Once loaded, it points the view model's OnSaveSuccess at
 * CancelRequested, so a successful save closes the control the same way Cancel does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using SmartText.ViewModels;

namespace SmartText.User_Controls
{
    public partial class ucAddNewHotkey : UserControl
    {
        public event Action CancelRequested;
        public ucAddNewHotkey()
        {
            InitializeComponent();
            this.DataContext = new EquationViewModel();
        }

        /// <summary>
        /// Modifiers are read from Keyboard.Modifiers, not from the pressed key. They are written
        /// in a fixed order (Ctrl, Shift, Alt) and followed by the key. Pressing K while holding
        /// Ctrl and Shift gives "Ctrl+Shift+K". Pressing Ctrl alone gives just "Ctrl", because the
        /// modifier keys themselves are not added again.
        /// </summary>
        private string GetFormattedHotkey(KeyEventArgs e)
        {
            var modifiers = Keyboard.Modifiers;
            // While Alt is held, WPF reports Key.System, and the real key is in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            var combo = new List<string>();

            if (modifiers.HasFlag(ModifierKeys.Control) && !combo.Contains("Ctrl"))
                combo.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Shift) && !combo.Contains("Shift"))
                combo.Add("Shift");
            if (modifiers.HasFlag(ModifierKeys.Alt) && !combo.Contains("Alt"))
                combo.Add("Alt");

            // Add the actual key
            if (key != Key.LeftCtrl && key != Key.RightCtrl &&
                key != Key.LeftShift && key != Key.RightShift &&
                key != Key.LeftAlt && key != Key.RightAlt)
            {
                var keyStr = key.ToString();
                if (!combo.Contains(keyStr))
                    combo.Add(keyStr);
            }

            return string.Join("+", combo);
        }

        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            CancelRequested?.Invoke();
        }

        private void OnHotkeyTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is EquationViewModel vm)
            {
                string hotkey = GetFormattedHotkey(e);
                vm.SelectedEquation.Hotkey = hotkey;
                // Raises a change for the whole selection so that bindings on its members read the
                // new Hotkey.
                vm.OnPropertyChanged(nameof(vm.SelectedEquation));
            }
            // Marks the key as handled so it is not typed into the text box.
            e.Handled = true;
        }

        private void TextBox_OnlyLetters(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed input that is not made only of ASCII letters. For example, "a"
            // passes, while "1" or "é" is rejected.
            e.Handled = !Regex.IsMatch(e.Text, "^[a-zA-Z]+$");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is EquationViewModel vm)
            {
                vm.OnSaveSuccess = () => CancelRequested?.Invoke();
            }
        }

    }
}
