/*
 * Implements the stack manager over word-list documents: each document of the word-list kind is a
 * stack whose id is its document id. Loading opens the document on a worker task and wraps it in a
 * WordListStack that shares one WordListSectionProvider. Memorization status, statistics and
 * deletion queries are passed to the WordListManager by id or through the card's entry. Any
 * DocumentChanged from the document manager is forwarded as StackChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Libronix.DigitalLibrary.Documents;
using Libronix.DigitalLibrary.Documents.MemorizationUtility;
using Libronix.DigitalLibrary.Documents.WordList;
using Libronix.Utility;
using Libronix.Utility.Preferences;
using Libronix.Utility.Logging;
using Lorvinix.Flashcards.Models;

namespace Lorvinix.Flashcards.WordLists
{
    public class WordListStackManager : IStackManager
    {
        public event EventHandler<EventArgs> StackChanged;

        public WordListStackManager(
			DocumentManager documentManager,
            WordListManager wordListManager,
            IPreferencesManager preferencesManager)
		{
            m_documentManager = documentManager;
            m_wordListManager = wordListManager;
            // One provider is created here and handed to every loaded stack, so a section change
            // on one stack raises EnabledSectionsChanged on every loaded stack through their
            // subscriptions.
            m_sectionProvider = new WordListSectionProvider(preferencesManager);
			m_documentManager.DocumentChanged += OnDocumentChanged;
		}

        public ReadOnlyCollection<StackInfo> GetStackInfos() =>
			m_documentManager
				.GetDocuments(WordListDocument.DocumentKind)
				.Select(ToStackInfo)
				.ToReadOnlyCollection();

        public StackInfo GetStackInfo(string stackId)
        {
            return ToStackInfo(m_documentManager.GetDocumentInfo(stackId));
        }
        /// <summary>
        /// Cancellation is checked before and after opening the document; once the stack is built
        /// the token is no longer consulted, and a cancelled token makes awaiting the task throw an
        /// OperationCanceledException.
        /// </summary>
        public Task<Stack> LoadStackAsync(string stackId, CancellationToken ct)
		{
            return Task.Run<Stack>(() =>
            {
                if (ct.IsCancellationRequested)
                {
                    Log.Debug("LoadStackAsync was cancelled before it got started.");
                    ct.ThrowIfCancellationRequested();
                }

                var document = (WordListDocument)m_documentManager.GetDocumentInfo(stackId).Open();

                if (ct.IsCancellationRequested)
                {
                    Log.Debug("LoadStackAsync Cancelled");
                    ct.ThrowIfCancellationRequested();
                }

                return new WordListStack(m_wordListManager, document, m_sectionProvider);
            });
		}

        public void DeleteStack(string stackId)
        {
            var documentInfo = m_documentManager.GetDocumentInfo(stackId);
            m_documentManager.DeleteDocument(documentInfo);
        }

        /// <summary>
        /// True once any enabled-sections record exists for the id, including the all-enabled
        /// record saved by SaveEnabledSections.
        /// </summary>
        public bool HasSectionsSet(string stackId)
        {
            return m_sectionProvider.GetEnabledSections(stackId) != null;
        }

        public bool? GetDocumentDeletionStatus(string stackId)
        {
            return m_wordListManager.GetDocumentDeletionStatus(stackId);
        }

        /// <summary>
        /// The card must be a WordListCard, as the cast requires; its entry plus its current status
        /// and date become the saved status record.
        /// </summary>
        public void SaveStatus(Card card)
        {
            var status = new WordListMemorizationStatus(((WordListCard)card).Entry)
            {
                LearningStatus = card.LearningStatus,
                ModifiedDate = card.ModifiedDate
            };
            m_wordListManager.SaveStatus(status);
        }

        static readonly Logger Log = LogManager.GetLogger("WordListStackManager");

        public MemorizationStatistics GetMemoryStatistics(string stackId)
        {
            return m_wordListManager.GetWordListMemoryStatistics(stackId);
        }

        /// <summary>
        /// Reads the document id through entry.Document, which WordListStack assigns for cards from
        /// GetCardsWithoutMemorizationStatus.
        /// </summary>
        public void UpdateStatistics(Card card)
        {
            var entry = ((WordListCard)card).Entry;
            m_wordListManager.UpdateStatistics(entry.Document.Info.DocumentId, entry.EntryId);
        }

        public void ResetMemoryStatistics(string stackId)
        {
            m_wordListManager.ResetMemoryStatuses(stackId);
        }

		internal static StackInfo ToStackInfo(DocumentInfo documentInfo) =>
			new StackInfo(documentInfo.DocumentId, documentInfo.Title);

		/// <summary>
		/// The event arguments are ignored, so a change to any document, word list or not, raises
		/// StackChanged.
		/// </summary>
		void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			if (StackChanged != null)
				StackChanged(this, new EventArgs());
		}

        readonly DocumentManager m_documentManager;
        readonly WordListManager m_wordListManager;
        readonly WordListSectionProvider m_sectionProvider;
    }
}
