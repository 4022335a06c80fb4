/*
 * Edits the stored equations and keeps their global hotkeys in line with the database. Equations
 * is refilled from a fresh AppDbContext after each save or delete, and every load registers the
 * hotkey of each listed equation again. SaveEquation and DeleteEquation act on SelectedEquation
 * and open their own context for each operation. EquationSolver evaluates an equation's text as a
 * DataTable expression.
 */
using CommunityToolkit.Mvvm.Input;
using NLog;
using SmartText.Common;
using SmartText.DB;
using SmartText.Helper;
using SmartText.Models;
using SmartText.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Data;
using System.Windows.Input;
using MessageBoxImage = SmartText.Views.MessageBoxImage;

namespace SmartText.ViewModels
{
    public class EquationViewModel : BaseViewModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private EquationModel _selectedEquation;

        /// <summary>
        /// LoadEquations clears and refills this same instance, so bound views keep their binding.
        /// </summary>
        public ObservableCollection<EquationModel> Equations { get; set; } = new ObservableCollection<EquationModel>();
        public EquationModel SelectedEquation
        {
            get => _selectedEquation;
            set
            {
                _selectedEquation = value;
                OnPropertyChanged(nameof(SelectedEquation));
            }
        }

        // Callback for successful save
        public Action OnSaveSuccess { get; set; }

        public ICommand SaveEquationCommand { get; }
        public ICommand DeleteEquationCommand { get; }

        /// <summary>
        /// A blank EquationModel gives the editor something to bind to. LoadEquations runs here, so
        /// hotkeys are registered as soon as the view model is built.
        /// </summary>
        public EquationViewModel()
        {
            SelectedEquation = new EquationModel();
            SaveEquationCommand = new RelayCommand(SaveEquation);
            DeleteEquationCommand = new RelayCommand(DeleteEquation);
            LoadEquations();
        }

        private void SaveEquation()
        {
            try
            {
                // A null or invalid equation is only logged, and the user gets no message.
                if (SelectedEquation == null || !SelectedEquation.IsValidEquation())
                {
                    Logger.Warn("Invalid equation attempted to save.");
                    return;
                }

                using (var db = new AppDbContext())
                {
                    // Check if an equation with the same name already exists
                    if (db.Equations.Any(e => e.Name == SelectedEquation.Name && e.Id != SelectedEquation.Id))
                    {
                        // The Id filter lets an equation keep its own name when edited; only
                        // another row with the same name blocks the save, and the return comes
                        // before anything is written.
                        Logger.Warn($"Equation with the name '{SelectedEquation.Name}' already exists.");
                        AppCommon.ShowMessage($"Equation with the name '{SelectedEquation.Name}' already exists.", MessageBoxImage.Error);
                        return;
                    }

                    // These are set on SelectedEquation before the branch, so a new equation added
                    // below already carries the timestamp and preview.
                    SelectedEquation.UpdatedOn = DateTime.Now;
                    SelectedEquation.SyntaxPreview = SelectedEquation.GenerateSyntax(); // Ensure Syntax Preview is updated

                    // When no stored row has this Id, the else branch adds SelectedEquation itself
                    // as a new row.
                    var existingEquation = db.Equations.FirstOrDefault(e => e.Id == SelectedEquation.Id);
                    if (existingEquation != null)
                    {
                        // A changed hotkey gives up the old one; the new one is registered below.
                        if (existingEquation.Hotkey != SelectedEquation.Hotkey) UnregisterHotkey(existingEquation);
                        // Fields are copied onto the entity the context tracks, so SaveChanges
                        // writes an update rather than an insert.
                        existingEquation.Name = SelectedEquation.Name;
                        existingEquation.Equation = SelectedEquation.Equation;
                        existingEquation.Hotkey = SelectedEquation.Hotkey;
                        existingEquation.SyntaxPreview = SelectedEquation.GenerateSyntax(); // Update Syntax Preview
                        existingEquation.UpdatedOn = DateTime.Now;
                    }
                    else
                    {
                        db.Equations.Add(SelectedEquation);
                    }

                    db.SaveChanges();
                }

                // The hotkey is registered only after SaveChanges succeeds. LoadEquations then
                // registers every stored equation's hotkey again, this one included.
                RegisterHotkey(SelectedEquation);
                LoadEquations();
                Logger.Info($"Equation '{SelectedEquation.Name}' saved successfully.");
                WpfMessageBox.Show($"Equation '{SelectedEquation.Name}' saved successfully.");

                // Runs only after a full successful save, not after an invalid-equation or
                // duplicate-name return.
                OnSaveSuccess?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error while saving equation.");
                AppCommon.ShowMessage("The equation could not be saved: " + ex.Message, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// There is no confirmation here. When no row matches the Id, the hotkey is still
        /// unregistered and the list reloaded.
        /// </summary>
        private void DeleteEquation()
        {
            if (SelectedEquation == null) return;

            try
            {
                using (var db = new AppDbContext())
                {
                    var equation = db.Equations.FirstOrDefault(e => e.Id == SelectedEquation.Id);
                    if (equation != null)
                    {
                        db.Equations.Remove(equation);
                        db.SaveChanges();
                    }
                }

                // The hotkey text comes from the in-memory SelectedEquation, not from the row that
                // was just removed.
                UnregisterHotkey(SelectedEquation);
                LoadEquations();
                Logger.Info($"Equation '{SelectedEquation.Name}' deleted.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error deleting equation.");
            }
        }

        private void LoadEquations()
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // The list is cleared before the query runs. If the query throws, the list
                    // stays empty and only a log entry records the failure.
                    Equations.Clear();
                    foreach (var equation in db.Equations.ToList())
                    {
                        Equations.Add(equation);
                        RegisterHotkey(equation);
                    }
                }
                Logger.Info("Equations loaded from database.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error loading equations.");
            }
        }

        /// <summary>
        /// Null or empty hotkey text is skipped. Dispatcher.Invoke runs the registration on the UI
        /// thread, because it targets Application.Current.MainWindow.
        /// </summary>
        private void RegisterHotkey(EquationModel equation)
        {
            if (!string.IsNullOrEmpty(equation.Hotkey))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // HotkeyManager gives each hotkey text its own id; the 1 only names the source.
                    HotkeyManager.RegisterHotkey(Application.Current.MainWindow, equation.Hotkey, 1);
                });
                Logger.Info($"Hotkey {equation.Hotkey} registered for equation '{equation.Name}'.");
            }
        }

        /// <summary>
        /// Mirrors RegisterHotkey. Null or empty hotkey text is skipped, and the call runs on the
        /// UI thread.
        /// </summary>
        private void UnregisterHotkey(EquationModel equation)
        {
            if (!string.IsNullOrEmpty(equation.Hotkey))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    HotkeyManager.UnregisterHotkey(Application.Current.MainWindow, equation.Hotkey);
                });
                Logger.Info($"Hotkey {equation.Hotkey} unregistered for equation '{equation.Name}'.");
            }
        }

        /// <summary>
        /// Solve catches its own exceptions, so on a bad expression the clipboard receives the
        /// "Error: ..." text. This catch handles failures such as clipboard access.
        /// </summary>
        private void ExecuteEquation(EquationModel equation)
        {
            try
            {
                string result = EquationSolver.Solve(equation.Equation);
                ClipboardHelper.SetClipboardText(result);
                Logger.Info($"Equation {equation.Name} executed. Result copied to clipboard: {result}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error executing equation {equation.Name}");
            }
        }
    }

    /// <summary>
    /// DataTable.Compute evaluates the text as a DataColumn expression with an empty filter, so
    /// "2*(3+4)" returns "14". Any parse or evaluation exception is returned as "Error: " plus its
    /// message, never thrown.
    /// </summary>
    public static class EquationSolver
    {
        public static string Solve(string equation)
        {
            try
            {
                var dataTable = new System.Data.DataTable();
                return dataTable.Compute(equation, "").ToString();
            }
            catch (Exception ex)
            {
                return $"Error: {ex.Message}";
            }
        }
    }
}
