/*
 * Hosts the text replacement editor, with its own TextReplacementViewModel as DataContext. Key
 * presses in the hotkey box are turned into text such as "Ctrl+Alt+T" and written to the selected
 * replacement. Once the control is loaded, the view model's OnSaveSuccess raises CancelRequested,
 * so a successful save closes the control just as Cancel does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartText.ViewModels;

namespace SmartText.User_Controls
{
    public partial class ucTextReplacement : UserControl
    {
        public event Action CancelRequested;
        public ucTextReplacement()
        {
            InitializeComponent();
            this.DataContext = new TextReplacementViewModel();
        }

        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            CancelRequested?.Invoke();
        }

        private void OnHotkeyTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is TextReplacementViewModel vm)
            {
                string hotkey = GetFormattedHotkey(e);
                // Nothing is stored while no replacement is selected, but the key is still marked
                // handled below.
                if (vm.SelectedTextReplacement != null)
                {
                    vm.SelectedTextReplacement.Hotkey = hotkey;
                    // Raises a change for the whole selection so that bindings on its members read
                    // the new Hotkey.
                    vm.OnPropertyChanged(nameof(vm.SelectedTextReplacement));
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Uses the same format as the equation control: held modifiers in the order Ctrl, Shift,
        /// Alt, then the key. For example, Alt+F4 arrives as Key.System and becomes "Alt+F4".
        /// Pressing a modifier alone gives just its name.
        /// </summary>
        private string GetFormattedHotkey(KeyEventArgs e)
        {
            var modifiers = Keyboard.Modifiers;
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

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is TextReplacementViewModel vm)
            {
                // Assigned on Loaded, after the constructor has created the view model. Any
                // earlier handler is replaced, not chained.
                vm.OnSaveSuccess = () => CancelRequested?.Invoke();
            }
        }
    }
}
