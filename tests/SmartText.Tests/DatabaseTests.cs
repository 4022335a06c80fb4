/*
 * Checks that rows saved into a freshly migrated SQLite database appear in a new
 * MainWindowViewModel. The test points XDG_DATA_HOME at a new temp folder. On Linux and other Unix
 * systems .NET resolves LocalApplicationData from that variable, so AppDbContext creates its file
 * there.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using SmartText.DB;
using SmartText.Models;
using SmartText.ViewModels;
using Xunit;

namespace SmartText.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Points the local application data folder, where the database and the log live, at a
        /// new temp folder: before any test runs, and again for a fresh database.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTempDataHome() => UseFreshDataHome();

        /// <summary>
        /// Each call makes a folder with a new GUID in its name, so no run finds an older database.
        /// The variable affects only the process's own later reads.
        /// </summary>
        private static string UseFreshDataHome()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "smarttext-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            return dataHome;
        }

        [Fact]
        public void MigratedFreshDatabase_ListsWhatWasAddedInTheMainWindow()
        {
            // A new folder gives an empty database, so Assert.Single below counts only the rows
            // added here.
            string dataHome = UseFreshDataHome();

            using (var db = new AppDbContext())
            {
                // Migrate creates the tables from InitialCreate. Without it, SaveChanges would
                // find no tables.
                db.Database.Migrate();
                db.Equations.Add(new EquationModel { Name = "sum", Equation = "1+2", Hotkey = "Ctrl+Shift+E" });
                db.TextReplacements.Add(new TextReplacementModel { Shortcut = "/brb", Phrase = "be right back" });
                db.SaveChanges();
            }

            // The view model is built after the context is disposed, and the test expects its
            // lists to hold the saved rows.
            var viewModel = new MainWindowViewModel();

            Assert.True(File.Exists(Path.Combine(dataHome, "SmartText", "SmartText.db")));
            Assert.Equal("sum", Assert.Single(viewModel.Equations).Name);
            Assert.Equal("be right back", Assert.Single(viewModel.TextReplacements).Phrase);
        }
    }
}
