using System.IO;

namespace SharepointToolbox.Services;

public static class DataFolderResolver
{
    /// <summary>
    /// A blank data folder resolves to sharepoint-toolbox under the user's application data
    /// folder; any other is kept as given.
    /// </summary>
    public static string Resolve(string? dataFolder) => string.IsNullOrWhiteSpace(dataFolder)
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sharepoint-toolbox")
        : dataFolder;
}
