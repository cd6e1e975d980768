/*
 * Creates the stacks and settings view models that back the two tabs, passing each the injected
 * services it needs; both properties raise change notifications when replaced.
 */
using MvvmCross.Core.ViewModels;
using Lorvinix.Mobile.Accounts;
using MvvmCross.Plugins.PictureChooser;
using MvvmCross.Plugins.File;

namespace Lorvinix.Flashcards.Core
{
	public class TabViewModel : MvxViewModel
	{
		SettingsViewModel m_settingsTableViewModel;
		StacksViewModel m_stacksTableViewModel;
		public TabViewModel (IFlashcardsApp flashcardApplication, AuthenticationManager authenticationManager, UserSettingsModel userSettingsModel, IMvxPictureChooserTask pictureChooser, IMvxFileStore fileStore)
		{
			// The stacks and settings view models share the same authentication manager and user
			// settings instances.
			StacksTable = new StacksViewModel (flashcardApplication, authenticationManager, userSettingsModel);
			SettingsTable = new SettingsViewModel(authenticationManager, userSettingsModel, pictureChooser, fileStore);
		}

		public StacksViewModel StacksTable 
		{ 
			get { return m_stacksTableViewModel; }
			set 
			{
				m_stacksTableViewModel = value;
				RaisePropertyChanged (() => StacksTable);
			}
		}

		public SettingsViewModel SettingsTable
		{ 
			get { return m_settingsTableViewModel; }
			set 
			{ 
				m_settingsTableViewModel = value;
				RaisePropertyChanged (() => SettingsTable);
			}
		}
	}
}
