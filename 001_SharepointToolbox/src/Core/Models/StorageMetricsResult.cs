namespace SharepointToolbox.Core.Models;

public record StorageMetricsResult(
    long StorageAllocatedMB,
    long StorageUsedMB,
    long? MaxResourceMB)
{
    /// <summary>
    /// This is an integer percent that is truncated: 150 used of 1000 allocated gives 15. A zero
    /// allocation gives 0 instead of dividing by zero.
    /// </summary>
    public long StoragePercent => StorageAllocatedMB == 0 ? 0 : StorageUsedMB * 100 / StorageAllocatedMB;
    /// <summary>
    /// This is null when there is no maximum or the maximum is 0.
    /// </summary>
    public long? MaxPercent    => MaxResourceMB is null or 0 ? null : StorageUsedMB * 100 / MaxResourceMB;
}
