namespace mprInteriorPlanDimensions.Configurations
{
    using System.Collections.Generic;

    /// <summary>
    /// Constants
    /// </summary>
    public class Constants
    {
        static Constants()
        {
            ElementOffsets = new List<int>();
            // Offsets 1 to 50 mm, inclusive, giving 50 values.
            for (var i = 1; i <= 50; i++)
            {
                ElementOffsets.Add(i);
            }
        }

        /// <summary>
        /// Element offsets users for dimensions (mm)
        /// </summary>
        public static List<int> ElementOffsets { get; }

        /// <summary>
        /// Length tolerance (ft)
        /// </summary>
        public static double Tolerance => 0.0001;
    }
}
