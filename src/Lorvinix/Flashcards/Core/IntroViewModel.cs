/*
 * Drives the intro carousel shown before sign-in. A fixed list of five messages rotates every five
 * seconds, and the user can also jump to one by index through SelectMessageCommand. After sign-in
 * or registration, flow moves to the main view model type supplied by IFlashcardsApp.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Libronix.Utility;
using Libronix.Utility.Logging;
using Lorvinix.Mobile;
using MvvmCross.Core.ViewModels;

namespace Lorvinix.Flashcards.Core
{
	public sealed class IntroViewModel : Lorvinix.Mobile.ViewModels.IntroViewModelBase
	{
		public static string SelectedMessageProperty = "SelectedMessage";
		private readonly Type m_mainViewModelType;
		private readonly ReadOnlyCollection<IntroMessage> m_messages;
		private readonly DelayedTaskCaller m_messageSwitcherCaller;
		
		private MvxCommand<int> m_selectMessageCommand;
		private int m_selectedMessageIndex;

		public IntroViewModel(IFlashcardsApp app)
		{
			m_mainViewModelType = app.MainViewModelType;
			
			m_messages = new []{
				new IntroMessage("master-vocabulary", "Master Vocabulary", "Study the Bible’s original languages with Greek, Hebrew, and Aramaic flashcards."),
				new IntroMessage("hone-your-skills", "Hone Your Skills", "See the difficult words more frequently until you’ve mastered them."),
				new IntroMessage("track-your-progress", "Track Your Progress", "View in-depth statistics to show how far you’ve come and where to focus your time."),
				new IntroMessage("hear-the-words", "Hear the Words", "Listen to each word with in-app audio pronunciation."),
				new IntroMessage("sync-from-lorvinix", "Sync from Lorvinix", "Create, edit, and sort your word lists from Lorvinix Bible Software, and sync them instantly"),
			}
			.AsReadOnly();
			
			m_selectedMessageIndex = 0;

			if (m_messages.Count > 1)
			{
				// TaskScheduler.FromCurrentSynchronizationContext needs a synchronization context,
				// so this view model must be constructed on the UI thread; the switch callback
				// then runs there.
				m_messageSwitcherCaller = new DelayedTaskCaller(TimeSpan.FromSeconds(5), SwitchToNextMessage, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
				m_messageSwitcherCaller.CallSoon();
			}
		}
		
		public MvxCommand<int> SelectMessageCommand
		{
			// The command passes its index straight to SwitchToMessage, so the index must lie in
			// 0..Messages.Count-1 or SelectedMessage will throw.
			get{ return m_selectMessageCommand ?? (m_selectMessageCommand = new MvxCommand<int>(SwitchToMessage)); }
		}
		
		public ReadOnlyCollection<IntroMessage> Messages
		{
			get { return m_messages; }
		}

		public IntroMessage SelectedMessage
		{
			get {
				return m_messages[m_selectedMessageIndex];
			}
		}

		protected override void ShowSignInView()
		{
			ShowViewModel<SignInViewModel>();
		}

		protected override void ShowRegisterView()
		{
			ShowViewModel<RegisterUserAccountViewModel>();
		}
		
		protected override void ShowNextViewModelCore()
		{
			this.ShowViewModel(m_mainViewModelType);
		}
		
		void SwitchToNextMessage()
		{
			// Wraps around: with five messages, index 4 goes to (4 + 1) % 5 = 0.
			SwitchToMessage((m_selectedMessageIndex + 1) % m_messages.Count);
		}
		
		void SwitchToMessage(int index)
		{
			m_selectedMessageIndex = index;
			RaisePropertyChanged(() => SelectedMessage);
			// Re-arms the delayed caller so rotation continues after both timed and user-chosen
			// switches.
			m_messageSwitcherCaller.CallSoon();
		}
	}
}
