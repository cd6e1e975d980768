/*
 * Backs the settings screen. It shows the sign-in state and passes the spaced-repetition, shuffle
 * and custom-background toggles straight through to the shared UserSettingsModel. It also lets the
 * user pick or take a background picture. A chosen picture goes from the chooser callback into
 * OnPicture, which keeps the bytes, writes them to a fixed file in the app's file store and stores
 * that file's native path in the settings model. The email and account button text are set once,
 * in the constructor, from the AuthenticationManager.
 */
using System.IO;
using System.Windows.Input;
using Lorvinix.Mobile.Accounts;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.PictureChooser;
using Libronix.Utility;

namespace Lorvinix.Flashcards.Core
{
	/// <summary>
	/// Settings View Model
	/// </summary>
	public class SettingsViewModel : MvxViewModel
	{
		/// <summary>
		/// The background is always stored under this folder and file name, so each new picture
		/// overwrites the one before it.
		/// </summary>
		private const string c_imageFolder = "LorvinixFlashcards_Bkg";
		private const string c_imageFileName = "LorvinixFlashcards_Bkg.jpg";

#region Dependencies

		readonly AuthenticationManager m_authenticationManager;
		readonly IMvxPictureChooserTask m_pictureChooserTask;
		readonly UserSettingsModel m_userSettingsModel;
		readonly IMvxFileStore m_fileStore;

#endregion

#region Ctor

		public SettingsViewModel (AuthenticationManager authenticationManager, UserSettingsModel userSettingsModel, IMvxPictureChooserTask pictureChooserTask, IMvxFileStore fileStore)
		{
			m_authenticationManager = authenticationManager;
			m_pictureChooserTask = pictureChooserTask;
			m_userSettingsModel = userSettingsModel;
			m_fileStore = fileStore;

            // Fills UserEmail and AccountButtonText from the sign-in state at construction;
            // nothing else in this class sets them again.
            VerifySignedInUser();
		}

		#endregion

		#region Properties

		public bool IsSignedIn { get { return m_authenticationManager.IsSignedIn; } }

		string m_userEmail;
		public string UserEmail 
		{
			get { return m_userEmail; }
			private set 
			{
				if (m_userEmail != value)
				{
					m_userEmail = value;
					RaisePropertyChanged (() => UserEmail);
				}
			}
		}

		string m_accountButtonText;
		public string AccountButtonText 
		{
			get { return m_accountButtonText; }
			private set 
			{
				if (m_accountButtonText != value)
				{
					m_accountButtonText = value;
					RaisePropertyChanged(() => AccountButtonText);
				}
			}
		}

        /// <summary>
        /// The settings properties below hold no state of their own: they read and write the
        /// settings model and always raise a change notification, even when the value is the same.
        /// </summary>
        public bool UseSpacedRepetition
        {
            get { return m_userSettingsModel.UseSpacedRepetition; }
            set 
            { 
                m_userSettingsModel.UseSpacedRepetition = value;
                RaisePropertyChanged (() => UseSpacedRepetition);
            }
        }

	    public bool RandomizeOrder
	    {
            get { return m_userSettingsModel.RandomizeOrder; }
		    set 
            { 
                m_userSettingsModel.RandomizeOrder = value;
                RaisePropertyChanged (() => RandomizeOrder);
            }
	    }

		public bool UseCustomBackground
		{
			get { return m_userSettingsModel.UseCustomBackground; }
			set
			{
				m_userSettingsModel.UseCustomBackground = value;
				RaisePropertyChanged(() => UseCustomBackground);
			}
		}

        public string BackgroundImagePath
        {
            get { return m_userSettingsModel.BackgroundImagePath; }
            set
            {
                m_userSettingsModel.BackgroundImagePath = value;
                RaisePropertyChanged(() => BackgroundImagePath);
            }
        }

        /// <summary>
        /// Each string equals the name of a bindable property and must be kept in step if that
        /// property is renamed.
        /// </summary>
        public static string UserEmailProperty = "UserEmail";
        public static string AccountButtonTextProperty = "AccountButtonText";
        public static string UseCustomBackgroundProperty = "UseCustomBackground";
        public static string BackgroundImagePathProperty = "BackgroundImagePath";
        public static string PictureBytesProperty = "PictureBytes";

        byte[] m_pictureBytes;
        public byte[] PictureBytes
        {
            get { return m_pictureBytes; }

            set 
            {
                if (m_pictureBytes != value)
                {
                    m_pictureBytes = value;
                    RaisePropertyChanged(() => PictureBytes);
                }

            }
        }

		/// <summary>
		/// True once a picture has been received; GenerateBackgroundImagePath writes nothing while
		/// this is false.
		/// </summary>
		public bool PictureIsValid
		{
			get { return PictureBytes != null; }
		}

		#endregion

#region Commands
            
        /// <summary>
        /// Each get returns a new command instance wrapping the same method.
        /// </summary>
        public ICommand RegisterCommand
        {
            get { return new MvxCommand(Register); }
        }

		public ICommand ChooseBackgroundCommand
		{
			get { return new MvxCommand(ChooseBackgroundFromLibrary); }
		}

		public ICommand TakePictureCommand
		{
			get { return new MvxCommand(TakePicture); }
		}
#endregion

#region Private Methods

		void ChooseBackgroundFromLibrary()
		{
			// 400 and 95 are the maximum pixel dimension and the quality percentage handed to the
			// MvvmCross picture chooser; the empty cancel callback leaves the current background
			// settings as they were.
			m_pictureChooserTask.ChoosePictureFromLibrary(400, 95, pictureStream => OnPicture(pictureStream),
				() => { });
		}

		void TakePicture()
		{
			m_pictureChooserTask.TakePicture(400, 95, pictureStream => OnPicture(pictureStream),
				() => { });
		}

        void Register()
        {
            // When already signed in, the account button does nothing; otherwise it opens the
            // sign-in screen.
            if (IsSignedIn)
            {
                return;
            }

            ShowViewModel<SignInViewModel>();
        }

		void OnPicture(Stream pictureStream)
		{
			// The bytes must be stored first, because GenerateBackgroundImagePath returns null
			// unless PictureIsValid; only after the path is set is the custom background switched
			// on.
			PictureBytes = StreamUtility.ReadAllBytes(pictureStream);
            BackgroundImagePath = GenerateBackgroundImagePath();
			UseCustomBackground = true;
		}

        string GenerateBackgroundImagePath()
        {
            if (!PictureIsValid)
                return null;

            // Clearing the path first raises a change notification with null before the file at
            // the same path is overwritten and OnPicture sets the path again.
            BackgroundImagePath = null;
            m_fileStore.EnsureFolderExists(c_imageFolder);

            var imagePath = m_fileStore.PathCombine(c_imageFolder, c_imageFileName);
            m_fileStore.WriteFile(imagePath, PictureBytes);

            // Returns the platform's native path for the stored file, which is what the settings
            // model keeps.
            return m_fileStore.NativePath(imagePath);
        }

        void VerifySignedInUser()
        {
            if (m_authenticationManager.IsSignedIn) 
            {
                // Only reached when signed in, the one case where User is read for the email.
                UserEmail = m_authenticationManager.User.Email.Value;
				AccountButtonText = "Signed In";
            }
            else 
            {
                UserEmail = "Not Signed In";
				AccountButtonText = "Sign In";
            }
        }

#endregion

#region presentation strings

		public string AccountHeader { get { return "Account"; } }
		public string AlgorithmHeader { get { return "Algorithm"; } }
		public string AlgorithmText { get { return "Spaced Repetition"; } }
		public string RandomizeOrderText { get { return "Shuffle"; } }

		public string BackgroundHeader { get { return "Background Image"; } }
		public string BackgroundText { get { return "Background"; } }

#endregion

    }
}
