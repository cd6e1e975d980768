/*
 * Stand-in for the maker's word-list library (Libronix.DigitalLibrary.Documents.WordList): word-list
 * documents read from files, and each list's memorization statuses and statistics, kept in files.
 *
 * A word list is a UTF-8 file <name>.wordlist in the user's documents folder; <name> is its id.
 * The first line is its title; each further line that isn't blank is an entry of tab-separated
 * fields: section, lemma, gloss, then optionally the language (such as he or grc) and the card's
 * front when it isn't the lemma. A file not in this form fails the sync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Libronix.DigitalLibrary.Documents.MemorizationUtility;
using Libronix.Utility;
using Libronix.Utility.Data;
using Libronix.Utility.Net;
using Lorvinix.Mobile;
using Lorvinix.Mobile.Sync;
using Lorvinix.Sync.Client;
using Lorvinix.UserEvents.Manager;

namespace Libronix.DigitalLibrary.Documents.WordList
{
    public sealed class WordListDocument
    {
        public const string DocumentKind = "WordList";
        internal const string FileExtension = ".wordlist";

        ReadOnlyCollection<WordListEntry> m_entries;

        internal WordListDocument(DocumentInfo info)
        {
            Info = info;
            m_entries = Read(info.Text, this).Entries;
        }

        public event EventHandler<GenericEventArgs<WordListEntry>> EntryAdded;
        public event EventHandler<GenericEventArgs<ReadOnlyCollection<WordListEntry>>> EntriesAdded;

        public DocumentInfo Info { get; private set; }

        public ReadOnlyCollection<WordListEntry> GetEntries() => m_entries;

        /// <summary>The entry, or null when the document has none with that id.</summary>
        public WordListEntry GetEntryFromId(string entryId) => m_entries.FirstOrDefault(x => x.EntryId == entryId);

        /// <summary>Takes the file's new text, and raises EntryAdded or EntriesAdded for new entries.</summary>
        internal void Update(DocumentInfo info)
        {
            var oldIds = m_entries.Select(x => x.EntryId).ToSet();
            Info = info;
            m_entries = Read(info.Text, this).Entries;
            var added = m_entries.Where(x => !oldIds.Contains(x.EntryId)).ToReadOnlyCollection();
            if (added.Count == 1)
                EntryAdded.Raise(this, added[0]);
            else if (added.Count > 1)
                EntriesAdded.Raise(this, added);
        }

        /// <summary>Reads a word list's text. An entry's id is its lemma, with #2, #3... on repeats.</summary>
        internal static (string Title, ReadOnlyCollection<WordListEntry> Entries) Read(string text, WordListDocument document)
        {
            var lines = text.Split('\n').Select(x => x.TrimEnd('\r')).ToList();
            var title = lines[0].Trim();
            if (title.Length == 0)
                throw new InvalidDataException("A word list begins with its title.");

            var entries = new List<WordListEntry>();
            var lemmaCounts = new Dictionary<string, int>();
            for (int index = 1; index < lines.Count; index++)
            {
                if (lines[index].Trim().Length == 0)
                    continue;
                var fields = lines[index].Split('\t').Select(x => x.Trim()).ToList();
                if (fields.Count < 3)
                    throw new InvalidDataException($"Line {index + 1}: an entry has a section, a lemma and a gloss, tab-separated.");
                var lemma = fields[1];
                lemmaCounts[lemma] = lemmaCounts.TryGetValue(lemma, out var count) ? count + 1 : 1;
                entries.Add(new WordListEntry
                {
                    EntryId = lemmaCounts[lemma] == 1 ? lemma : lemma + "#" + lemmaCounts[lemma],
                    Position = entries.Count,
                    Section = fields[0],
                    LemmaDisplay = lemma,
                    LemmaText = lemma,
                    Gloss = fields[2],
                    Language = new LanguageName(fields.ElementAtOrDefault(3)),
                    CardFront = fields.ElementAtOrDefault(4).DefaultIfEmpty(null),
                    Document = document,
                });
            }
            return (title, entries.AsReadOnly());
        }
    }

    public sealed class WordListEntry
    {
        public string EntryId { get; internal set; }
        public string Section { get; internal set; }
        public string LemmaDisplay { get; internal set; }
        public string LemmaText { get; internal set; }

        /// <summary>Word-list files carry no references, so this stays null.</summary>
        public DataTypeReference LemmaReference { get; internal set; }

        public string CardFront { get; internal set; }
        public string Gloss { get; internal set; }
        public LanguageName Language { get; internal set; }
        public WordListDocument Document { get; set; }
        internal int Position { get; set; }
    }

    /// <summary>A reference to a datum (such as a lemma) in the form that services know it by.</summary>
    public abstract class DataTypeReference
    {
        public abstract string SaveToString();
    }

    public sealed class WordListMemorizationStatus
    {
        public WordListMemorizationStatus(WordListEntry entry)
        {
            Entry = entry;
        }

        public WordListEntry Entry { get; }
        public int LearningStatus { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
    }

    /// <summary>Keeps each word list's statuses and statistics in Memorization/<id>.json beside the lists.</summary>
    public sealed class WordListManager : DocumentKindManager
    {
        readonly DocumentManager m_documentManager;
        readonly string m_folder;
        readonly Dictionary<string, MemorizationData> m_data = new Dictionary<string, MemorizationData>();

        internal WordListManager(DocumentManager documentManager, string folder)
        {
            m_documentManager = documentManager;
            m_folder = folder;
        }

        /// <summary>The stored statuses whose entries the document still has, in the document's order.</summary>
        public IEnumerable<WordListMemorizationStatus> GetWordListMemorizationStatusesForDocumentId(string documentId, Func<string, WordListEntry> getEntry)
        {
            lock (m_data)
            {
                return GetData(documentId).Statuses
                    .Select(x => new WordListMemorizationStatus(getEntry(x.Key)) { LearningStatus = x.Value.LearningStatus, ModifiedDate = x.Value.ModifiedDate })
                    .Where(x => x.Entry != null)
                    .OrderBy(x => x.Entry.Position)
                    .ToList();
            }
        }

        public ReadOnlyCollection<WordListEntry> GetWordListEntriesWithoutMemorizationStatus(string documentId)
        {
            var document = (WordListDocument)m_documentManager.GetDocumentInfo(documentId)?.Open();
            lock (m_data)
            {
                var statuses = GetData(documentId).Statuses;
                return (document?.GetEntries() ?? Enumerable.Empty<WordListEntry>()).Where(x => !statuses.ContainsKey(x.EntryId)).ToReadOnlyCollection();
            }
        }

        /// <summary>False while the document is there, true once it has been deleted, null when it is unknown.</summary>
        public bool? GetDocumentDeletionStatus(string documentId)
        {
            if (m_documentManager.GetDocumentInfo(documentId) != null)
                return false;
            return File.Exists(GetDataPath(documentId)) ? true : (bool?)null;
        }

        public void SaveStatus(WordListMemorizationStatus status)
        {
            var documentId = status.Entry.Document.Info.DocumentId;
            lock (m_data)
            {
                GetData(documentId).Statuses[status.Entry.EntryId] = new StoredStatus { LearningStatus = status.LearningStatus, ModifiedDate = status.ModifiedDate };
                SaveData(documentId);
            }
        }

        /// <summary>The document's statistics: one live object, which UpdateStatistics stores.</summary>
        public MemorizationStatistics GetWordListMemoryStatistics(string documentId)
        {
            lock (m_data)
                return GetData(documentId).Statistics;
        }

        /// <summary>Counts a view of the entry, and stores the statistics.</summary>
        public void UpdateStatistics(string documentId, string entryId)
        {
            lock (m_data)
            {
                var statistics = GetData(documentId).Statistics;
                statistics.TotalEntryViews++;
                if (statistics.FirstSessionStartDate == default(DateTimeOffset))
                    statistics.FirstSessionStartDate = DateTimeOffset.Now;
                SaveData(documentId);
            }
        }

        /// <summary>Makes every entry not learned again.</summary>
        public void ResetMemoryStatuses(string documentId)
        {
            lock (m_data)
            {
                var data = GetData(documentId);
                foreach (var status in data.Statuses.Values)
                {
                    status.LearningStatus = 0;
                    status.ModifiedDate = default(DateTimeOffset);
                }
                data.Statistics.EntriesMemorized = 0;
                SaveData(documentId);
            }
        }

        /// <summary>The one sync client of word lists: it reads the documents folder again.</summary>
        public override IEnumerable<ISyncClient> CreateSyncClients(WebServiceRequestSettings requestSettings,
            UserEventManager userEventManager, IServiceEndpointProvider serviceEndpointProvider) =>
            new[] { new WordListSyncClient(m_documentManager) };

        /// <summary>None: word lists have no clients of the third sync protocol.</summary>
        public override IEnumerable<ISyncManagerClient> CreateSyncV3Clients(WebServiceRequestSettings requestSettings,
            UserEventManager userEventManager, IServiceEndpointProvider serviceEndpointProvider) =>
            Enumerable.Empty<ISyncManagerClient>();

        MemorizationData GetData(string documentId)
        {
            if (!m_data.TryGetValue(documentId, out var data))
                m_data.Add(documentId, data = JsonFile.Read<MemorizationData>(GetDataPath(documentId)));
            return data;
        }

        void SaveData(string documentId) => JsonFile.Write(GetDataPath(documentId), m_data[documentId]);

        string GetDataPath(string documentId) => Path.Combine(m_folder, documentId + ".json");

        sealed class MemorizationData
        {
            public Dictionary<string, StoredStatus> Statuses { get; set; } = new Dictionary<string, StoredStatus>();
            public MemorizationStatistics Statistics { get; set; } = new MemorizationStatistics();
        }

        sealed class StoredStatus
        {
            public int LearningStatus { get; set; }
            public DateTimeOffset ModifiedDate { get; set; }
        }

        sealed class WordListSyncClient : ISyncClient
        {
            readonly DocumentManager m_documentManager;

            public WordListSyncClient(DocumentManager documentManager)
            {
                m_documentManager = documentManager;
            }

            public void Sync() => m_documentManager.Rescan();
        }
    }
}
