/*
 * Backs the main window: lists every stored equation and text replacement, hands edit requests to
 * the view through callback properties, and deletes items after a Yes/No confirmation. License,
 * version and subscription details are read-only pass-throughs to SolutionCommon and AppCommon.
 * After a delete, LoadData rebuilds both collections from a fresh AppDbContext. Unlike
 * EquationViewModel's loader, LoadData registers no hotkeys.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using NLog;
using SmartText.Common;
using SmartText.DB;
using SmartText.Helper;
using SmartText.Models;
using SmartText.Views;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MessageBoxImage = SmartText.Views.MessageBoxImage;

namespace SmartText.ViewModels
{
	public class MainWindowViewModel : BaseViewModel
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		public ObservableCollection<EquationModel> Equations { get; set; } = new ObservableCollection<EquationModel>();
		public ObservableCollection<TextReplacementModel> TextReplacements { get; set; } = new ObservableCollection<TextReplacementModel>();

		/// <summary>
		/// The view sets these callbacks. While they are null, the edit commands do nothing.
		/// </summary>
		public Action<TextReplacementModel> OpenEditTextReplacement { get; set; }
		public Action<EquationModel> OpenEditEquation { get; set; }
		public ICommand EditTextReplacementCommand { get; }
		public ICommand EditEquationCommand { get; }
		public ICommand ShowWebSiteCommand { get; }
		/// <summary>
		/// Commands are created before LoadData, and the lists are filled during construction.
		/// </summary>
		public MainWindowViewModel()
		{
			LoadDataCommand = new RelayCommand(LoadData);
			AddNewHotkeyCommand = new RelayCommand(AddNewHotkey);
			AddTextReplacementCommand = new RelayCommand(AddTextReplacement);
			OpenRegisterWebsiteCommand = new RelayCommand(openWebsite);
			EditTextReplacementCommand = new RelayCommand<TextReplacementModel>(EditTextReplacement);
			EditEquationCommand = new RelayCommand<EquationModel>(EditEquation);
			DeleteTextReplacementCommand = new RelayCommand<TextReplacementModel>(DeleteTextReplacement);
			DeleteEquationCommand = new RelayCommand<EquationModel>(DeleteEquation);
			ShowWebSiteCommand = new RelayCommand(ShowWebsite);
			LoadData();
		}

		/// <summary>
		/// Concatenates "Version " with AppCommon.ProductVersion; it raises no change notification.
		/// </summary>
		public string Version_Statusbar
		{
			get
			{
				return "Version " + AppCommon.ProductVersion;
			}
		}
		public string VersionType_Statusbar { get => SolutionCommon.ProductVersionType; }

		public string LicenseKey { get => SolutionCommon.LicenseKey; }
		public string UpdateImagePath { get => SolutionCommon.UpdateImagePath; }
		public string SubscriptionType => TrialBoxText;  // Bound property for UI
		public string Email => SolutionCommon.Email;
		public string ActivatedOn => SolutionCommon.ActivatedOn;
		public string licenseExpireTime => SolutionCommon.licenseExpireTime;

		/// <summary>
		/// The numeric values match the subscription type codes in RegisterViewModel.SubscriptionType.
		/// Undefined, Expired and any unknown number fall to the default label.
		/// </summary>
		public enum LicenseStatus
		{
			LifetimeLicensed = -1,
			Free = 0,
			AnnualLicense = 1,
			Trial = 2,
			ThreeYearsSubscription = 3,
			Expired = 4,
			Undefined = 255
		}

		public bool IsTrialOrFreeVersion => AppCommon.IsFreeVersion;
		/// <summary>
		/// Free shows "Licence Expired". Expired, Undefined and unknown values fall to "Trial", so
		/// a SubscriptionType of 4 shows "Trial" and 3 shows "Triennial Subscription".
		/// </summary>
		public string TrialBoxText
		{
			get
			{
				switch (SolutionCommon.SubscriptionType)
				{
					case LicenseStatus.LifetimeLicensed: return "Lifetime Subscription";
					case LicenseStatus.Free: return "Licence Expired";
					case LicenseStatus.Trial: return "Trial";
					case LicenseStatus.ThreeYearsSubscription: return "Triennial Subscription";
					case LicenseStatus.AnnualLicense: return "Annual Subscription";
					default: return "Trial";
				}
			}
		}

		/// <summary>
		/// Opens the pricing page through the shell's default handler, and any exception is
		/// discarded.
		/// </summary>
		private void openWebsite()
		{
			try { Process.Start(new ProcessStartInfo { FileName = $"https://vendor-site.example/pricing", UseShellExecute = true }); } catch { }
		}
		private EquationModel _selectedEquation;
		private TextReplacementModel _selectedTextReplacement;

		private void EditTextReplacement(TextReplacementModel selectedItem)
		{
			if (selectedItem == null)
				return;

			OpenEditTextReplacement?.Invoke(selectedItem);
		}

		private void EditEquation(EquationModel selectedItem)
		{
			if (selectedItem == null)
				return;
			OpenEditEquation?.Invoke(selectedItem);
		}

		public ICommand DeleteTextReplacementCommand { get; }
		public ICommand DeleteEquationCommand { get; }

		/// <summary>
		/// Confirmation names the item's Shortcut. After Yes, the list is reloaded even when no row
		/// matched the Id.
		/// </summary>
		private void DeleteTextReplacement(TextReplacementModel selectedItem)
		{
			if (selectedItem == null) return;

			if (WpfMessageBox.Show("Confirmation", "Are you sure you want to delete : " + selectedItem.Shortcut.ToString() + " ?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				using (var db = new AppDbContext())
				{
					var deleteItem = db.TextReplacements.FirstOrDefault(t => t.Id == selectedItem.Id);
					if (deleteItem != null)
					{
						db.TextReplacements.Remove(deleteItem);
						db.SaveChanges();
					}
				}
				LoadData(); // Refresh UI
			}
		}

		/// <summary>
		/// Opens the product page through the shell; a failure is written to the console only.
		/// </summary>
		private void ShowWebsite()
		{
			try { Process.Start(new ProcessStartInfo { FileName = $"https://vendor-site.example/SmartText/", UseShellExecute = true }); } catch (Exception ex) { Console.WriteLine("Error opening the URL: " + ex.Message); }
		}

		/// <summary>
		/// Deletes the database row, then unregisters the equation's hotkey, as EquationViewModel does.
		/// </summary>
		private void DeleteEquation(EquationModel equation)
		{
			if (equation == null) return;

			try
			{
				// The confirmation quotes the equation name. Answering No leaves the database,
				// hotkeys and lists unchanged.
				if (WpfMessageBox.Show("Confirmation", "Are you sure you want to delete \"" + equation.Name.ToString() + "\" ?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					using (var db = new AppDbContext())
					{
						var deleteItem = db.Equations.FirstOrDefault(e => e.Id == equation.Id);
						if (deleteItem != null)
						{
							db.Equations.Remove(deleteItem);
							db.SaveChanges();
						}
					}
					// Only a non-empty Hotkey is unregistered. The hotkey text comes from the item
					// passed in, not from the deleted row.
					if (!string.IsNullOrEmpty(equation.Hotkey))
						HotkeyManager.UnregisterHotkey(Application.Current.MainWindow, equation.Hotkey);
					LoadData(); // Refresh UI
					Logger.Info($"Equation '{equation.Name}' deleted.");
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error deleting equation.");
			}
		}

		/// <summary>
		/// Also bound as LoadDataCommand. If the equation query throws, both lists stay empty. If
		/// only the text-replacement query throws, equations are filled and text replacements stay
		/// empty. Either way the error is only logged.
		/// </summary>
		public void LoadData()
		{
			try
			{
				using (var db = new AppDbContext())
				{
					Equations.Clear();
					TextReplacements.Clear();

					foreach (var equation in db.Equations.ToList())
						Equations.Add(equation);

					foreach (var textReplacement in db.TextReplacements.ToList())
						TextReplacements.Add(textReplacement);
				}
				Logger.Info("Equations and Text Replacements loaded successfully.");
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error loading data.");
			}
		}

		public EquationModel SelectedEquation { get => _selectedEquation; set => SetProperty(ref _selectedEquation, value); }
		public TextReplacementModel SelectedTextReplacement { get => _selectedTextReplacement; set => SetProperty(ref _selectedTextReplacement, value); }
		public ICommand LoadDataCommand { get; }
		public ICommand AddNewHotkeyCommand { get; }
		public ICommand AddTextReplacementCommand { get; }
		public ICommand OpenRegisterWebsiteCommand { get; }
		/// <summary>
		/// Only replaces the selection with a blank model; nothing is saved until the editor saves
		/// it.
		/// </summary>
		private void AddNewHotkey() => SelectedEquation = new EquationModel();
		/// <summary>
		/// Same as AddNewHotkey, for text replacements.
		/// </summary>
		private void AddTextReplacement() => SelectedTextReplacement = new TextReplacementModel();
	}
}
