/*
 * Stand-in for the maker's document store (Libronix.DigitalLibrary.Documents). The user's documents
 * are word-list files in a folder (see WordList.cs for their form); a scan of the folder finds
 * added, changed and removed ones and raises DocumentChanged for each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Libronix.DigitalLibrary.Documents.WordList;
using Libronix.Utility.Data;
using Libronix.Utility.Logging;
using Libronix.Utility.Net;
using Lorvinix.Mobile.Sync;
using Lorvinix.Sync.Client;
using Lorvinix.UserEvents.Manager;
using Lorvinix.Mobile;

namespace Libronix.DigitalLibrary.Documents
{
    public sealed class DocumentManager
    {
        static readonly Logger Log = LogManager.GetLogger("DocumentManager");

        readonly string m_folder;
        readonly WordListManager m_wordListManager;
        readonly Dictionary<string, WeakReference<WordListDocument>> m_openDocuments = new Dictionary<string, WeakReference<WordListDocument>>();
        Dictionary<string, DocumentInfo> m_documents = new Dictionary<string, DocumentInfo>();

        /// <summary>The documents are the word-list files in the folder; the user id, the filter and the
        /// last setting (the app passes n => true and null) change nothing in this stand-in, which
        /// holds word lists only.</summary>
        public DocumentManager(IConnectorProviderFactory documentsFolder, string userId, Func<string, bool> filter, object settings, string[] documentKinds)
        {
            m_folder = documentsFolder.Path;
            Directory.CreateDirectory(m_folder);
            m_wordListManager = new WordListManager(this, Path.Combine(m_folder, "Memorization"));
            Scan(false);
        }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public IEnumerable<DocumentInfo> GetDocuments(string documentKind)
        {
            lock (m_openDocuments)
                return documentKind == WordListDocument.DocumentKind ? m_documents.Values.ToList() : new List<DocumentInfo>();
        }

        /// <summary>The document, or null when there is none with that id.</summary>
        public DocumentInfo GetDocumentInfo(string documentId)
        {
            lock (m_openDocuments)
                return m_documents.TryGetValue(documentId, out var info) ? info : null;
        }

        public void DeleteDocument(DocumentInfo documentInfo)
        {
            File.Delete(documentInfo.FilePath);
            lock (m_openDocuments)
                m_documents.Remove(documentInfo.DocumentId);
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(documentInfo.DocumentId));
        }

        public DocumentKindManager GetDocumentKindManager(string documentKind) =>
            documentKind == WordListDocument.DocumentKind ? m_wordListManager : null;

        /// <summary>Reads the folder again: a file that can't be read fails the scan and changes nothing.</summary>
        internal void Rescan() => Scan(true);

        internal WordListDocument Open(DocumentInfo info)
        {
            lock (m_openDocuments)
            {
                if (m_openDocuments.TryGetValue(info.DocumentId, out var open) && open.TryGetTarget(out var document))
                    return document;
                document = new WordListDocument(info);
                m_openDocuments[info.DocumentId] = new WeakReference<WordListDocument>(document);
                return document;
            }
        }

        void Scan(bool throwOnError)
        {
            var found = new Dictionary<string, DocumentInfo>();
            foreach (var path in Directory.GetFiles(m_folder, "*" + WordListDocument.FileExtension))
            {
                try
                {
                    var text = File.ReadAllText(path);
                    found.Add(Path.GetFileNameWithoutExtension(path), new DocumentInfo(this, path, WordListDocument.Read(text, null).Title, text));
                }
                catch (Exception e) when (!throwOnError)
                {
                    Log.Warn("Skipped {0}: {1}", path, e.Message);
                }
            }

            List<string> removed;
            List<DocumentInfo> changed;
            var openDocuments = new List<WordListDocument>();
            lock (m_openDocuments)
            {
                removed = m_documents.Keys.Except(found.Keys).ToList();
                changed = found.Values.Where(x => !m_documents.TryGetValue(x.DocumentId, out var old) || old.Text != x.Text).ToList();
                foreach (var info in changed)
                    openDocuments.Add(m_openDocuments.TryGetValue(info.DocumentId, out var open) && open.TryGetTarget(out var document) ? document : null);
                m_documents = found;
            }
            for (int index = 0; index < changed.Count; index++)
                openDocuments[index]?.Update(changed[index]);
            foreach (var documentId in removed.Concat(changed.Select(x => x.DocumentId)))
                DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(documentId));
        }
    }

    public sealed class DocumentInfo
    {
        readonly DocumentManager m_manager;

        internal DocumentInfo(DocumentManager manager, string filePath, string title, string text)
        {
            m_manager = manager;
            FilePath = filePath;
            DocumentId = Path.GetFileNameWithoutExtension(filePath);
            Title = title;
            Text = text;
        }

        public string DocumentId { get; }
        public string Title { get; }
        internal string FilePath { get; }
        internal string Text { get; }

        /// <summary>The document; while it is open, later scans update it.</summary>
        public object Open() => m_manager.Open(this);
    }

    public sealed class DocumentChangedEventArgs : EventArgs
    {
        public DocumentChangedEventArgs(string documentId)
        {
            DocumentId = documentId;
        }

        public string DocumentId { get; }
    }

    /// <summary>What the store keeps for one kind of document, and how it syncs.</summary>
    public abstract class DocumentKindManager
    {
        public abstract IEnumerable<ISyncClient> CreateSyncClients(WebServiceRequestSettings requestSettings,
            UserEventManager userEventManager, IServiceEndpointProvider serviceEndpointProvider);

        public abstract IEnumerable<ISyncManagerClient> CreateSyncV3Clients(WebServiceRequestSettings requestSettings,
            UserEventManager userEventManager, IServiceEndpointProvider serviceEndpointProvider);
    }
}
