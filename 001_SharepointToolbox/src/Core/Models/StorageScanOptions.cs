/*
 * Storage scan settings: PerLibrary, IncludeSubsites and FolderDepth, compared by value.
 */
namespace SharepointToolbox.Core.Models;

public record StorageScanOptions(bool PerLibrary, bool IncludeSubsites, int FolderDepth);
