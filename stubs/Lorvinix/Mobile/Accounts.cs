/*
 * Stand-in for the maker's mobile account library (Lorvinix.Mobile.Accounts): the signed-in user,
 * kept in a file across restarts; the app model that registers what the app resolves and keeps its
 * data in the app's storage folder; and the app start that shows the main or the intro view model.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Libronix.Utility;
using Libronix.Utility.Data;
using Lorvinix.AccountServices.V1.Client;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace Lorvinix.Mobile.Accounts
{
    public abstract class AccountsApplicationInfo : ApplicationInfo
    {
        /// <summary>The flag, the consumer and the two settings (the app passes false, its consumer, null
        /// and null) mean nothing to the plain account service that stands in here.</summary>
        protected AccountsApplicationInfo(string applicationName, bool flag, ConsumerInfo consumerInfo, object setting1, object setting2)
            : base(applicationName)
        {
        }
    }

    /// <summary>The app's credentials with the account service, which the plain one doesn't ask for.</summary>
    public sealed class ConsumerInfo
    {
        public ConsumerInfo(string token, string secret)
        {
        }
    }

    public sealed class User
    {
        public int Id { get; set; }
        public EmailAddress Email { get; set; }
    }

    public sealed class EmailAddress
    {
        public string Value { get; set; }
    }

    /// <summary>Signs in through the account service, and keeps the signed-in user in a file.</summary>
    public sealed class AuthenticationManager
    {
        readonly string m_path;

        public AuthenticationManager(string path)
        {
            m_path = path;
            if (File.Exists(path))
                User = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
        }

        public event EventHandler AuthenticationStateChanged;

        public bool IsSignedIn => User != null;

        public User User { get; private set; }

        public void SignIn(string email, string password)
        {
            var userId = Mvx.Resolve<AccountServicesClient>().SignIn(email, password);
            User = new User { Id = userId, Email = new EmailAddress { Value = email.Trim() } };
            JsonFile.Write(m_path, User);
            AuthenticationStateChanged.Raise(this);
        }

        /// <summary>The account service knows nothing more of the user than is kept here.</summary>
        public void RefreshUser()
        {
        }
    }

    /// <summary>The app's model. Its data is kept under Lorvinix/ in the app's storage folder
    /// (SpecialFolder.Personal, $HOME/Documents on Linux), each user's under Users/{user id}/.</summary>
    public abstract class AuthenticatedAppModel : MvxApplication
    {
        static string StorageFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "Lorvinix");

        public override void Initialize()
        {
            Mvx.RegisterSingleton(new AuthenticationManager(Path.Combine(StorageFolder, "Account.json")));
            Mvx.RegisterSingleton(new UserSettings(Path.Combine(StorageFolder, "UserSettings.json")));
            Mvx.RegisterSingleton<IConnectorProviderFactory>(CreateUserDataConnectorProviderFactory);
        }

        /// <summary>The signed-in user's data folder.</summary>
        protected IConnectorProviderFactory CreateUserDataConnectorProviderFactory() =>
            new FolderConnectorProviderFactory(Path.Combine(StorageFolder, "Users", Mvx.Resolve<AuthenticationManager>().User.Id.ToString()));

        /// <summary>No push service stands in here: nothing to register with.</summary>
        protected Task RegisterDevice() => Task.CompletedTask;

        /// <summary>No update service stands in here: nothing to check.</summary>
        protected Task StartUpdateManager() => Task.CompletedTask;

        protected void FinishInitialization()
        {
        }
    }

    /// <summary>Shows the main view model when a user is signed in, else the intro.</summary>
    public sealed class AuthenticatedAppStart<TMainViewModel, TIntroViewModel> : MvxNavigatingObject, IMvxAppStart
        where TMainViewModel : IMvxViewModel
        where TIntroViewModel : IMvxViewModel
    {
        readonly AuthenticationManager m_authenticationManager;

        public AuthenticatedAppStart(AuthenticationManager authenticationManager)
        {
            m_authenticationManager = authenticationManager;
        }

        public void Start(object hint = null)
        {
            if (m_authenticationManager.IsSignedIn)
                ShowViewModel<TMainViewModel>();
            else
                ShowViewModel<TIntroViewModel>();
        }
    }
}
