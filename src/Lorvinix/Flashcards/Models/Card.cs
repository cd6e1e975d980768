/*
 * Abstract flashcard that is also a memorization item: subclasses supply front and back text,
 * front language and an audio link, while learning status and modified date are settable state.
 */
using System;

using Libronix.DigitalLibrary.Documents.MemorizationUtility;
using Libronix.Utility;

namespace Lorvinix.Flashcards.Models
{
    public abstract class Card : IMemorizationItem
    {
    	protected Card()
        {
        }

        public int LearningStatus { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }

		public abstract string FrontText { get; }
        public abstract LanguageName FrontLanguage { get; }
		public abstract string BackText { get; }
        public abstract Uri AudioUrl { get; }
    }
}
