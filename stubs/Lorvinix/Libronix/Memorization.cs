/*
 * Stand-in for the maker's memorization library (Libronix.DigitalLibrary.Documents.MemorizationUtility):
 * learning statuses, the Leitner and sequential algorithms, and a stack's statistics.
 * LearningStatus 0 is not learned; n > 0 is Leitner box n.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Libronix.DigitalLibrary.Documents.MemorizationUtility
{
    public interface IMemorizationItem
    {
        int LearningStatus { get; set; }
        DateTimeOffset ModifiedDate { get; set; }
    }

    public enum MemorizationResult
    {
        KnewForward,
        KnewBackward,
        MissedCompletely,
        Skipped,
    }

    public sealed class MemorizationEventArgs<T> : EventArgs
    {
        public MemorizationEventArgs(T item, MemorizationResult memorization, MemorizationResult oldMemorization)
        {
            Item = item;
            Memorization = memorization;
            OldMemorization = oldMemorization;
        }

        public T Item { get; }
        public MemorizationResult Memorization { get; }

        /// <summary>How the item stood before: MissedCompletely while it was not learned, else KnewBackward.</summary>
        public MemorizationResult OldMemorization { get; }
    }

    public interface IMemorizationAlgorithm<T> where T : IMemorizationItem
    {
        event EventHandler<MemorizationEventArgs<T>> StatusMemorized;

        ReadOnlyCollection<T> Items { get; }
        T CurrentItem { get; }

        void AddItem(T item);
        void AddItems(IEnumerable<T> items);
        void RemoveItem(T item);
        void ChooseNextItem();
        void ChoosePreviousItem();
        bool HasPreviousItem();
        void MemorizeItem(T item, MemorizationResult result);
    }

    /// <summary>What both algorithms share: the items, the current one, the ones shown before it, and
    /// how an answer moves an item between boxes.</summary>
    public abstract class MemorizationAlgorithmBase<T> : IMemorizationAlgorithm<T> where T : IMemorizationItem
    {
        readonly List<T> m_items = new List<T>();
        readonly List<T> m_history = new List<T>();

        public event EventHandler<MemorizationEventArgs<T>> StatusMemorized;

        public ReadOnlyCollection<T> Items => m_items.AsReadOnly();
        public T CurrentItem { get; private set; }

        public void AddItem(T item) => m_items.Add(item);

        public void AddItems(IEnumerable<T> items) => m_items.AddRange(items);

        public void RemoveItem(T item)
        {
            m_items.Remove(item);
            m_history.RemoveAll(x => Equals(x, item));
            if (Equals(CurrentItem, item))
                CurrentItem = default(T);
        }

        public void ChooseNextItem()
        {
            if (m_items.Count == 0)
                return;
            if (CurrentItem != null)
                m_history.Add(CurrentItem);
            CurrentItem = ChooseNextItem(m_items, CurrentItem, m_history);
        }

        public void ChoosePreviousItem()
        {
            if (m_history.Count == 0)
                return;
            CurrentItem = m_history[m_history.Count - 1];
            m_history.RemoveAt(m_history.Count - 1);
        }

        public bool HasPreviousItem() => m_history.Count != 0;

        /// <summary>Knowing the front moves the item up two boxes, knowing the back one, missing it takes
        /// it back to not learned; a skip leaves it.</summary>
        public void MemorizeItem(T item, MemorizationResult result)
        {
            var oldMemorization = item.LearningStatus == 0 ? MemorizationResult.MissedCompletely : MemorizationResult.KnewBackward;
            if (result != MemorizationResult.Skipped)
            {
                item.LearningStatus = result == MemorizationResult.KnewForward ? item.LearningStatus + 2 :
                    result == MemorizationResult.KnewBackward ? item.LearningStatus + 1 : 0;
                item.ModifiedDate = DateTimeOffset.Now;
            }
            StatusMemorized?.Invoke(this, new MemorizationEventArgs<T>(item, result, oldMemorization));
        }

        /// <summary>Chooses among the items; the history holds the ones shown, the last shown last.</summary>
        protected abstract T ChooseNextItem(List<T> items, T currentItem, List<T> history);
    }

    /// <summary>Each item is due once its box's time has passed since it was last answered; a not learned
    /// item is due at once. The next item is the one due soonest, other than the current one, and of
    /// those due at the same time the one shown longest ago.</summary>
    public sealed class LeitnerMemorizationAlgorithm<T> : MemorizationAlgorithmBase<T> where T : IMemorizationItem
    {
        readonly ReadOnlyCollection<TimeSpan> m_boxTimes;

        public LeitnerMemorizationAlgorithm(ReadOnlyCollection<TimeSpan> boxTimes)
        {
            m_boxTimes = boxTimes;
        }

        protected override T ChooseNextItem(List<T> items, T currentItem, List<T> history)
        {
            var others = items.Count > 1 ? items.Where(x => !Equals(x, currentItem)) : items;
            return others.OrderBy(GetDueDate).ThenBy(history.LastIndexOf).First();
        }

        DateTimeOffset GetDueDate(T item) => item.LearningStatus == 0 ? item.ModifiedDate :
            item.ModifiedDate + m_boxTimes[Math.Min(item.LearningStatus, m_boxTimes.Count) - 1];
    }

    /// <summary>The items in the order they were added, then round again.</summary>
    public sealed class SequentialMemorizationAlgorithm<T> : MemorizationAlgorithmBase<T> where T : IMemorizationItem
    {
        protected override T ChooseNextItem(List<T> items, T currentItem, List<T> history) =>
            items[(items.IndexOf(currentItem) + 1) % items.Count];
    }

    public sealed class MemorizationStatistics
    {
        public int EntryCount { get; set; }
        public int EntriesMemorized { get; set; }
        public int EntriesUnmemorized => EntryCount - EntriesMemorized;
        public double PercentComplete => EntryCount == 0 ? 0 : (double)EntriesMemorized / EntryCount;
        public DateTimeOffset FirstSessionStartDate { get; set; }
        public DateTimeOffset LastSessionEndDate { get; set; }
        public TimeSpan TotalSessionTime { get; set; }
        public int SessionCount { get; set; }
        public int TotalEntryViews { get; set; }
    }
}
