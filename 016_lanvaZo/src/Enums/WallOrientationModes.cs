namespace lanvaZo.Enums;

/// <summary>
/// Режим ориентации стены относительно точки пересечения с помещением
/// </summary>
public enum WallOrientationModes
{
    /// <summary>
    /// The user picks the wall side; Interior and Exterior choose it automatically.
    /// </summary>
    Manual,
    Interior,
    Exterior
}
