/*
 * Represents one stack in a list, with title, kind and id fixed at construction. It has commands
 * to open the stack's statistics and to ask the view for a toast about the stats icon. Tutorial
 * stacks open the tutorial screen instead of the statistics screen.
 */
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace Lorvinix.Flashcards.Core
{
    public class StackViewModel : MvxViewModel
    {
        private readonly string m_title;
        private readonly StackKind m_kind;
		private readonly string m_id;
		private readonly MvxCommand m_navigateToItemStatsCommand;
		private bool m_shouldToast;

		public StackViewModel(string title, StackKind kind, string id)
		{
			m_title = title;
			m_kind = kind;
			m_id = id;
			m_navigateToItemStatsCommand = new MvxCommand(NavigateToItemStats);
		}

		/// <summary>
		/// Leaves Id null; for tutorial stacks NavigateToItemStats never uses it.
		/// </summary>
		public StackViewModel(string title, StackKind kind) : this(title, kind, null)
		{}

		public ICommand StatsIconInfo
		{
			// Each get returns a new command instance, unlike NavigateToStatsCommand, which is
			// created once in the constructor.
			get { return new MvxCommand(DisplayStatsIconInfo); }
		}

		public bool ShouldToast
		{
			get
			{
				return m_shouldToast;
			}
			set
			{
				// Only a change to true raises a notification; setting false just clears the flag,
				// so the next true notifies again.
				if (value != m_shouldToast)
				{
					m_shouldToast = value;
					if (value)
					{
						RaisePropertyChanged(() => ShouldToast);
					}
				}
			}
		}

		public ICommand NavigateToStatsCommand
		{
			get { return m_navigateToItemStatsCommand; }
		}

		public string Title
		{
			get { return m_title; }
		}

		public StackKind Kind
		{
			get { return m_kind; }
		}

		public string Id
		{
			get { return m_id; }
		}

		public bool IsTutorial
		{
			get
			{
				return Kind == StackKind.Tutorial;
			}
		}

		public void DisplayStatsIconInfo()
		{
			ShouldToast = true;
		}

		public void NavigateToItemStats()
		{
			if (IsTutorial)
			{
				ShowViewModel<TutorialViewModel>();
				return;
			}
			ShowViewModel<StackStatisticsViewModel>(new { stackId = m_id });
		}

        public static string ShouldToastProperty = "ShouldToast";
    }
}
