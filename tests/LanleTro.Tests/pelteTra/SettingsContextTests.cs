namespace LanleTro.Tests.pelteTra
{
    using global::pelteTra;
    using global::pelteTra.Enums;
    using Xunit;

    /// <summary>
    /// The settings window continues only when its context is valid: the style is in the drawing, and so is the layer
    /// when the leaders go on a specified layer.
    /// </summary>
    public class SettingsContextTests
    {
        [Fact]
        public void ContinueNeedsTheStyleAndTheSpecifiedLayerOfTheDrawing()
        {
            var settings = new UserSettings { MLeaderStyleName = "Standard", LayerName = "Notes" };
            settings.MLeaderStyleNames.Add("Standard");
            settings.LayerNames.Add("LEADERS");
            var context = new SettingsContext(settings);
            Assert.True(context.IsValid);

            context.LayerSource = LayerSource.Specified;
            Assert.True(context.IsLayerMissing);
            Assert.False(context.IsValid);

            context.LayerName = "leaders";
            Assert.True(context.IsValid);

            context.MLeaderStyleName = "Other";
            Assert.True(context.IsMLeaderStyleMissing);
            Assert.False(context.IsValid);
        }
    }
}
