/*
 * Extends the shared sign-in screen with a lost-password link. A signed-in user is sent to the
 * main view model type that IFlashcardsApp reports.
 */
using System;
using Lorvinix.Mobile;
using Lorvinix.Mobile.Accounts;
using Lorvinix.Mobile.Accounts.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.WebBrowser;

namespace Lorvinix.Flashcards.Core
{
	public sealed class SignInViewModel : SignInViewModelBase
	{
		private readonly ApplicationInfo m_applicationInfo;
		private readonly Type m_mainViewModelType;
		
		private MvxCommand m_lostPasswordCommand;

		public SignInViewModel(AuthenticationManager authenticationManager, INetworkConnectivityService connectivityService, ApplicationInfo applicationInfo, IFlashcardsApp app) : base(authenticationManager, connectivityService)
		{
			m_applicationInfo = applicationInfo;
			m_mainViewModelType = app.MainViewModelType;
		}

		public MvxCommand LostPasswordCommand
		{
			get{ return m_lostPasswordCommand ?? (m_lostPasswordCommand = new MvxCommand(HandleLostPassword)); }
		}

		public void HandleLostPassword()
		{
			// Opens the lost-password URL from the ApplicationInfo injected at construction in the
			// platform browser.
			Mvx.Resolve<IMvxWebBrowserTask>().ShowWebPage(m_applicationInfo.LostPasswordUrl);
		}

		protected override void ShowNextViewModelCore()
		{
			// Uses the non-generic ShowViewModel, since the target type is only known at run time.
			this.ShowViewModel(m_mainViewModelType);
		}
	}
}
