/*
 * Stand-in for the maker's mobile view-model library (Lorvinix.Mobile.ViewModels and
 * Lorvinix.Mobile.Accounts.ViewModels): the intro, sign-in and register screens' bases, the app's
 * string resources, and the platform's dialogs (which the platform registers).
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Lorvinix.Mobile.ViewModels.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Lorvinix.Mobile.ViewModels
{
    /// <summary>The platform's dialogs.</summary>
    public interface IUserInteraction
    {
        /// <summary>Asks; true when the user chooses the OK button.</summary>
        Task<bool> ConfirmAsync(string message, string title, string okButton, string cancelButton);
    }

    public abstract class IntroViewModelBase : MvxViewModel
    {
        public MvxCommand SignInCommand => new MvxCommand(ShowSignInView);
        public MvxCommand RegisterCommand => new MvxCommand(ShowRegisterView);

        protected abstract void ShowSignInView();
        protected abstract void ShowRegisterView();
        protected abstract void ShowNextViewModelCore();
    }
}

namespace Lorvinix.Mobile.ViewModels.Services
{
    using Lorvinix.Mobile.ViewModels.Util;

    /// <summary>The app's strings, which the library's screens show.</summary>
    public interface IStringResourcesService
    {
        StringResources StringResources { get; }
    }
}

namespace Lorvinix.Mobile.ViewModels.Util
{
    public sealed class StringResources
    {
        readonly List<ResourceManager> m_resourceManagers;

        public StringResources(IEnumerable<ResourceManager> resourceManagers)
        {
            m_resourceManagers = resourceManagers.ToList();
        }

        /// <summary>The string from the first resources that hold it, or null.</summary>
        public string GetString(string name) =>
            m_resourceManagers.Select(x => x.GetString(name)).FirstOrDefault(x => x != null);
    }
}

namespace Lorvinix.Mobile.Accounts.ViewModels
{
    /// <summary>What the sign-in and register screens share: the two fields, and the message that
    /// tells why the user was refused (from the app's string resources).</summary>
    public abstract class AccountViewModelBase : MvxViewModel
    {
        readonly AuthenticationManager m_authenticationManager;
        string m_errorMessage;

        protected AccountViewModelBase(AuthenticationManager authenticationManager)
        {
            m_authenticationManager = authenticationManager;
        }

        public string Email { get; set; }
        public string Password { get; set; }

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            private set
            {
                m_errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>Refuses an empty field with the named message; else signs in and shows what comes next.</summary>
        protected void SignIn(string refusalMessageName)
        {
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
            {
                ErrorMessage = Mvx.Resolve<IStringResourcesService>().StringResources.GetString(refusalMessageName);
                return;
            }
            ErrorMessage = null;
            m_authenticationManager.SignIn(Email, Password);
            ShowNextViewModelCore();
        }

        protected abstract void ShowNextViewModelCore();
    }

    public abstract class SignInViewModelBase : AccountViewModelBase
    {
        protected SignInViewModelBase(AuthenticationManager authenticationManager, INetworkConnectivityService connectivityService)
            : base(authenticationManager)
        {
        }

        public MvxCommand SignInCommand => new MvxCommand(() => SignIn("SignInFieldsRequired"));
    }

    /// <summary>Registers: the plain account service creates the account when it is first signed in to.</summary>
    public abstract class RegisterUserAccountViewModelBase : AccountViewModelBase
    {
        protected RegisterUserAccountViewModelBase(AuthenticationManager authenticationManager, INetworkConnectivityService connectivityService)
            : base(authenticationManager)
        {
        }

        public MvxCommand RegisterCommand => new MvxCommand(() => SignIn("RegisterFieldsRequired"));
    }
}
