using System.Globalization;
using System.Windows;
using ModPlusAPI.Abstractions;

namespace Reinforcement.Common.Models.WorkRebarsPosition
{
    /// <summary>
    /// Object for draw geometry text
    /// </summary>
    public class DrawGeometryText : ICloneable<DrawGeometryText>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DrawGeometryText"/>
        /// </summary>
        /// <param name="distance"> Distance </param>
        /// <param name="position"> Text position </param>
        /// <param name="angle"> Text angle </param>
        public DrawGeometryText(double distance, Point position, int angle)
        {
            // Rounded to whole units with invariant culture so labels never show a decimal comma
            // or fraction, e.g. 149.6 becomes "150".
            Text = System.Math.Round(distance, 0).ToString(CultureInfo.InvariantCulture);
            Position = position;
            Angle = angle;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DrawGeometryText"/>
        /// </summary>
        /// <param name="text"> Text </param>
        /// <param name="position"> Text position </param>
        /// <param name="angle"> Text angle </param>
        public DrawGeometryText(string text, Point position, int angle = 0)
        {
            Text = text;
            Position = position;
            Angle = angle;
        }

        /// <summary>
        /// Gets text
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets position
        /// </summary>
        public Point Position { get; }

        /// <summary>
        /// Gets angle
        /// </summary>
        public int Angle { get; }

        public DrawGeometryText Clone()
        {
            // A shallow copy is enough because every member is read-only and Point is a value
            // type.
            return (DrawGeometryText)MemberwiseClone();
        }
    }
}
