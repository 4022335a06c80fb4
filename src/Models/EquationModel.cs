using SmartText.ViewModels;

namespace SmartText.Models
{
    /// <summary>
    /// An equation whose result a global hotkey puts on the clipboard.
    /// </summary>
    public class EquationModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Equation { get; set; }
        public string Hotkey { get; set; }
        public string SyntaxPreview { get; set; }
        public DateTime UpdatedOn { get; set; }

        public bool IsValidEquation()
        {
            return !string.IsNullOrWhiteSpace(Name)
                && !string.IsNullOrWhiteSpace(Equation)
                && !EquationSolver.Solve(Equation).StartsWith("Error:");
        }

        /// <summary>
        /// The equation followed by its result, such as "2*(3+4) = 14".
        /// </summary>
        public string GenerateSyntax()
        {
            return $"{Equation} = {EquationSolver.Solve(Equation)}";
        }
    }
}
