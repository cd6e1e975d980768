/*
 * Wraps one Section of a stack for display, writing IsEnabled changes straight through to the
 * model.
 */
using Libronix.Globalization;
using Libronix.Utility;
using Lorvinix.Flashcards.Models;
using MvvmCross.Core.ViewModels;

namespace Lorvinix.Flashcards.Core
{
	public class SectionViewModel : MvxViewModel
	{
		public static readonly string IsEnabledProperty = "IsEnabled";
		private readonly Section m_section;
		
		public string Title
		{
			get{ return m_section.Title.IsNullOrEmpty() ? "Unnamed section" : m_section.Title; }
		}
		public bool IsEnabled
		{
			get{ return m_section.IsEnabled; }
			set
			{
				// Raises change notification only on a real change, so setting the current value
				// again does nothing.
				if (value != m_section.IsEnabled)
				{
					m_section.IsEnabled = value;
					RaisePropertyChanged(() => IsEnabled);
				}
			}
		}
		internal string SortTitle
		{
			// Null for untitled sections, which SectionsViewModel uses to list them after all
			// titled ones; otherwise it is a sort key for the current culture's language.
			get { return m_section.Title.IsNullOrEmpty() ? null : SortTitleUtility.CreateSortTitle(m_section.Title, Culture.Current.LanguageName); }
		}
		
		public SectionViewModel(Section section)
		{
			m_section = section;
		}
	}
}
