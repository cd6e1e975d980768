/*
 * Abstract base for platform-specific storage locations; only data-folder paths are resolved here,
 * by joining the relative path onto DataRootFolder.
 */
using System.IO;

namespace Flashcards.Core
{
    public abstract class ApplicationData
    {
        public abstract string DataRootFolder { get; }
        public abstract string TemporaryRootFolder { get; }

        public string GetFullPathInDataFolder(string relativePath) =>
            Path.Combine(DataRootFolder, relativePath);

        public abstract string GetFullPathInAssetsFolder(string relativePath);
        public abstract void ResetMemoization();
    }
}
