/*
 * Prepares the main SQLite database and registers its path with the persistence layer. Connect
 * copies the bundled database from the assets folder into the data folder when no copy exists
 * there or on the first launch of the current build. It then calls SetDB, so DSPersistence's
 * default context points at that file. Queries through the default context fail until Connect has
 * registered the path.
 */
using Flashcards.Core.Persistence;
using Xamarin.Essentials;
using static System.Collections.Specialized.BitVector32;
using System.IO;
using Flashcards.Core.Repositories;
using Flashcards.Core.Services;
using Flashcards.Core.Models;
using Flashcards.Core.Utility;

namespace Flashcards.Core
{
    public class DataManager
    {
        private readonly ApplicationData applicationData;
        private readonly DSPersistence persistence;

        public DataManager(ApplicationData applicationData, DSPersistence persistence)
        {
            this.applicationData = applicationData;
            this.persistence = persistence;
        }

        public void Connect()
        {
            ConnectMainDb();
        }

        public string MainDbName => applicationData.GetFullPathInDataFolder(Constants.MainDbName);
        public bool ExistsMainDb => File.Exists(MainDbName);
        /// <summary>
        /// False on the first launch after an install or update, even when the file already exists.
        /// </summary>
        public bool IsMainDbRecent => ExistsMainDb && !VersionTracking.IsFirstLaunchForCurrentBuild;

        private void ConnectMainDb()
        {
            if (!ExistsMainDb || !IsMainDbRecent)
            {
                // The overwrite flag replaces an existing copy, so rows written to the old file
                // are not carried over.
                File.Copy(applicationData.GetFullPathInAssetsFolder(Constants.MainDbName),
                    MainDbName, true);
            }
            persistence.SetDB(MainDbName);
        }
    }
}
