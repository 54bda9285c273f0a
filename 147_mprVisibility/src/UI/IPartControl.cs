namespace mprVisibility.UI
{
    /// <summary>
    /// Interface for part user control
    /// </summary>
    internal interface IPartControl
    {
        /// <summary>
        /// Slide in animation
        /// </summary>
        void SlideIn();

        /// <summary>
        /// Slide out animation
        /// </summary>
        void SlideOut();
    }
}
