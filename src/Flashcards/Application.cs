/*
 * Sets up the app's shared objects at process start and gives the rest of the app its storage
 * folders. OnCreate puts one persistence object, the two repositories and the study service into
 * the TinyIoC container, then hands that same persistence object and an Android folder provider to
 * a DataManager and calls Connect. The folder provider resolves its paths lazily, creates each
 * folder on first access, and stages bundled assets into the temporary folder.
 */
using Android.App;
using Plugin.CurrentActivity;
using System.IO;
using System;
using Flashcards.Core.Persistence;
using Flashcards.Core.Repositories;
using TinyIoC;
using Flashcards.Core.Services;
using Flashcards.Core.Utility;
using Flashcards.Core;
using Xamarin.Essentials;

namespace Flashcards
{
    [Application]
    public class Application : Android.App.Application
    {
        public Application()
        {

        }
        /// <summary>
        /// Xamarin.Android needs this handle-based constructor so the runtime can wrap an existing
        /// Java instance of this class.
        /// </summary>
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {

        }

        //This is the main entry point of the application
        public override void OnCreate()
        {
            base.OnCreate();

            // Version tracking must start early at each launch, so that a later launch of this
            // build sees that the first one has been.
            VersionTracking.Track();

            //This is the persistence context
            DSPersistence dsPersistence = new DSPersistence();
            // The instance registered here is the same one later passed to DataManager, so code
            // that resolves it from the container and the data manager share one persistence
            // object.
            TinyIoCContainer.Current.Register(dsPersistence);


            //These are the repositories
            TinyIoCContainer.Current.Register<QuestionRepository>();
            // Type registrations only record the class; TinyIoC builds these objects and fills
            // their constructor dependencies when they are first resolved.
            TinyIoCContainer.Current.Register<AnswerRepository>();

            //This is the service layer
            //This must be started after the app's database context is established and persistance is set up
            TinyIoCContainer.Current.Register<StudyService>();

            //This is the implementation class
            //It provides the Android implementation of ApplicationData
            ApplicationDataImplementation applicationData = new ApplicationDataImplementation();


            //This object is the object that prepares our app data for loading
            DataManager dataManager = new DataManager(applicationData, dsPersistence);

            //This starts loading the app data
            dataManager.Connect();

        }
    }


    //This is the implementation class that provides the data and temporary root folders of the application
    public class ApplicationDataImplementation : ApplicationData
    {
        /// <summary>
        /// A null value means the path is not resolved yet; the getters below fill these fields on
        /// first use.
        /// </summary>
        string dataRootFolder;
        string temporaryRootFolder;
        public ApplicationDataImplementation()
        {
            dataRootFolder = null;
            temporaryRootFolder = null;
        }
        public override string DataRootFolder
        {
            get
            {
                //If the folder has not been resolved yet, resolve and create it
                if (dataRootFolder == null)
                {
                    // Directory.CreateDirectory does nothing if the folder already exists, so
                    // running this again is harmless.
                    dataRootFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Flashcards");
                    Directory.CreateDirectory(dataRootFolder);
                }
                return dataRootFolder;
            }
        }
        public override string TemporaryRootFolder
        {
            get
            {
                if (temporaryRootFolder == null)
                {
                    // Going through DataRootFolder ensures the parent folder exists first, giving
                    // Personal/Flashcards/<Constants.TempFolderName>.
                    temporaryRootFolder = Path.Combine(DataRootFolder, Constants.TempFolderName);
                    Directory.CreateDirectory(temporaryRootFolder);
                }
                return temporaryRootFolder;
            }
        }
        /// <summary>
        /// Only the temporary root is created, so a relativePath with subfolders needs them to
        /// exist already; File.Create overwrites any earlier copy.
        /// </summary>
        public override string GetFullPathInAssetsFolder(string relativePath)
        {
            //this is the path of the file in the temporary root
            string fullpath = Path.Combine(TemporaryRootFolder, relativePath);

            //Android.Content.Context.Assets reads the file in the assets directory and opens it into a stream 
            using (Stream from = Android.App.Application.Context.Assets.Open(relativePath))
                using(Stream to = File.Create(fullpath))
                    from.CopyTo(to);
            return fullpath;
        }
        /// <summary>
        /// Clearing both fields makes the next access rebuild the paths and create the folders
        /// again.
        /// </summary>
        public override void ResetMemoization()
        {
            dataRootFolder = null;
            temporaryRootFolder = null;
        }
    }
}
