/*
 * Adds a terms-and-conditions link to the shared registration screen. Once registration completes,
 * it navigates to the app's main view model type rather than a fixed one.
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
	public sealed class RegisterUserAccountViewModel : RegisterUserAccountViewModelBase
	{
		private readonly Type m_mainViewModelType;
		
		private MvxCommand m_showTermsCommand;

		public RegisterUserAccountViewModel(AuthenticationManager authenticationManager, INetworkConnectivityService connectivityService, IFlashcardsApp app) : base(authenticationManager, connectivityService)
		{
			m_mainViewModelType = app.MainViewModelType;
		}
		
		public MvxCommand ShowTermsCommand
		{
			get{ return m_showTermsCommand ?? (m_showTermsCommand = new MvxCommand(ShowTermsAndConditions)); }
		}
		
		public void ShowTermsAndConditions()
		{
			// Opens the terms URL from ApplicationInfo in the platform web browser, resolving both
			// at call time.
			Mvx.Resolve<IMvxWebBrowserTask>().ShowWebPage(Mvx.Resolve<ApplicationInfo>().TermsAndConditionsUrl);
		}

		protected override void ShowNextViewModelCore()
		{
			this.ShowViewModel(m_mainViewModelType);
		}
	}
}
