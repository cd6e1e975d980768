/*
 * Loads one stack by id and exposes its sections, sorted by title, for enabling or disabling. Init
 * fills m_stack asynchronously and then raises change notifications for every bound property.
 * Until then StackTitle and SectionViewModels are null. Close saves the enabled-section choices
 * before closing.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using Libronix.Globalization;
using Libronix.Utility;
using Libronix.Utility.Logging;
using Lorvinix.Flashcards.Models;
using MvvmCross.Core.ViewModels;

namespace Lorvinix.Flashcards.Core
{
	public class SectionsViewModel : MvxViewModel
	{
		public static string IsLoadedProperty = "IsLoaded";
		private static readonly Logger Log = LogManager.GetLogger("SectionsViewModel");
		private readonly IStackManager m_stackManager;
		private readonly CancellationTokenSource m_cancellationTokenSource;
		
		private Stack m_stack;
		private bool m_isLoaded;
		public bool IsLoaded
		{
			get{ return m_isLoaded; }
			private set
			{
				if (m_isLoaded != value)
				{
					m_isLoaded = value;
					RaisePropertyChanged(() => IsLoaded);
				}
			}
		}
		
		public static string StackTitleProperty = "StackTitle";
		public string StackTitle { get { return m_stack?.Info.Title; } }
		
		public static string SectionViewModelsProperty = "SectionViewModels";
		public ReadOnlyCollection<SectionViewModel> SectionViewModels
		{
			// Rebuilt on every get, so each read creates new SectionViewModel instances. OrderBy
			// on SortTitle == null puts false before true, so titled sections come first, ordered
			// by their sort keys, and a section titled "" lands after all of them.
			get{ return m_stack == null ? null : m_stack.GetSections().Select(x => new SectionViewModel(x)).OrderBy(x => x.SortTitle == null).ThenBy(x => x.SortTitle).ToReadOnlyCollection(); }
		}
		public SectionsViewModel(IStackManager stackManager)
		{
			m_stackManager = stackManager;
			m_cancellationTokenSource = new CancellationTokenSource();
		}
		
		public async void Init(string stackId)
		{
			if (stackId == null) throw new ArgumentNullException("stackId");

			try
			{
				var token = m_cancellationTokenSource.Token;
				// If the load is cancelled, the catch below only logs it and IsLoaded stays false.
				m_stack = await m_stackManager.LoadStackAsync(stackId, token);
				IsLoaded = true;
				RaiseChangesOnAllProperties();
			}
			catch (OperationCanceledException)
			{
				Log.Debug("StackStatistics Loading Cancelled");
			}
		}
		
		public void Close()
		{
			// Skips saving when no stack was loaded.
			m_stack?.SaveEnabledSections();
			base.Close(this);
		}

		void RaiseChangesOnAllProperties()
			{
				RaisePropertyChanged(() => IsLoaded);
				RaisePropertyChanged(() => StackTitle);
				RaisePropertyChanged(() => SectionViewModels);
			}
	}
}
