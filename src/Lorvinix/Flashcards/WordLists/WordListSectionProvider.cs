/*
 * Stores which sections are enabled for each word-list document, as a preference under a key built
 * from the document id. It raises EnabledSectionsChanged with that id after each write.
 */
using System;

using Libronix.Utility;
using Libronix.Utility.Preferences;


namespace Lorvinix.Flashcards.WordLists
{
    public class WordListSectionProvider
    {
        readonly IPreferencesManager m_preferencesManager;

        public WordListSectionProvider(IPreferencesManager preferencesManager)
        {
            m_preferencesManager = preferencesManager;
        }
        
        /// <summary>
        /// Lets subscribers attach weakly to EnabledSectionsChanged, as WordListStack does, by
        /// supplying add and remove delegates for the event.
        /// </summary>
        public static readonly EventInfo<WordListSectionProvider, EventHandler<GenericEventArgs<string>>> EnabledSectionsChangedEvent =
			new EventInfo<WordListSectionProvider, EventHandler<GenericEventArgs<string>>>(
				(x, fn) => x.EnabledSectionsChanged += fn, (x, fn) => x.EnabledSectionsChanged -= fn);

		public event EventHandler<GenericEventArgs<string>> EnabledSectionsChanged;

		/// <summary>
		/// Callers check for a null result, which they treat as nothing saved yet for the document.
		/// </summary>
		public WordListEnabledSections GetEnabledSections(string documentId)
		{
			return m_preferencesManager.GetPreferenceValue<WordListEnabledSections>(CreateEnabledSectionsKey(documentId));
		}

		public void SetEnabledSections(string documentId, WordListEnabledSections sections)
		{
			m_preferencesManager.SetPreferenceValue(CreateEnabledSectionsKey(documentId), sections);
			EnabledSectionsChanged.Raise(this, documentId);
		}

		static string CreateEnabledSectionsKey(string documentId) =>
			"Memorization/EnabledSections/" + documentId;
    }

	/// <summary>
	/// The two properties stay consistent: turning AllSectionsEnabled on clears the list, and
	/// assigning a list sets AllSectionsEnabled to whether that list is null; a new instance means
	/// all sections.
	/// </summary>
	public sealed class WordListEnabledSections
	{
		public WordListEnabledSections()
		{
			m_allSectionsEnabled = true;
		}

		public bool AllSectionsEnabled
		{
			get { return m_allSectionsEnabled; }
			set
			{
				m_allSectionsEnabled = value;
				if (m_allSectionsEnabled)
					m_enabledSections = null;
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<string> EnabledSections
		{
			get { return m_enabledSections; }
			set
			{
				m_enabledSections = value;
				m_allSectionsEnabled = (m_enabledSections == null);
			}
		}

		private bool m_allSectionsEnabled;
		private System.Collections.ObjectModel.ReadOnlyCollection<string> m_enabledSections;
	}
}
