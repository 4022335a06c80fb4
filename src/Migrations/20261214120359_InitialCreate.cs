/*
 * Creates and drops the three SQLite tables behind AppDbContext's Equations, Hotkey and
 * TextReplacements sets. Up gives each table an autoincrement integer Id as its primary key,
 * nullable TEXT columns for the strings, and a required UpdatedOn. EF Core's SQLite provider
 * stores DateTime as TEXT, so UpdatedOn is TEXT too. Down drops the same three tables and so
 * undoes Up. Database.Migrate applies Up to a new, empty file.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SmartText.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns follow EquationModel's properties one to one. The Sqlite:Autoincrement
            // annotation makes Id an AUTOINCREMENT key, so SQLite does not hand out the ids of
            // deleted rows again.
            migrationBuilder.CreateTable(
                name: "Equations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Equation = table.Column<string>(type: "TEXT", nullable: true),
                    Hotkey = table.Column<string>(type: "TEXT", nullable: true),
                    SyntaxPreview = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedOn = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Equations", x => x.Id);
                });

            // The table is named after the DbSet property Hotkey, not after HotkeysModel. It holds
            // the hotkey that runs the text replacements.
            migrationBuilder.CreateTable(
                name: "Hotkey",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Hotkey = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedOn = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Hotkey", x => x.Id);
                });

            // The columns follow TextReplacementModel. A shortcut such as "/brb" sits in its own
            // row next to its phrase.
            migrationBuilder.CreateTable(
                name: "TextReplacements",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Phrase = table.Column<string>(type: "TEXT", nullable: true),
                    Shortcut = table.Column<string>(type: "TEXT", nullable: true),
                    Hotkey = table.Column<string>(type: "TEXT", nullable: true),
                    ReplacementText = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedOn = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TextReplacements", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No table has a foreign key to another, so the order of the drops does not matter.
            migrationBuilder.DropTable(
                name: "Equations");

            migrationBuilder.DropTable(
                name: "Hotkey");

            migrationBuilder.DropTable(
                name: "TextReplacements");
        }
    }
}
