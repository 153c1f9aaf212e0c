namespace SharepointToolbox.Core.Models;

/// <summary>
/// The tabs whose operations are named in the log.
/// </summary>
public enum ModuleId
{
    Permissions,
    Search,
    Duplicates
}
