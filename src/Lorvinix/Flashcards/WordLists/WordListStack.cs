/*
 * Presents one word-list document as a flashcard stack. Its sections are the distinct Section
 * values of the document's entries, and the enabled subset is kept through the shared
 * WordListSectionProvider, where a missing or all-enabled record means every section. Cards come
 * from the word-list manager's memorization statuses, filtered to enabled sections. Entry-added
 * events from the document become CardsAdded, and section-provider changes become
 * EnabledSectionsChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

using Libronix.DigitalLibrary.Documents;
using Libronix.DigitalLibrary.Documents.MemorizationUtility;
using Libronix.DigitalLibrary.Documents.WordList;
using Libronix.Utility;
using Lorvinix.Flashcards.Models;

namespace Lorvinix.Flashcards.WordLists
{
	sealed class WordListStack : Stack
	{
		public WordListStack(
			WordListManager manager,
			WordListDocument document,
			WordListSectionProvider sectionProvider)
			: base(WordListStackManager.ToStackInfo(document.Info))
		{
			m_manager = manager;
			m_document = document;
			m_document.EntryAdded += OnEntryAdded;
			m_document.EntriesAdded += OnEntriesAdded;
			m_sectionProvider = sectionProvider;
			// The weak subscription held in m_subscription keeps the provider from holding this
			// stack alive; any provider change, for any document id, raises EnabledSectionsChanged
			// here.
			m_subscription = EventInfoUtility.WeakSubscribe(
				WordListSectionProvider.EnabledSectionsChangedEvent, m_sectionProvider, this,
				(t, s, e) => t.RaiseEnabledSectionsChanged());
		}

		public override ReadOnlyCollection<Section> GetSections()
		{
			var enabledSections = GetEnabledSections();
			return GetAllSections()
				.Select(x => new Section(this, x, enabledSections.Contains(x)))
				.ToReadOnlyCollection();
		}

		public override ReadOnlyCollection<Card> GetCards()
		{
			var enabledSections = GetEnabledSections();
			return m_manager
				.GetWordListMemorizationStatusesForDocumentId(m_document.Info.DocumentId, m_document.GetEntryFromId)
				.Where(x => enabledSections.Contains(x.Entry.Section))
				.Select(x =>
					(Card)new WordListCard(x.Entry)
					{
						LearningStatus = x.LearningStatus,
						ModifiedDate = x.ModifiedDate
					})
				.ToReadOnlyCollection();
		}

		/// <summary>
		/// UpdateStatistics in the stack manager reads entry.Document, so each entry is given this
		/// document before it is wrapped.
		/// </summary>
		public override ReadOnlyCollection<Card> GetCardsWithoutMemorizationStatus()
		{
			var entries = m_manager.GetWordListEntriesWithoutMemorizationStatus(m_document.Info.DocumentId);
			foreach (var entry in entries)
				entry.Document = m_document;
			return entries
				.Select(x => (Card)new WordListCard(x))
				.ToReadOnlyCollection();
		}

		/// <summary>
		/// Add or Remove returns false when the title is already in the wanted state, and then
		/// nothing is written; for example, enabling an already enabled section saves nothing.
		/// </summary>
		protected override void SetSectionEnabledCore(string title, bool isEnabled)
		{
			var sections = GetEnabledSections();
			var wasSet = isEnabled ? sections.Add(title) : sections.Remove(title);
			if (wasSet)
				SetEnabledSections(sections);
		}

		/// <summary>
		/// Writes an all-enabled record only if the document has none yet, so an existing choice is
		/// kept and HasSectionsSet becomes true.
		/// </summary>
		protected override void SaveEnabledSectionsCore()
		{
			var sections = m_sectionProvider.GetEnabledSections(m_document.Info.DocumentId);
			if (sections != null)
				return;
			sections = new WordListEnabledSections();
			m_sectionProvider.SetEnabledSections(m_document.Info.DocumentId, sections);
		}

		void OnEntryAdded(object sender, GenericEventArgs<WordListEntry> e)
		{
			var cards = new[] { ToCard(e.Value) }.ToReadOnlyCollection();
			RaiseCardsAdded(cards);
		}

		void OnEntriesAdded(object sender, GenericEventArgs<ReadOnlyCollection<WordListEntry>> e)
		{
			var cards = e.Value.Select(ToCard).ToReadOnlyCollection();
			RaiseCardsAdded(cards);
		}

		ISet<string> GetEnabledSections()
		{
			var sections = m_sectionProvider.GetEnabledSections(m_document.Info.DocumentId);
			if (sections != null && !sections.AllSectionsEnabled)
				return sections.EnabledSections.ToSet();
			return GetAllSections();
		}

		/// <summary>
		/// Stores the all-enabled form when the set equals every current section, so sections added
		/// later are enabled too; otherwise it stores the explicit list.
		/// </summary>
		void SetEnabledSections(ISet<string> sections)
		{
			var wordListSections = new WordListEnabledSections();
			if (sections.SetEquals(GetAllSections()))
				wordListSections.AllSectionsEnabled = true;
			else
				wordListSections.EnabledSections = sections.ToReadOnlyCollection();
			m_sectionProvider.SetEnabledSections(m_document.Info.DocumentId, wordListSections);
		}

		ISet<string> GetAllSections() =>
			m_document
				.GetEntries()
				.Select(x => x.Section)
				.ToSet();

		static Card ToCard(WordListEntry entry) =>
			new WordListCard(entry);

		readonly WordListManager m_manager;
		readonly WordListDocument m_document;
		readonly WordListSectionProvider m_sectionProvider;

		readonly Scope m_subscription;
	}
}
