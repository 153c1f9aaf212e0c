using System.Collections.ObjectModel;

namespace SharepointToolbox.Core.Models;

/// <summary>
/// As built by DuplicatesService, InstanceCount equals Instances.Count and LibraryNames is left
/// empty.
/// </summary>
public sealed class DuplicateGroup
{
    public string GroupKey         { get; init; } = string.Empty;
    /// <summary>The name the duplicates share.</summary>
    public string Name             { get; init; } = string.Empty;
    /// <summary>The bytes taken beyond one copy.</summary>
    public long Wasted             { get; init; }
    public int InstanceCount       { get; init; }
    public string LibraryNames     { get; init; } = string.Empty;
    public ObservableCollection<DuplicateItem> Instances { get; init; } = [];
}
