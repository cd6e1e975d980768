/*
 * Stand-in for the maker's utility library (Libronix.Utility, Libronix.Globalization): the event,
 * collection, string, stream, text and timing helpers that the word-list app calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Libronix.Utility
{
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public static class EventHandlerUtility
    {
        public static void Raise(this EventHandler handler, object sender) =>
            handler?.Invoke(sender, EventArgs.Empty);

        public static void Raise<T>(this EventHandler<T> handler, object sender, T e) =>
            handler?.Invoke(sender, e);

        public static void Raise<T>(this EventHandler<GenericEventArgs<T>> handler, object sender, T value) =>
            handler?.Invoke(sender, new GenericEventArgs<T>(value));
    }

    /// <summary>How to add and remove a handler of one event of TSource.</summary>
    public sealed class EventInfo<TSource, THandler>
    {
        public EventInfo(Action<TSource, THandler> addHandler, Action<TSource, THandler> removeHandler)
        {
            AddHandler = addHandler;
            RemoveHandler = removeHandler;
        }

        public Action<TSource, THandler> AddHandler { get; }
        public Action<TSource, THandler> RemoveHandler { get; }
    }

    public static class EventInfoUtility
    {
        /// <summary>Subscribes to the event while the target lives: the subscription holds the target
        /// weakly, and drops itself once the target is collected or the scope is disposed.</summary>
        public static Scope WeakSubscribe<TSource, TEventArgs, TTarget>(EventInfo<TSource, EventHandler<TEventArgs>> eventInfo,
            TSource source, TTarget target, Action<TTarget, object, TEventArgs> handler) where TTarget : class
        {
            var weakTarget = new WeakReference<TTarget>(target);
            EventHandler<TEventArgs> forward = null;
            forward = (sender, e) =>
            {
                if (weakTarget.TryGetTarget(out var liveTarget))
                    handler(liveTarget, sender, e);
                else
                    eventInfo.RemoveHandler(source, forward);
            };
            eventInfo.AddHandler(source, forward);
            return new Scope(() => eventInfo.RemoveHandler(source, forward));
        }
    }

    /// <summary>Runs its action once, when disposed.</summary>
    public sealed class Scope : IDisposable
    {
        Action m_dispose;

        public Scope(Action dispose)
        {
            m_dispose = dispose;
        }

        public void Dispose() => Interlocked.Exchange(ref m_dispose, null)?.Invoke();
    }

    public static class CollectionUtility
    {
        public static ReadOnlyCollection<T> AsReadOnly<T>(this T[] array) => Array.AsReadOnly(array);

        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source) =>
            new ReadOnlyCollection<T>(source.ToList());

        public static HashSet<T> ToSet<T>(this IEnumerable<T> source) => new HashSet<T>(source);

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;
    }

    public static class StringUtility
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static string DefaultIfEmpty(this string value, string defaultValue) =>
            string.IsNullOrEmpty(value) ? defaultValue : value;
    }

    public static class StreamUtility
    {
        public static byte[] ReadAllBytes(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    /// <summary>A language, by its code (such as "he").</summary>
    public readonly struct LanguageName
    {
        public LanguageName(string language)
        {
            Language = language ?? "";
        }

        public string Language { get; }
    }

    public static class SortTitleUtility
    {
        /// <summary>The key that a title sorts by: lower case, without diacritics or leading punctuation.</summary>
        public static string CreateSortTitle(string title, LanguageName language)
        {
            var letters = title.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .SkipWhile(c => !char.IsLetterOrDigit(c));
            return new string(letters.ToArray()).Normalize(NormalizationForm.FormC).ToLowerInvariant();
        }
    }

    public enum TextScript
    {
        Unknown,
        Latin,
        Greek,
        Hebrew,
    }

    public static class TextScriptUtility
    {
        /// <summary>The script of the first letter of the text.</summary>
        public static TextScript GetTextScript(string text)
        {
            foreach (char c in text ?? "")
            {
                if (c >= '\u0590' && c <= '\u05FF' || c >= '\uFB1D' && c <= '\uFB4F')
                    return TextScript.Hebrew;
                if (c >= '\u0370' && c <= '\u03FF' || c >= '\u1F00' && c <= '\u1FFF')
                    return TextScript.Greek;
                if (char.IsLetter(c))
                    return c < '\u0250' || c >= '\u1E00' && c <= '\u1EFF' ? TextScript.Latin : TextScript.Unknown;
            }
            return TextScript.Unknown;
        }

        /// <summary>The languages written in the script, the likeliest first.</summary>
        public static IEnumerable<LanguageName> GetLanguages(TextScript script)
        {
            switch (script)
            {
                case TextScript.Hebrew:
                    return new[] { new LanguageName("he"), new LanguageName("arc") };
                case TextScript.Greek:
                    return new[] { new LanguageName("grc"), new LanguageName("el") };
                default:
                    return Enumerable.Empty<LanguageName>();
            }
        }
    }

    /// <summary>Calls an action on a scheduler once a delay has passed since the last CallSoon.</summary>
    public sealed class DelayedTaskCaller
    {
        readonly TimeSpan m_delay;
        readonly Action m_action;
        readonly TaskScheduler m_scheduler;
        CancellationTokenSource m_pending;

        public DelayedTaskCaller(TimeSpan delay, Action action, TaskScheduler scheduler)
        {
            m_delay = delay;
            m_action = action;
            m_scheduler = scheduler;
        }

        /// <summary>Starts the wait over; the action runs when it ends.</summary>
        public void CallSoon()
        {
            var pending = new CancellationTokenSource();
            Interlocked.Exchange(ref m_pending, pending)?.Cancel();
            Task.Delay(m_delay, pending.Token).ContinueWith(t =>
                {
                    if (!pending.IsCancellationRequested)
                        m_action();
                }, pending.Token, TaskContinuationOptions.OnlyOnRanToCompletion, m_scheduler);
        }
    }
}

namespace Libronix.Globalization
{
    using Libronix.Utility;

    /// <summary>The user's culture.</summary>
    public sealed class Culture
    {
        readonly CultureInfo m_culture;

        Culture(CultureInfo culture)
        {
            m_culture = culture;
        }

        public static Culture Current => new Culture(CultureInfo.CurrentUICulture);

        public LanguageName LanguageName => new LanguageName(m_culture.TwoLetterISOLanguageName);
    }
}
