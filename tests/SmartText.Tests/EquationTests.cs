/*
 * Tests EquationSolver.Solve and EquationModel's syntax text and validity check. The assembly
 * attribute turns off parallel runs for every test class in this assembly. These tests share the
 * static Constants.APIBaseURL, the SolutionCommon fields and the XDG_DATA_HOME variable.
 */
using SmartText.Models;
using SmartText.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartText.Tests
{
    public class EquationTests
    {
        [Fact]
        public void Solve_GivesTheResultOrAnErrorAnswer()
        {
            // Solve always answers with a string: either the result, or text starting "Error:", as
            // with an unclosed bracket.
            Assert.Equal("14", EquationSolver.Solve("2*(3+4)"));
            Assert.StartsWith("Error:", EquationSolver.Solve("2*(3+"));
        }

        [Fact]
        public void GenerateSyntax_ShowsTheEquationWithItsResult()
        {
            var equation = new EquationModel { Name = "sum", Equation = "2*(3+4)" };

            Assert.Equal("2*(3+4) = 14", equation.GenerateSyntax());
        }

        [Fact]
        public void IsValidEquation_NeedsANameAndASolvableEquation()
        {
            // An empty Name or a blank Equation fails the whitespace checks before Solve runs.
            // "1+" reaches Solve and fails on its "Error:" answer.
            Assert.True(new EquationModel { Name = "sum", Equation = "1+2" }.IsValidEquation());
            Assert.False(new EquationModel { Name = "", Equation = "1+2" }.IsValidEquation());
            Assert.False(new EquationModel { Name = "sum", Equation = " " }.IsValidEquation());
            Assert.False(new EquationModel { Name = "sum", Equation = "1+" }.IsValidEquation());
        }
    }
}
