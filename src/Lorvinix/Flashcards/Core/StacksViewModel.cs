/*
 * Keeps the list of flashcard stacks shown to the user, built from the stack manager plus a
 * built-in tutorial entry, and filters it by search text. The constructor wires app and
 * authentication events; once signed in, SetStackManager subscribes to stack changes, and every
 * change rebuilds the full list through UpdateTableData, which then replaces StackViewModels. The
 * StackViewModels setter moves PropertyChanged subscriptions to the new visible items, so per-item
 * toast requests reach ShouldToastItem as an index into the visible list. Row-based methods such
 * as DeleteItemAt and NavigateToStatistics also index that visible, possibly filtered, list.
 */
using System;
using Lorvinix.Flashcards.Models;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;
using Lorvinix.Mobile.Accounts;
using Libronix.Utility;
using Libronix.Globalization;
using MvvmCross.Platform;
using Lorvinix.Mobile.ViewModels;
using MvvmCross.Plugins.WebBrowser;

namespace Lorvinix.Flashcards.Core
{
	public class StacksViewModel : MvxViewModel
	{
		/// <summary>
		/// Fired when a sync completes successfully.
		/// </summary>
		public event EventHandler SyncFinished;
		/// <summary>
		/// Fired when a sync attempt fails.
		/// </summary>
		public event EventHandler SyncFailed;

		readonly AuthenticationManager m_authenticationManager;
		readonly IFlashcardsApp m_flashcardApplication;

		IStackManager m_stackManager;

		List<StackViewModel> m_allStackInfos;
		string m_searchTextField;
		int m_selectedItem;
		/// <summary>
		/// -1 means no item is waiting for a toast; any other value is an index into
		/// StackViewModels.
		/// </summary>
		int m_shouldToastItem = -1;

		/// <summary>
		/// The list currently shown; it is the same list as m_allStackInfos until a search narrows
		/// it.
		/// </summary>
		List<StackViewModel> m_visibleStackViewModels;
		readonly UserSettingsModel m_userSettings;

		public StacksViewModel (
			IFlashcardsApp flashcardApplication,
			AuthenticationManager authenticationManager,
			UserSettingsModel userSettingsModel)
		{
			m_flashcardApplication = flashcardApplication;
			m_authenticationManager = authenticationManager;
			m_userSettings = userSettingsModel;

			m_allStackInfos = new List<StackViewModel> ();
			m_visibleStackViewModels = new List<StackViewModel> ();

			// App-level stack changes rebuild the list; the two sync events are relayed with this
			// view model as sender and null event args.
			m_flashcardApplication.StackChanged += (sender, e) => { UpdateTableData (); };
			m_flashcardApplication.SyncFailed += (sender, e) => {
				if (SyncFailed != null)
					SyncFailed (this, null);
			};
			m_flashcardApplication.SyncFinished += (sender, e) => {
				if (SyncFinished != null)
					SyncFinished (this, null);
			};
			// When signed in, SetStackManager already builds the list with the tutorial included,
			// so the constructor returns before the tutorial-only setup below. Otherwise it waits
			// for sign-in to attach a stack manager and meanwhile shows just the tutorial, unless
			// the user has deleted it.
			if (m_authenticationManager.IsSignedIn) {
				var stackManager = Mvx.Resolve<IStackManager> ();
				SetStackManager (stackManager);
				return;
			} else {
				m_authenticationManager.AuthenticationStateChanged += (sender, e) => {
					if (m_authenticationManager.IsSignedIn) {
						var stackManager = Mvx.Resolve<IStackManager>();
						SetStackManager(stackManager);
					}
				};
			}

			if (!TutorialIsDeleted)
			{
				m_allStackInfos.Add(s_tutorialStackInfo);
			}

			StackViewModels = m_allStackInfos;
		}

		public bool IsSignedIn {
			get {
				return m_authenticationManager.IsSignedIn;
			}
		}

		public bool TutorialIsDeleted {
			get { return m_userSettings.TutorialIsDeleted; }
		}

		public List<StackViewModel> StackViewModels {
			get {
				return m_visibleStackViewModels;
			}
			// Unsubscribing from the old items before the swap stops items that are no longer
			// visible from reporting toast requests; the new items are then subscribed.
			set {
				UnbindItems(m_visibleStackViewModels);
				m_visibleStackViewModels = value;
				BindItems(m_visibleStackViewModels);
				RaisePropertyChanged(() => StackViewModels);
			}
		}

		/// <summary>
		/// Gets a command for dealing with a list item being tapped
		/// </summary>
		/// <value>The list item clicked command.</value>
		public ICommand NavigateToItemCommand {
			// Builds a new command object on each read, unlike AddCommand, which is created once
			// and cached.
			get {
				return new MvxCommand<StackViewModel> (NavigateToItem);
			}
		}

		/// <summary>
		/// Gets a command for dealing with a list item being selected.
		/// </summary>
		/// <value>The select item command.</value>
		public ICommand SelectItemCommand {
			get {
				return new MvxCommand<StackViewModel> (SelectItem);
			}
		}

		/// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		/// <value>The selected item.</value>
		public int SelectedItem {
			get { return m_selectedItem; }
			set {
				m_selectedItem = value;
				RaisePropertyChanged (() => SelectedItem);
			}
		}

		public static string SelectedItemProperty = "SelectedItem";

		public int ShouldToastItem {
			get { return m_shouldToastItem; }
			set { 
				// Notification is raised only for a new value other than -1, so resetting to -1 is
				// silent and the same index can later be raised again.
				if (value != m_shouldToastItem) {
					m_shouldToastItem = value;
					if (value != -1)
						RaisePropertyChanged (() => ShouldToastItem);
				}
			}
		}

		public static string ShouldToastItemProperty = "ShouldToastItem";

		public string SearchTextField {
			get { return m_searchTextField; }
			set { 
				if (m_searchTextField != value) {
					m_searchTextField = value;
					RaisePropertyChanged (() => SearchTextField);
					OnSearchForStack (value);
				}
			}
		}

		public ICommand AddCommand {
			get { return m_addCommand ?? (m_addCommand = new MvxCommand (DoAdd)); }
		}

		public void NavigateToItem(StackViewModel info)
		{
			if (info.IsTutorial)
			{
				ShowViewModel<TutorialViewModel> ();
			}
			else
			{
				ShowViewModel<FlashcardViewModel>(new { stackId = info.Id });
			}
		}

		/// <summary>
		/// Selects the item.
		/// </summary>
		/// <param name="info">Info.</param>
		public void SelectItem(StackViewModel info)
		{
			// Stores the index in the visible list of the item whose Id matches; FindIndex gives
			// -1 when none matches.
			SelectedItem = StackViewModels.FindIndex (itemInfo => itemInfo.Id == info.Id);
		}

		/// <summary>
		/// Sets the stack source.
		/// </summary>
		/// <param name="stackManager">Stack manager.</param>
		void SetStackManager(IStackManager stackManager) {
			// Detaching from the previous manager first means a replaced manager no longer
			// triggers rebuilds; the list is rebuilt once before subscribing to the new one.
			if (m_stackManager != null)
				m_stackManager.StackChanged -= OnStackChanged;
			m_stackManager = stackManager;
			UpdateTableData ();
			m_stackManager.StackChanged += OnStackChanged;
		}

		void BindItems (IEnumerable<StackViewModel> items)
		{
			foreach (var item in items) {
				item.PropertyChanged += ItemViewModelPropertyChanged;
			}
		}

		void UnbindItems (IEnumerable<StackViewModel> items)
		{
			foreach (var item in items) {
				item.PropertyChanged -= ItemViewModelPropertyChanged;
			}
		}

		void ItemViewModelPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == StackViewModel.ShouldToastProperty) {
				var itemViewModel = (StackViewModel)sender;
				// After the index is recorded, the item's flag is cleared; the PropertyChanged
				// this raises comes back here with ShouldToast false and is ignored.
				if (itemViewModel.ShouldToast) {
					ShouldToastItem = StackViewModels.IndexOf (itemViewModel);
					itemViewModel.ShouldToast = false;
				}
			}
		}

		/// <summary>
		/// Navigates to the flashcard stack's statistics.
		/// </summary>
		/// <param name="row">Row.</param>
		public void NavigateToStatistics(int row)
		{
			// The row indexes the visible list, so it must come from the current, possibly
			// filtered, display.
			StackViewModels [row].NavigateToItemStats ();
		}

		/// <summary>
		/// Called when a search should happen.
		/// </summary>
		/// <param name="searchString">Search string.</param>
		public void OnSearchForStack(string searchString)
		{
			// Case-insensitive substring match that always starts from m_allStackInfos rather than
			// the visible list; for example "gre" keeps "Greek Nouns" and drops "Hebrew". An empty
			// string keeps every stack.
			StackViewModels = m_allStackInfos.Where (s => s.Title.ToLower ().Contains (searchString.ToLower ())).ToList();
		}

		/// <summary>
		/// Deletes the item at the given row
		/// </summary>
		/// <param name="row">Row.</param>
		public void DeleteItemAt (int row)
		{
			// The tutorial is removed locally and its deletion stored in user settings so later
			// rebuilds leave it out. A normal stack is deleted through the stack manager, and this
			// method does not rebuild the list for it.
			if (StackViewModels[row].IsTutorial)
			{
				m_userSettings.TutorialIsDeleted = true;
				m_allStackInfos.Remove(StackViewModels[row]);
				UpdateTableData();
			}
			else 
			{
				m_stackManager.DeleteStack (StackViewModels[row].Id);
			}
		}

		public void StartSync() {
			m_flashcardApplication.StartSync ();
		}

		void OnStackChanged (object sender, EventArgs args)
		{
			UpdateTableData ();
		}
			
		private async void DoAdd()
		{
			string message = "Add a stack by creating a Word List in Lorvinix Bible Software on the desktop.";
			string title = "New Stack";

			string okButton = "Learn More";
			string cancelButton = "Cancel";

			var userInteraction = Mvx.Resolve<IUserInteraction>();

			// Opens the web page only if the user picks the confirm button; being async void, the
			// command returns at the await, before the user answers.
			if (await userInteraction.ConfirmAsync(message, title, okButton, cancelButton))
			{
				var browserTask = Mvx.Resolve<IMvxWebBrowserTask>();
				browserTask.ShowWebPage("https://www.vendor.example/mobile/flashcards");
			}
		}

		/// <summary>
		/// Updates the table data from the current IStackManager
		/// </summary>
		void UpdateTableData()
		{
			IEnumerable<StackViewModel> stackViewModels;
			if (m_stackManager == null)
			{
				// Without a stack manager only the tutorial, if not deleted, is listed.
				stackViewModels = new StackViewModel[0];
			}
			else
			{
				stackViewModels = m_stackManager.GetStackInfos().Select(stackInfo => new StackViewModel(stackInfo.Title, StackKind.Normal, stackInfo.StackId));
			}

			if (!TutorialIsDeleted)
			{
				stackViewModels = stackViewModels.Append(s_tutorialStackInfo);
			}

			// Sorts by StackKind's numeric order first, then by a culture-aware sort title made
			// from each Title. The rebuilt full list becomes the visible list, so a search filter
			// is not reapplied here.
			m_allStackInfos = stackViewModels.OrderBy(item => item.Kind).ThenBy(item => SortTitleUtility.CreateSortTitle(item.Title, Culture.Current.LanguageName)).ToList();

			StackViewModels = m_allStackInfos;
		}

		/// <summary>
		/// One instance shared by all StacksViewModel objects; DeleteItemAt removes it from
		/// m_allStackInfos by reference.
		/// </summary>
		private static readonly StackViewModel s_tutorialStackInfo = new StackViewModel("Tutorial: Using Flashcards", StackKind.Tutorial, null);

		MvxCommand m_addCommand;
	}
}
