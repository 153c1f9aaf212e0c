/*
 * Chooses whether a duplicates scan compares files or folders.
 */
namespace SharepointToolbox.Core.Models;

public enum DuplicatesScanMode
{
    FileDuplicates,
    FolderDuplicates
}
