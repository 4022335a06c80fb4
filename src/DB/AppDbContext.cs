/*
 * Configures the Entity Framework Core context to keep its tables in a SQLite file, SmartText.db,
 * inside a SmartText folder under the local application data folder.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using SmartText.Models;

namespace SmartText.DB
{
    /// <summary>
    /// The local SQLite database of equations, text replacements and the global hotkey.
    /// </summary>
    public class AppDbContext : DbContext
    {
        public DbSet<EquationModel> Equations { get; set; }
        public DbSet<TextReplacementModel> TextReplacements { get; set; }
        public DbSet<HotkeysModel> Hotkey { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartText");
            // CreateDirectory does nothing when the folder exists. It must run first because
            // SQLite cannot open a file in a missing folder. The path is worked out again for each
            // new context.
            Directory.CreateDirectory(folder);
            optionsBuilder.UseSqlite($"Data Source={Path.Combine(folder, "SmartText.db")}");
        }
    }
}
