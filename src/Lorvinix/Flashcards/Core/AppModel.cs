/*
 * Sets up the flashcards app's service container and turns word-list syncing into app-level
 * events. Initialize registers MvvmCross factories, most of which build their object only when
 * first resolved. What matters is the order of first use: creating the sync manager pulls in the
 * user event manager, the endpoint provider and the document manager. Initialize returns while
 * InitializeAsync carries on in the background. StartSync and the sync manager's StateChanged
 * handler report outcomes through the SyncFinished and SyncFailed events that IFlashcardsApp
 * callers listen to.
 */
using System;
using Libronix.DigitalLibrary.Documents;
using Libronix.DigitalLibrary.Documents.WordList;
using Libronix.Utility;
using Libronix.Utility.Data;
using Libronix.Utility.Logging;
using Libronix.Utility.Net;
using Libronix.Utility.Preferences;
using Lorvinix.AccountServices.V1.Client;
using Lorvinix.Flashcards.Models;
using Lorvinix.Flashcards.WordLists;
using Lorvinix.Mobile;
using Lorvinix.Mobile.Accounts;
using Lorvinix.Mobile.Accounts.ViewModels;
using Lorvinix.Mobile.Lifecycle;
using Lorvinix.Mobile.Sync;
using Lorvinix.Mobile.ViewModels;
using Lorvinix.Mobile.ViewModels.Services;
using Lorvinix.Sync.Client;
using Lorvinix.UserEvents.Client;
using Lorvinix.UserEvents.Manager;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Lorvinix.Flashcards.Core
{
	public class AppModel<TMainViewModel> : AuthenticatedAppModel, IFlashcardsApp where TMainViewModel:IMvxViewModel
	{
		private static readonly Logger Log = LogManager.GetLogger("AppModel");
		
		/// <summary>
		/// Exposes the generic argument so view models that only see IFlashcardsApp can navigate to
		/// the main screen.
		/// </summary>
		public Type MainViewModelType
	{
		get {
			return typeof(TMainViewModel);
		}
	}
		
		#region IFlashcardsApp
		/// <summary>
		/// When signed in, starts a default sync unless one is already running; a running sync
		/// reports later through SyncManager_OnStateChanged when it reaches Idle or Error. When
		/// signed out there is nothing to sync, so SyncFinished is raised at once with null args
		/// and listeners still see completion.
		/// </summary>
		public void StartSync()
		{
			if(Mvx.Resolve<AuthenticationManager>().IsSignedIn)
			{
				SyncManager wordListSyncManager = Mvx.Resolve<SyncManager>();
				if(wordListSyncManager.State != SyncManagerState.Syncing)
					wordListSyncManager.SyncNow(SyncPurpose.Default);
			}
			else 
			{
				if(SyncFinished != null) SyncFinished(this, null);
			}
		}
		
		public event EventHandler StackChanged;
		public event EventHandler SyncFinished;
		public event EventHandler SyncFailed;
		#endregion IFlashcardsApp
		
		public override void Initialize ()
		{
			// Registered before base.Initialize so they are already available to anything that
			// resolves them during the base setup.
			Mvx.RegisterSingleton<ApplicationInfo>(() => ProductConfiguration.Instance);
			Mvx.RegisterSingleton<AccountsApplicationInfo>(() => ProductConfiguration.Instance);
			
			base.Initialize ();

			var documentKinds = new[] { WordListDocument.DocumentKind };

			Mvx.RegisterSingleton<WordListManager>(() => (WordListManager)Mvx.Resolve<DocumentManager>().GetDocumentKindManager(WordListDocument.DocumentKind));
			// The document manager is keyed by the user Id read when it is first resolved. It
			// accepts every name (n => true) and handles only the word-list kind, which the
			// WordListManager registration above casts from its kind manager.
			Mvx.RegisterSingleton<DocumentManager>(() => new DocumentManager(CreateUserDataConnectorProviderFactory("Documents/Documents"),
				Mvx.Resolve<AuthenticationManager>().User.Id.ToString(), n => true, null, documentKinds));
			Mvx.RegisterSingleton<UserEventManager>(CreateUserEventManager);
			Mvx.RegisterSingleton<SyncManager>(CreateSyncManager);
			Mvx.RegisterSingleton<AccountServicesClient>(()=>Mvx.Resolve<ServiceClientFactory>().CreateAccountServicesClient());
			// Resolve<SyncManager> and Resolve<UserEventManager> are passed as delegates, not
			// instances, so those objects are created when AppSyncManager asks for them rather
			// than when it is constructed.
			Mvx.RegisterSingleton<AppSyncManager>(() => new AppSyncManager(Mvx.Resolve<IApplicationLifecycle>(), Mvx.Resolve<AuthenticationManager>(), Mvx.Resolve<SyncManager>, Mvx.Resolve<UserEventManager>));
			Mvx.LazyConstructAndRegisterSingleton<IServiceEndpointProvider, ServiceEndpointProvider>();
			Mvx.LazyConstructAndRegisterSingleton<IPreferencesManager, UserPreferencesManager>();
			Mvx.LazyConstructAndRegisterSingleton<IStackManager, WordListStackManager>();
			Mvx.LazyConstructAndRegisterSingleton<UserSettingsModel, UserSettingsModel>();
			Mvx.LazyConstructAndRegisterSingleton<IStringResourcesService, StringResourcesService>();

			// Must come before any view model is built, since IntroViewModel, SignInViewModel and
			// RegisterUserAccountViewModel take IFlashcardsApp in their constructors.
			Mvx.RegisterSingleton<IFlashcardsApp>(this);
			
			var authenticationManager = Mvx.Resolve<AuthenticationManager>();
			if (authenticationManager.IsSignedIn)
			{
				// Only requested for an existing session.
				authenticationManager.RefreshUser();
			}

			RegisterAppStart(new AuthenticatedAppStart<TMainViewModel, IntroViewModel>(authenticationManager));
			FinishInitialization ();
			// Not awaited: Initialize returns while device registration and the update manager
			// start continue.
			InitializeAsync();
		}
		
		/// <summary>
		/// Runs strictly in order, so sync manager setup waits until device registration and the
		/// update manager start have both completed.
		/// </summary>
		private async void InitializeAsync()
		{
			await RegisterDevice();
			await StartUpdateManager();
			Mvx.Resolve<AppSyncManager>().SetupSyncManager();
		}
		
		/// <summary>
		/// Builds the user event service client with a two-minute default timeout, taking its base
		/// URI from the endpoint provider under the UserEventServiceBaseUri key.
		/// </summary>
		private UserEventManager CreateUserEventManager()
		{
			var requestSettings = new WebServiceRequestSettings {
				UserAgent = Mvx.Resolve<ApplicationInfo>().UserAgent,
				CookieManager = Mvx.Resolve<CookieManager>(),
				Disable100Continue = true,
				DisableNagleAlgorithm = true,
				DefaultTimeout = TimeSpan.FromMinutes(2.0)
			};

			var baseUri = Mvx.Resolve<IServiceEndpointProvider>().GetUri("UserEventServiceBaseUri", "");
			var serviceClient = new UserEventServiceClient(baseUri, new UserEventServiceClientSettings{ RequestSettings = requestSettings }, null);
			return new UserEventManager(CreateUserDataConnectorProviderFactory("UserEventManager"), serviceClient);
		}

		/// <summary>
		/// Runs through the lazy singleton registration. Sync requests get a five-minute timeout
		/// and their own connection group, unlike the user event client. Subscribing to
		/// StateChanged here is what feeds this class's SyncFinished and SyncFailed events.
		/// </summary>
		private SyncManager CreateSyncManager()
		{
			using (LogUtility.TimedInfo(Log, "Creating new sync manager."))
			{
				var syncManager = new SyncManager();
				var requestSettings = new WebServiceRequestSettings {
					UserAgent = Mvx.Resolve<ApplicationInfo>().UserAgent,
					CookieManager = Mvx.Resolve<CookieManager>(),
					ConnectionGroupName = "SyncManager",
					Disable100Continue = true,
					DisableNagleAlgorithm = true,
					DefaultTimeout = TimeSpan.FromMinutes(5.0)
				};

				var userEventManager = Mvx.Resolve<UserEventManager>();
				var serviceEndpointProvider = Mvx.Resolve<IServiceEndpointProvider>();
				AddSyncClients(syncManager, requestSettings, userEventManager, serviceEndpointProvider);

				syncManager.StateChanged += SyncManager_OnStateChanged;
				return syncManager;
			}
		}
		
		/// <summary>
		/// Older-protocol clients are wrapped in SyncV2Client adapters, while V3 clients are added
		/// as they are. Resolving DocumentManager here means creating the sync manager also creates
		/// the document manager.
		/// </summary>
		private void AddSyncClients(SyncManager syncManager, WebServiceRequestSettings requestSettings, UserEventManager userEventManager, IServiceEndpointProvider serviceEndpointProvider)
		{
			var documentKindManager = Mvx.Resolve<DocumentManager>().GetDocumentKindManager(WordListDocument.DocumentKind);
			var syncClients = documentKindManager.CreateSyncClients(requestSettings, userEventManager, serviceEndpointProvider);
			foreach (var syncClient in syncClients)
			{
				syncManager.AddClient(new SyncV2Client(syncClient));
			}
			
			// Sync V3
			foreach (var client in documentKindManager.CreateSyncV3Clients(requestSettings, userEventManager, serviceEndpointProvider)) 
			{
				syncManager.AddClient(client);
			}
		}

		/// <summary>
		/// Scopes the base user-data connector factory to a subpath, so documents and user events
		/// are stored apart.
		/// </summary>
		private IConnectorProviderFactory CreateUserDataConnectorProviderFactory(string path)
		{
			return CreateUserDataConnectorProviderFactory().WithSubpath(path);
		}
		
		/// <summary>
		/// Only two states raise events: Error raises SyncFailed and Idle raises SyncFinished.
		/// Every other state is just logged.
		/// </summary>
		private void SyncManager_OnStateChanged(object sender, GenericEventArgs<SyncManagerState> e)
		{
			Log.Info("SyncManager state: {0}", e.Value);

			if (e.Value == SyncManagerState.Error)
			{
				if(SyncFailed != null) SyncFailed(this, null);
			}

			if(e.Value == SyncManagerState.Idle && SyncFinished != null)
			{
				SyncFinished(this, null);
			}
		}
	}
}
