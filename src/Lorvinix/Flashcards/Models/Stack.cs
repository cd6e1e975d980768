/*
 * Abstract base for a card stack. It holds the stack's StackInfo, declares how sections and cards
 * are fetched, and routes section enabling and saving through internal wrappers to protected Core
 * methods that subclasses implement. Subclasses use the protected Raise helpers to fire CardsAdded
 * and EnabledSectionsChanged.
 */
using System;
using System.Collections.ObjectModel;

using Libronix.Utility;
using Lorvinix.Flashcards;

namespace Lorvinix.Flashcards.Models
{
    public abstract class Stack
    {
        public StackInfo Info => m_stackInfo;

        public event EventHandler<GenericEventArgs<ReadOnlyCollection<Card>>> CardsAdded;
        public event EventHandler EnabledSectionsChanged;

        public abstract ReadOnlyCollection<Section> GetSections();
        public abstract ReadOnlyCollection<Card> GetCards();
        public abstract ReadOnlyCollection<Card> GetCardsWithoutMemorizationStatus();

		/// <summary>
		/// Section.IsEnabled calls this after its flag actually changes.
		/// </summary>
		internal void SetSectionEnabled(string title, bool isEnabled)
		{
			SetSectionEnabledCore(title, isEnabled);
		}

		internal void SaveEnabledSections()
		{
			SaveEnabledSectionsCore();
		}

        protected Stack(StackInfo stackInfo)
        {
            m_stackInfo = stackInfo;
        }

        readonly StackInfo m_stackInfo;

		protected abstract void SetSectionEnabledCore(string title, bool isEnabled);
		protected abstract void SaveEnabledSectionsCore();

		protected void RaiseCardsAdded(ReadOnlyCollection<Card> cards)
		{
			CardsAdded.Raise(this, new GenericEventArgs<ReadOnlyCollection<Card>>(cards));
		}

		protected void RaiseEnabledSectionsChanged()
		{
			EnabledSectionsChanged.Raise(this);
		}
    }
}
