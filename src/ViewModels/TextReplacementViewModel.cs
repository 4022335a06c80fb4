/*
 * Backs the text replacement editor with a draft model, validation and database storage. The
 * Phrase and Shortcut setters write through into SelectedTextReplacement and also drive
 * IsValidShortcut and the IDataErrorInfo messages. The save and delete commands each open a new
 * AppDbContext, apply the change and then reload TextReplacements. A successful save also calls
 * OnSaveSuccess so the hosting view can close.
 */
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using SmartText.Common;
using SmartText.DB;
using SmartText.Models;
using SmartText.Views;
using System.Collections.ObjectModel;
using System.Windows;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SmartText.ViewModels
{
    public class TextReplacementViewModel : BaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Set by the hosting control. It is called only after a save commits, never after a
        /// validation stop or an error.
        /// </summary>
        public Action? OnSaveSuccess { get; set; }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private TextReplacementModel _selectedTextReplacement;
        public TextReplacementModel SelectedTextReplacement
        {
            get => _selectedTextReplacement;
            set
            {
                _selectedTextReplacement = value;
                OnPropertyChanged(nameof(SelectedTextReplacement));
            }
        }

        private string _phrase;
        public string Phrase
        {
            get => _phrase;
            set
            {
                _phrase = value;
                OnPropertyChanged(nameof(Phrase));
                OnPropertyChanged(nameof(IsValidShortcut));
                // Requires SelectedTextReplacement to be non-null. The constructor assigns one
                // before any setter can run.
                SelectedTextReplacement.Phrase = value;
            }
        }

        private string _shortcut;
        public string Shortcut
        {
            get => _shortcut;
            set
            {
                _shortcut = value;
                OnPropertyChanged(nameof(Shortcut));
                // The validation result is cached here, so IsValidShortcut stays false until
                // Shortcut has been set at least once.
                ValidateShortcut();
                OnPropertyChanged(nameof(IsValidShortcut));
                SelectedTextReplacement.Shortcut = value;
            }
        }

        private bool _isValidShortcut;
        private void ValidateShortcut()
        {
            // Requires a leading slash followed by one or more ASCII letters or digits. For
            // example, "/sig" and "/a1" pass, while "sig", "/" and "/my sig" fail.
            _isValidShortcut = Regex.IsMatch(_shortcut ?? "", @"^/[a-zA-Z0-9]+$");
        }

        /// <summary>
        /// The Phrase setter also raises a change for this property, because the result depends on
        /// both values.
        /// </summary>
        public bool IsValidShortcut => _isValidShortcut && !string.IsNullOrWhiteSpace(Phrase);
        public string this[string columnName]
        {
            get
            {
                // Returning null means the value is valid. The blank check comes first, so an
                // empty shortcut gets the empty message rather than the format message.
                if (columnName == nameof(Shortcut))
                {
                    if (string.IsNullOrWhiteSpace(Shortcut))
                        return "Shortcut cannot be empty";

                    if (!Regex.IsMatch(Shortcut, @"^/[a-zA-Z0-9]+$"))
                        return "Must start with '/' and contain only letters and numbers";
                }
                if (columnName == nameof(Phrase))
                {
                    if (string.IsNullOrWhiteSpace(Phrase))
                        return "Phrase cannot be empty";
                }

                return null;
            }
        }
        public string Error => null;
        public ICommand SaveTextReplacementCommand { get; }
        public ICommand DeleteTextReplacementCommand { get; }

        public ObservableCollection<TextReplacementModel> TextReplacements { get; set; } = new ObservableCollection<TextReplacementModel>();

        public TextReplacementViewModel()
        {
            SelectedTextReplacement = new TextReplacementModel();
            SaveTextReplacementCommand = new RelayCommand(SaveTextReplacement);
            DeleteTextReplacementCommand = new RelayCommand(DeleteTextReplacement);
            // Starts an async load without waiting for it, so the list may still be empty when the
            // constructor returns.
            LoadTextReplacements();
        }

        private void SaveTextReplacement()
        {
            try
            {
                // Only a null model or exactly empty strings stop here. A null or whitespace
                // phrase or shortcut goes on to the database.
                if (SelectedTextReplacement == null || SelectedTextReplacement.Phrase == "" || SelectedTextReplacement.Shortcut == "")
                {
                    Logger.Warn("Invalid equation attempted to save.");
                    return;
                }

                using var db = new AppDbContext();

                // Both duplicate checks skip the record's own Id. For example, re-saving record 3
                // with its own phrase passes, while a different record that already uses the
                // phrase blocks the save.
                bool phraseExists = db.TextReplacements.Any(tr => tr.Phrase == SelectedTextReplacement.Phrase && tr.Id != SelectedTextReplacement.Id);

                if (phraseExists)
                {
                    Logger.Warn($"A text replacement with the phrase '{SelectedTextReplacement.Phrase}' already exists.");
                    AppCommon.ShowMessage($"A text replacement with the phrase '{SelectedTextReplacement.Phrase}' already exists.", Views.MessageBoxImage.Error, false);
                    return;
                }

                bool shortcutExists = db.TextReplacements.Any(tr => tr.Shortcut == SelectedTextReplacement.Shortcut && tr.Id != SelectedTextReplacement.Id);

                if (shortcutExists)
                {
                    Logger.Warn($"The shortcut '{SelectedTextReplacement.Shortcut}' is already assigned to another text replacement.");
                    WpfMessageBox.Show($"The shortcut '{SelectedTextReplacement.Shortcut}' is already assigned to another text replacement.", false);
                    return;
                }

                // If a row with this Id exists, it is updated field by field and UpdatedOn is set.
                // If none exists, the draft object itself is added to this context.
                var existing = db.TextReplacements.FirstOrDefault(t => t.Id == SelectedTextReplacement.Id);

                if (existing != null)
                {
                    existing.Phrase = SelectedTextReplacement.Phrase;
                    existing.ReplacementText = SelectedTextReplacement.ReplacementText;
                    existing.Shortcut = SelectedTextReplacement.Shortcut;
                    existing.UpdatedOn = DateTime.Now;
                }
                else
                {
                    db.TextReplacements.Add(SelectedTextReplacement);
                }

                db.SaveChanges();

                // The reload runs asynchronously, so the success message and OnSaveSuccess may
                // happen before the list is refreshed.
                LoadTextReplacements();
                Logger.Info("Text replacement saved successfully.");
                WpfMessageBox.Show("Text replacement saved successfully.", false);
                OnSaveSuccess?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving text replacement.");
                // Any failure, including one from SaveChanges, is logged and shown to the user,
                // and OnSaveSuccess is not called.
                AppCommon.ShowMessage("The text replacement could not be saved: " + ex.Message, Views.MessageBoxImage.Error);
            }
        }

        private void DeleteTextReplacement()
        {
            if (SelectedTextReplacement == null)
                return;

            using var db = new AppDbContext();
            // Deletes by Id through a new context. If no row matches, nothing is removed, but the
            // list is still reloaded.
            var existing = db.TextReplacements.FirstOrDefault(t => t.Id == SelectedTextReplacement.Id);

            if (existing != null)
            {
                db.TextReplacements.Remove(existing);
                db.SaveChanges();
            }

            LoadTextReplacements();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it, and its exceptions are only logged
        /// here.
        /// </summary>
        private async void LoadTextReplacements()
        {
            try
            {
                // The using block spans the await, so the context is disposed only after the query
                // finishes.
                using var db = new AppDbContext();
                // The query runs on a thread-pool thread so the UI is not blocked while it runs.
                var replacementsFromDb = await Task.Run(() => db.TextReplacements.ToList());
                // The changes are sent to the UI thread, where a bound ObservableCollection must
                // be changed. Clearing and then adding replaces the whole list.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TextReplacements.Clear();
                    foreach (var t in replacementsFromDb)
                    {
                        TextReplacements.Add(t);
                    }
                });
                Logger.Info("Text replacements loaded successfully.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error loading text replacements.");
            }
        }
    }
}
