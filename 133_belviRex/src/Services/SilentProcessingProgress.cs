/*
 * Implements IProcessingProgress with empty members, so processing can run with no visible
 * progress and no cancellation; one shared instance is exposed.
 */
namespace belviRex.Services;

using JetBrains.Annotations;

/// <summary>Именится для тихого прохода по параметрам связи для предварительной проверки условия</summary>
internal sealed class SilentProcessingProgress : IProcessingProgress
{
    /// <summary>
    /// With a private constructor, Instance is the only way to get this type.
    /// </summary>
    private SilentProcessingProgress()
    {
    }

    /// <inheritdoc />
    public void Begin()
    {
    }

    /// <inheritdoc />
    [PublicAPI]
    public void SetPrimaryProgressMaximum(double value)
    {
    }

    /// <inheritdoc />
    [PublicAPI]
    public void SetPrimaryProgressValue(double value)
    {
    }

    /// <inheritdoc />
    [PublicAPI]
    public void SetPrimaryText(string value)
    {
    }

    /// <inheritdoc />
    [PublicAPI]
    public void SetSecondaryProgressMaximum(double value)
    {
    }

    /// <inheritdoc />
    [PublicAPI]
    public void SetSecondaryProgressValue(double value)
    {
    }

    /// <inheritdoc />
    [PublicAPI]
    public void SetSecondaryText(string value)
    {
    }

    /// <inheritdoc />
    public void ThrowIfCancellationRequested()
    {
    }

    /// <summary>
    /// Created once and shared by every caller, which is harmless because the object holds no
    /// state.
    /// </summary>
    public static SilentProcessingProgress Instance { get; } = new();
}
