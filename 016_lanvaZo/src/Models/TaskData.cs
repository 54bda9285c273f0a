namespace lanvaZo.Models;

using Wrappers;

/// <summary>
/// Task to generate sections on a floor
/// </summary>
public class TaskData
{
    /// <summary>
    /// Gets or sets selected host wrapper
    /// </summary>
    public Wrapper? Wrapper { get; set; }

    /// <summary>
    /// Gets or sets user settings for task
    /// </summary>
    public UserSettings? UserSettings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether selection is multiple (all or selected by user)
    /// </summary>
    public bool IsMultipleSelection { get; set; }
}
