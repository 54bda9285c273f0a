namespace LanleTro.Tests.mprFontReplacer
{
    using Autodesk.Revit.DB;
    using global::mprFontReplacer.Enum;
    using global::mprFontReplacer.Services;
    using Xunit;

    /// <summary>
    /// The add-in's part in the first commit is its conversion of the font settings to Revit's values (the job that
    /// would use it isn't there): the settings map by name, and the background to the value of the text type's
    /// background parameter (0 opaque, 1 transparent).
    /// </summary>
    public class FontReplacerTests
    {
        [Fact]
        public void SettingsConvertToRevitAlignmentsAndBackgroundValues()
        {
            Assert.Equal(HorizontalTextAlignment.Right, FontHorizontalAlignment.Right.ConvertTextAlignment());
            Assert.Equal(HorizontalAlignmentStyle.Left, FontHorizontalAlignment.Left.ConvertAlignmentStyle());
            Assert.Equal(VerticalTextAlignment.Middle, FontVerticalAlignment.Middle.ConvertTextAlignment());
            Assert.Equal(VerticalAlignmentStyle.Bottom, FontVerticalAlignment.Bottom.ConvertAlignmentStyle());
            Assert.Equal(0, FontBackground.Opaque.Convert());
            Assert.Equal(1, FontBackground.Transparent.Convert());
            Assert.Throws<System.ArgumentOutOfRangeException>(() => ((FontBackground)5).Convert());
        }
    }
}
