using Microsoft.EntityFrameworkCore;
using SmartText.DB;
using SmartText.Models;
using SmartText.ViewModels;
using Xunit;

namespace SmartText.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void MigratedFreshDatabase_ListsWhatWasAddedInTheMainWindow()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "smarttext-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);

            using (var db = new AppDbContext())
            {
                db.Database.Migrate();
                db.Equations.Add(new EquationModel { Name = "sum", Equation = "1+2", Hotkey = "Ctrl+Shift+E" });
                db.TextReplacements.Add(new TextReplacementModel { Shortcut = "/brb", Phrase = "be right back" });
                db.SaveChanges();
            }

            var viewModel = new MainWindowViewModel();

            Assert.True(File.Exists(Path.Combine(dataHome, "SmartText", "SmartText.db")));
            Assert.Equal("sum", Assert.Single(viewModel.Equations).Name);
            Assert.Equal("be right back", Assert.Single(viewModel.TextReplacements).Phrase);
        }
    }
}
