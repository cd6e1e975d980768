using System;

using Libronix.DigitalLibrary.Documents.WordList;
using Libronix.Utility;
using Lorvinix.Flashcards.Models;

namespace Lorvinix.Flashcards.WordLists
{
	sealed class WordListCard : Card
	{
		internal WordListCard(WordListEntry entry)
		{
			m_entry = entry;
		}

		public override string FrontText => m_entry.CardFront ?? m_entry.LemmaDisplay;
	    public override LanguageName FrontLanguage => m_entry.Language;
	    public override string BackText => m_entry.Gloss;

        /// <summary>
        /// We want the file name to match the word itself, but the LibronixDTS engine will replace invalid
        /// characters, which results in inaccurate file names.  But the DataTypeReference on the word list
        /// entry contains the transformed version of the name (e.g., instead of "John's" it has "John_s").
        /// So, we provide sending this transformed version as the name.
        /// </summary>
        public override Uri AudioUrl
		{
			get
			{
				string resourceFileName;
				if (m_entry.LemmaReference != null)
					resourceFileName = m_entry.LemmaReference.SaveToString();
				else if (m_entry.LemmaText != null)
					resourceFileName = m_entry.LemmaText;
				else
					resourceFileName = m_entry.LemmaDisplay;
			    var url = c_pronunciationUrlPrefix + resourceFileName;
                return new Uri(url);
			}
		}

		internal WordListEntry Entry => m_entry;

	    const string c_pronunciationUrlPrefix = "https://api.example/v1/Guide/GetPronunciation?lemma=";
		readonly WordListEntry m_entry;
	}
}
