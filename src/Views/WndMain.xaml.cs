/*
 * Main window of a text-expansion tool that acts on whatever control has focus in another
 * application. When the window loads, it registers global hotkeys from the database: one stored
 * global hotkey plus each equation's own hotkey. When a hotkey fires, OnHotkeyPressed looks the
 * combination up again. The global one runs every text replacement by simulated select-all, copy
 * and paste keystrokes through the clipboard, and an equation hotkey puts the solved result on the
 * clipboard. The rest of the window swaps add and edit user controls into tabs, records and saves
 * the global hotkey, and enables or disables tabs by registration state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SmartText.Common;
using SmartText.DB;
using SmartText.Helper;
using SmartText.Models;
using SmartText.User_Controls;
using SmartText.ViewModels;
using SmartText.Views;


namespace SmartText.Views
{
    /// <summary>
    /// Interaction logic for WndMain.xaml
    /// </summary>
    public partial class WndMain : Window
    {
        /// <summary>
        /// Separate view model for the update tab, kept in a field because it is bound to
        /// tbAppUpdate rather than to the window's DataContext.
        /// </summary>
        AppUpdateViewModel avm = new AppUpdateViewModel();
        public WndMain()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();

            if (DataContext is MainWindowViewModel vm)
            {
                // The view model raises edit requests through these delegates, so the tab content
                // swapping stays in the window that owns the tab controls.
                vm.OpenEditTextReplacement = EditTextReplacement;
                vm.OpenEditEquation = EditEquation;
            }

            tbAppUpdate.DataContext = avm;
            Loaded += MainWindow_Loaded;
            Closed += MainWindow_Closed;
        }

        /// <summary>
        /// Hotkeys are registered before listening starts and the handler is attached last, so the
        /// first event already sees the full registration.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAllData();
            RegisterAllHotkeys();
            HotkeyManager.ListenForHotkeys(this);
            HotkeyManager.HotkeyPressed += OnHotkeyPressed;
        }

        /// <summary>
        /// The global hotkey runs every text replacement; an equation's hotkey runs that equation.
        /// </summary>
        private void OnHotkeyPressed(string pressedHotkey)
        {
            using var db = new AppDbContext();
            // Only the first Hotkey row counts as the global hotkey, and its stored text must
            // match the pressed combination exactly. All replacements are read into a list first,
            // and each one then runs its own copy-and-paste cycle, so N replacements mean N cycles
            // on the focused control.
            if (db.Hotkey.FirstOrDefault()?.Hotkey == pressedHotkey)
            {
                foreach (var textReplacement in db.TextReplacements.ToList())
                    ExecuteTextReplacement(textReplacement);
            }
            // Checked independently of the global hotkey, so a combination stored both as the
            // global hotkey and on an equation triggers both actions. Several equations sharing
            // one hotkey all run in order.
            foreach (var equation in db.Equations.Where(e => e.Hotkey == pressedHotkey).ToList())
                ExecuteEquation(equation);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Releases the system-wide registrations so the combinations become free for other
            // applications again.
            HotkeyManager.UnregisterHotkeys(this);
        }

        private void LoadAllData()
        {
            using var db = new AppDbContext();
            db.Equations.ToList();
            db.TextReplacements.ToList();
        }

        /// <summary>
        /// Equations with a null or empty hotkey are skipped, as is a missing or blank global
        /// hotkey. Each registration passes its model along with the combination. Any failure is
        /// reported in a message box instead of being thrown, so the window still finishes loading
        /// without the remaining hotkeys.
        /// </summary>
        private void RegisterAllHotkeys()
        {
            try
            {
                using var db = new AppDbContext();
                var hotkey = db.Hotkey.FirstOrDefault();
                if (hotkey != null && !string.IsNullOrEmpty(hotkey.Hotkey))
                {
                    HotkeyManager.RegisterHotkey(this, hotkey.Hotkey, hotkey);
                }
                foreach (var equation in db.Equations.Where(e => !string.IsNullOrEmpty(e.Hotkey)).ToList())
                {
                    HotkeyManager.RegisterHotkey(this, equation.Hotkey, equation);
                }
            }
            catch (Exception ex)
            {
                AppCommon.ShowMessage("The hotkeys could not be registered: " + ex.Message, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The result is only placed on the clipboard, not typed into the focused control, so the
        /// user pastes it. A parse or solve error shows a message box and leaves the clipboard
        /// unchanged.
        /// </summary>
        private void ExecuteEquation(EquationModel equation)
        {
            try
            {
                ClipboardHelper.SetClipboardText(EquationSolver.Solve(equation.Equation));
            }
            catch (Exception ex) { MessageBox.Show("Error during equation: " + ex.Message); }
        }

        private void ExecuteTextReplacement(TextReplacementModel textReplacement)
        {
            HandleNameReplacement(textReplacement.Phrase, textReplacement.Shortcut);
        }

        /// <summary>
        /// Works on the whole text of the focused control, not just a selection. string.Replace
        /// swaps every occurrence of the shortcut, case-sensitively. For example, with shortcut
        /// "brb" and phrase "be right back", "ok brb" becomes "ok be right back". The paste runs
        /// only when the text actually changed, so a control without the shortcut is never
        /// select-all-overwritten. An empty capture also skips the paste.
        /// </summary>
        private void HandleNameReplacement(string phrase, string shortcode)
        {
            try
            {
                string selectedText = GetFocusedControlText();
                if (!string.IsNullOrEmpty(selectedText))
                {
                    string updatedText = selectedText.Replace(shortcode, phrase);
                    if (!selectedText.Equals(updatedText))
                    {
                        ReplaceFocusedControlText(updatedText);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during text replacement: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the text in the focused control with the provided updatedText
        /// by first copying it to the clipboard and then pasting it into the control.
        /// </summary>
        private void ReplaceFocusedControlText(string updatedText)
        {
            // Unlike the capture step, this leaves the clipboard holding updatedText afterwards;
            // the user's previous clipboard text is not put back. Errors are only written to the
            // console.
            try
            {
                Clipboard.SetText(updatedText);
                Console.WriteLine("New text has been set to the clipboard.");

                // Select-all before paste makes the paste replace the entire content instead of
                // inserting at the caret. Each pause gives the target process time to handle the
                // keystroke before the next one arrives.
                System.Windows.Forms.SendKeys.SendWait("^a");
                Thread.Sleep(100);
                System.Windows.Forms.SendKeys.SendWait("^v");
                Thread.Sleep(100);

                Console.WriteLine("Text successfully replaced in the Outlook email body.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error replacing Outlook email body text: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses Ctrl+A/C to capture text from the currently focused control.
        /// Restores the clipboard to its original text before returning.
        /// </summary>
        private string GetFocusedControlText()
        {
            // Save current clipboard
            string originalClipboardText = Clipboard.GetText();

            // Emptied first, so a copy that has not finished yet reads as empty, never as the old text
            Clipboard.Clear();

            // Simulate CTRL+A & CTRL+C on the focused control
            System.Windows.Forms.SendKeys.SendWait("^a");
            System.Windows.Forms.SendKeys.SendWait("^c");
            // The other process copies on its own time: give it the same pause as the paste.
            Thread.Sleep(100);

            // Grab the text from the clipboard
            string selectedText = Clipboard.GetText();

            // Restore original clipboard
            Clipboard.SetText(originalClipboardText);

            // May be empty if the control has no text or did not copy within the 100 ms pause; the
            // caller treats empty as nothing to replace.
            return selectedText;
        }

        /// <summary>
        /// A null selection does nothing. The form gets a new EquationModel with the selected
        /// values copied in, so the form edits its own object rather than the item shown in the
        /// list. The tab's current content is captured first so that it can be put back afterwards.
        /// </summary>
        private void EditEquation(EquationModel? selectedItem)
        {
            if (selectedItem == null) return;

            // Save the current Tab content
            var previousContent = tbProfiles.Content;

            var updateEquation = new ucAddNewHotkey
            {
                DataContext = new EquationViewModel
                {
                    SelectedEquation = new EquationModel()
                    {
                        Id = selectedItem.Id,
                        Equation = selectedItem.Equation,
                        Name = selectedItem.Name,
                        Hotkey= selectedItem.Hotkey
                    }
                }
            };

            // Restores the captured tab content and reloads the main view model, so the list
            // reflects whatever the form saved before it was closed.
            updateEquation.CancelRequested += () =>
            {
                tbProfiles.Content = previousContent;
                if (DataContext is MainWindowViewModel mainViewModel)
                {
                    mainViewModel.LoadData();
                }
            };

            tbProfiles.Content = updateEquation;
        }

        /// <summary>
        /// Same swap-and-restore pattern as EditEquation, on the text replacement tab. Phrase and
        /// Shortcut are set both on the view model and on its copied SelectedTextReplacement.
        /// </summary>
        private void EditTextReplacement(TextReplacementModel? selectedItem)
        {
            if (selectedItem == null) return;

            // Save the current Tab content
            var previousContent = tbtxtReplacement.Content;

            var updateTextReplacement = new ucTextReplacement
            {
                DataContext = new TextReplacementViewModel
                {
                    Phrase = selectedItem.Phrase,
                    Shortcut = selectedItem.Shortcut,
                    SelectedTextReplacement = new TextReplacementModel()
                    {
                        Id = selectedItem.Id,
                        Phrase = selectedItem.Phrase,
                        Shortcut = selectedItem.Shortcut,
                        Hotkey = selectedItem.Hotkey
                    }
                }
            };

            updateTextReplacement.CancelRequested += () =>
            {
                tbtxtReplacement.Content = previousContent;
                if (DataContext is MainWindowViewModel mainViewModel)
                {
                    mainViewModel.LoadData();
                }
            };

            tbtxtReplacement.Content = updateTextReplacement;
        }

        /// <summary>
        /// Does nothing until the app is registered. Recognised codes select their tab. "updt", ""
        /// and any unknown code leave the current selection as it is, but the window is still
        /// restored, shown in the taskbar and unblurred. Exceptions are swallowed.
        /// </summary>
        public void ActivateTab(string tab, int selectedItem = 0)
        {
            try
            {
                if (!AppCommon.IsAppRegistered)
                    return;

                this.WindowState = WindowState.Normal;

                switch (tab)
                {
                    case "prfl":
                        tbProfiles.IsSelected = true;
                        break;
                    case "stng":
                        tbSettings.IsSelected = true;
                        break;
                    case "abt":
                        tbAbout.IsSelected = true;
                        break;
                    case "updt":
                        break;
                    case "":
                        break;
                }

                this.ShowInTaskbar = true;
                this.Show();

                ApplyBlurEffect(false);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A radius-3 blur marks the main window as behind an open child window; passing false
        /// removes the effect. Opacity is reset to 1 either way.
        /// </summary>
        public void ApplyBlurEffect(bool isChildOpen)
        {
            Effect = isChildOpen ? new System.Windows.Media.Effects.BlurEffect { Radius = 3 } : null;
            Opacity = 1;
            UpdateLayout();
            InvalidateVisual();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void TabItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            
        }

        private void TabItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
           
        }

        private void btnSetDefault_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void HotkeyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            
        }
         
        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void TabItemAbout_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void TabItemAppUpdate_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Puts a blank add form into the profiles tab; cancelling restores the previous content
        /// and reloads the lists.
        /// </summary>
        private void btnSave_Click_1(object sender, RoutedEventArgs e)
        {
            var previousContent = tbProfiles.Content;

            var addNewHotkey = new ucAddNewHotkey();

            addNewHotkey.CancelRequested += () =>
            {
                tbProfiles.Content = previousContent;
                if (DataContext is MainWindowViewModel mainViewModel)
                {
                    mainViewModel.LoadData();
                }
            };

            tbProfiles.Content = addNewHotkey;
        }

        /// <summary>
        /// After the Closing handlers run, the dispatcher is shut down and the process exits with
        /// code 0, whatever the handlers set on e.Cancel.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            Application.Current.Dispatcher.InvokeShutdown();
            Environment.Exit(0);
        }

        /// <summary>
        /// Add-form counterpart of btnSave_Click_1 for the text replacement tab.
        /// </summary>
        private void btnSave1_Click(object sender, RoutedEventArgs e)
        {
            var previousContent = tbtxtReplacement.Content;

            var addNewTextReplacement = new ucTextReplacement();

            addNewTextReplacement.CancelRequested += () =>
            {
                tbtxtReplacement.Content = previousContent;
                if (DataContext is MainWindowViewModel mainViewModel)
                {
                    mainViewModel.LoadData();
                }
            };

            tbtxtReplacement.Content = addNewTextReplacement;
        }

        // Update the hotkey when keys are pressed.
        private void OnHotkeyTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
                // The text box keeps its last accepted value while a longer combination is
                // pressed.
                string formattedHotkey = GetFormattedHotkey(e);
            // The text box is not updated for combinations over 12 characters. "Ctrl+Shift+A" (12)
            // is shown, while "Ctrl+Alt+Delete" (15) is not.
            if (formattedHotkey.Length > 12)
                return;

            txthotkey.Text = formattedHotkey;
          
        }

        /// <summary>
        /// With Alt held, WPF reports Key.System and puts the real key in SystemKey. For example,
        /// Alt+F arrives as Key.System with SystemKey F and becomes "Alt+F".
        /// </summary>
        private string GetFormattedHotkey(System.Windows.Input.KeyEventArgs e)
        {
            ModifierKeys modifiers = Keyboard.Modifiers;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            List<string> currentKeys = new List<string>();

            // The modifiers held now are added in the order Ctrl, Shift, Alt. Ctrl then K gives
            // "Ctrl+K".
            if ((modifiers & ModifierKeys.Control) == ModifierKeys.Control && !currentKeys.Contains("Ctrl"))
                currentKeys.Add("Ctrl");
            if ((modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && !currentKeys.Contains("Shift"))
                currentKeys.Add("Shift");
            if ((modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && !currentKeys.Contains("Alt"))
                currentKeys.Add("Alt");

            // A modifier key pressed on its own adds nothing here, so pressing only Ctrl yields
            // "Ctrl". Other keys use their enum name, such as "D1" for the top-row 1.
            if (key != Key.LeftAlt && key != Key.RightAlt &&
                key != Key.LeftCtrl && key != Key.RightCtrl &&
                key != Key.LeftShift && key != Key.RightShift)
            {
                var keyStr = key.ToString();
                if (!currentKeys.Contains(keyStr))
                    currentKeys.Add(keyStr);
            }

            return string.Join("+", currentKeys);
        }

        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            txthotkey.Clear();
        }
        /// <summary>
        /// Not read or written by the methods in this class.
        /// </summary>
        private HotkeysModel HotkeysModel { get; set; }
        /// <summary>
        /// Saves the text box value as the single global hotkey.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txthotkey.Text))
                    return;

   
                // These are the keystrokes the replacement itself sends to the focused control.
                // The check is exact and case-sensitive after trimming, while the saved value is
                // the untrimmed text.
                HashSet<string> restrictedHotkeys = new()
        {
            "Ctrl+A",
            "Ctrl+C",
            "Ctrl+V"
        };

                if (restrictedHotkeys.Contains(txthotkey.Text.Trim()))
                {
                    WpfMessageBox.Show("This hotkey is not allowed. Please choose a different hotkey.", false);
                    return;
                }

                using var db = new AppDbContext();

                // The table is treated as holding one row: the first row is updated, or a row is
                // inserted when the table is empty.
                var hotkey = db.Hotkey.FirstOrDefault();
                if (hotkey != null)
                {
                    hotkey.Hotkey = txthotkey.Text;
                    hotkey.UpdatedOn = DateTime.Now;
                }
                else
                {
                    var hotkeysModel = new HotkeysModel()
                    {
                        Hotkey = txthotkey.Text,
                        UpdatedOn = DateTime.Now
                    };
                    db.Hotkey.Add(hotkeysModel);
                }
                db.SaveChanges();

                // All registrations are dropped and rebuilt from the database, so the old global
                // combination stops firing and the new one takes effect without a restart.
                HotkeyManager.UnregisterHotkeys(this);
                RegisterAllHotkeys(); // The global hotkey and every equation hotkey

                WpfMessageBox.Show($"Hotkey '{txthotkey.Text}' saved successfully.", false);
            }
            catch (Exception ex)
            {
                AppCommon.ShowMessage("The hotkey could not be saved: " + ex.Message, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the stored global hotkey, or an empty box when none is saved. Database errors are
        /// ignored, leaving the box as it was.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using var db = new AppDbContext();
              

                var hotkeysModel = db.Hotkey.FirstOrDefault();
                txthotkey.Text = hotkeysModel?.Hotkey ?? String.Empty;


            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// ShowDialog blocks this handler until the product key window closes.
        /// </summary>
        private void btnkey_Click(object sender, RoutedEventArgs e)
        {
            var enterKeyWindow = new WndEnterProductKey
            {
                Owner = this // Ensures it's shown modally on top of this window
            };

            // Show as modal dialog
            enterKeyWindow.ShowDialog();
        }

        /// <summary>
        /// Disables every feature tab and selects the activation tab, leaving product activation as
        /// the only usable part of the window.
        /// </summary>
        internal void ActivateExpiryWindow()
        {
            tbtxtReplacement.IsEnabled = false;
            tbProfiles.IsEnabled = false;
            tbAbout.IsEnabled = false;
            tbSettings.IsEnabled = false;
            tbProfiles.IsEnabled = false;
            tbAppActivation.IsSelected = true;
            tbAppUpdate.IsEnabled = false;
        }
    }
}
