/*
 * The node kinds; the storage HTML report starts Folder rows hidden.
 */
namespace SharepointToolbox.Core.Models;

public enum StorageNodeType
{
    Site,
    Library,
    Folder
}
