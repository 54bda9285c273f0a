namespace LanleTro.Tests.belviRex
{
    using System.Reflection;
    using global::belviRex.Services;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// InstructionCommand opens the expression help, whose window shows the text that FormulaInstructionService
    /// reads from the add-in's resources for the interface language. The window and the document built from the
    /// text are WPF, so the text is taken where the service reads it.
    /// </summary>
    public class FormulaInstructionTests
    {
        [Fact]
        public void TheHelpOfTheDefaultLanguageIsFound()
        {
            Assert.Equal(Language.DefaultLanguageName, Language.CurrentLanguageName);
            var read = typeof(FormulaInstructionService).GetMethod("GetCachedMarkdown", BindingFlags.Instance | BindingFlags.NonPublic);

            var markdown = (string)read!.Invoke(FormulaInstructionService.Instance, null);

            Assert.StartsWith("# ", markdown);
            Assert.Contains("### If(c,true,false)", markdown);
        }
    }
}
