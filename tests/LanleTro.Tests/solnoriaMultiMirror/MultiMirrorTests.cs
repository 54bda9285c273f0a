namespace LanleTro.Tests.solnoriaMultiMirror
{
    using global::solnoriaMultiMirror;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The command asks for the objects and shows its settings window in one method, which can't be compiled here
    /// (it makes the window, and WPF doesn't run here). The window shows the mirror line through the chosen base
    /// point by its view model's rules, tested here.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class MultiMirrorTests
    {
        [Theory]
        [InlineData(MirrorOrientation.Horizontal, BasePoint.TopLeft, "top")]
        [InlineData(MirrorOrientation.Horizontal, BasePoint.BottomMiddle, "bottom")]
        [InlineData(MirrorOrientation.Horizontal, BasePoint.RightMiddle, "middle horizontal")]
        [InlineData(MirrorOrientation.Horizontal, BasePoint.CenterOrBlockInsertion, "middle horizontal")]
        [InlineData(MirrorOrientation.Vertical, BasePoint.BottomRight, "right")]
        [InlineData(MirrorOrientation.Vertical, BasePoint.LeftMiddle, "left")]
        [InlineData(MirrorOrientation.Vertical, BasePoint.TopMiddle, "middle vertical")]
        [InlineData(MirrorOrientation.Vertical, BasePoint.Center, "middle vertical")]
        public void OnlyTheMirrorLineThroughTheBasePointIsShown(MirrorOrientation orientation, BasePoint basePoint, string line)
        {
            var settings = new Settings { Orientation = orientation, BasePoint = basePoint };

            var shown = new[]
            {
                settings.IsVisibleTopHorizontalLine ? "top" : null,
                settings.IsVisibleMiddleHorizontalLine ? "middle horizontal" : null,
                settings.IsVisibleBottomHorizontalLine ? "bottom" : null,
                settings.IsVisibleLeftVerticalLine ? "left" : null,
                settings.IsVisibleMiddleVerticalLine ? "middle vertical" : null,
                settings.IsVisibleRightVerticalLine ? "right" : null,
            };

            Assert.Equal(line, Assert.Single(shown, s => s != null));
        }
    }
}
