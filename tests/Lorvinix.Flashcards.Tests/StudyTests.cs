/*
 * Tests studying a stack of cards in this process. InOrder signs in with one stack "s", turns off
 * shuffling and opens it, and Skip reads the cards in the order skipping shows them. Answers and
 * dismissal store statuses and statistics, which a later Start reloads. The tests also check
 * spaced repetition, shuffling, the pronunciation service run by AudioServer, the section prompt
 * and section settings, and a sync adding cards to an open stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvinix.Flashcards.Core;

public class StudyTests : AppTest
{
    /// <summary>
    /// Three cards in section "A". Sectioned has one section with a quoted name, one with an
    /// accent, one lowercase, and one with an empty name.
    /// </summary>
    const string Three = "Three\nA\tλόγος\tword\nA\tθεός\tgod\nA\tἀγάπη\tlove\n";
    const string Sectioned = "Sectioned\n\"Zeta\"\tζ\tzeta\nÁbel\tα\talpha\nbeta\tβ\tbeta\n\tש\tshin\n";

    /// <summary>Opens the one stack, with shuffle off.</summary>
    FlashcardViewModel InOrder(string text)
    {
        SignedInWith("s", text);
        // Turned off after loading and before the stack opens, so the cards come in file order.
        Last<TabViewModel>().SettingsTable.RandomizeOrder = false;
        return Open("s");
    }

    /// <summary>The stack's cards, from the current one on, as skipping through them shows them.</summary>
    static string[] Skip(FlashcardViewModel cards, int count) =>
        Enumerable.Range(0, count).Select(i => { var text = cards.CurrentCardText; cards.SkipCard(); return text; }).ToArray();

    /// <summary>Opens the statistics of the one stack (row 1, below the tutorial).</summary>
    StackStatisticsViewModel Statistics()
    {
        // Row 1, because the tutorial holds row 0.
        Last<TabViewModel>().StacksTable.NavigateToStatistics(1);
        var statistics = Assert.IsType<StackStatisticsViewModel>(Shown.Last());
        Assert.True(WaitFor(() => statistics.IsLoaded));
        return statistics;
    }

    [Fact]
    public void TheCardsComeUpAndFlipGotItMissedItSkipAndPreviousMoveThroughThemAndHebrewGetsTheHebrewFont()
    {
        // θεός has two extra fields, and the test below expects its front to show the last one, "ὁ
        // θεός".
        var cards = InOrder("Greek\nA\tλόγος\tword\nA\tθεός\tgod\tgrc\tὁ θεός\nB\tἀγάπη\tlove\n\tשָׁלוֹם\tpeace\n");
        Assert.Equal(("λόγος", true, "Skolar Lorvinix"), (cards.CurrentCardText, cards.FrontIsShowing, cards.CardFont));

        cards.FlippingCard();
        Assert.Equal(("word", false), (cards.CurrentCardText, cards.FrontIsShowing));
        cards.CorrectCommand.Execute(null);
        Assert.Equal(("ὁ θεός", true), (cards.CurrentCardText, cards.FrontIsShowing));
        // PreviousCard goes back to λόγος, and SkipCard then moves on to θεός again.
        cards.PreviousCard();
        Assert.Equal("λόγος", cards.CurrentCardText);
        cards.SkipCard();
        Assert.Equal("ὁ θεός", cards.CurrentCardText);
        cards.IncorrectCommand.Execute(null);
        Assert.Equal("ἀγάπη", cards.CurrentCardText);
        cards.SkipCard();
        // The Hebrew front gets the Hebrew font, and flipping to the English back restores the
        // default font.
        Assert.Equal(("שָׁלוֹם", "SBL Hebrew", true), (cards.CurrentCardText, cards.CardFont, cards.IsHebrewCardFont));
        cards.FlippingCard();
        Assert.Equal(("peace", "Skolar Lorvinix"), (cards.CurrentCardText, cards.CardFont));
    }

    [Fact]
    public void WithSpacedRepetitionAMissedCardComesBackBeforeAKnownOneAndWithoutItTheCardsComeInOrder()
    {
        var cards = InOrder(Three);
        // λόγος got, θεός missed, ἀγάπη got: with spaced repetition the missed θεός comes next
        // rather than λόγος.
        cards.GotItCorrect();
        cards.MissedIt();
        cards.GotItCorrect();
        Assert.Equal("θεός", cards.CurrentCardText);

        Last<TabViewModel>().SettingsTable.UseSpacedRepetition = false;
        // Without spaced repetition the reopened stack starts at λόγος, and after three answers it
        // wraps back round to λόγος.
        cards = Open("s");
        Assert.Equal("λόγος", cards.CurrentCardText);
        cards.GotItCorrect();
        cards.MissedIt();
        cards.GotItCorrect();
        Assert.Equal("λόγος", cards.CurrentCardText);
    }

    [Fact]
    public void ShuffleFollowsRandomizeOrder()
    {
        var inOrder = new[] { "α", "β", "γ", "δ", "ε", "ζ" };
        var text = "Six\n" + string.Concat(inOrder.Select(x => "A\t" + x + "\tg\n"));
        // Six stacks s0 to s5 with the same six cards, so each of the first five loads below opens
        // a stack that was never opened before.
        SignedInWith(Enumerable.Range(0, 6).SelectMany(i => new[] { "s" + i, text }).ToArray());
        var settings = Last<TabViewModel>().SettingsTable;
        settings.UseSpacedRepetition = false;

        var firstLoads = Enumerable.Range(0, 5).Select(i => Skip(Open("s" + i), 6)).ToList();
        var laterLoads = Enumerable.Range(0, 5).Select(i => Skip(Open("s0"), 6)).ToList();
        Assert.Contains(firstLoads, x => !x.SequenceEqual(inOrder));
        Assert.Contains(laterLoads, x => !x.SequenceEqual(inOrder));

        // With shuffling off, both a stack never opened (s5) and one already opened (s0) come in
        // file order.
        settings.RandomizeOrder = false;
        Assert.Equal(inOrder, Skip(Open("s5"), 6));
        Assert.Equal(inOrder, Skip(Open("s0"), 6));
    }

    [Fact]
    public void StatusesAndStatisticsAreSavedAndSeenOnTheNextLoadAndResetZeroesMemorized()
    {
        var cards = InOrder(Three);
        cards.GotItCorrect();
        cards.MissedIt();
        // OnDismiss stores the statuses; the Start below reloads them from disk.
        cards.OnDismiss();

        Start();
        var statistics = Statistics();
        // One card got (λόγος) out of three gives 01 memorized, 02 not and 33.33 percent.
        Assert.Equal(("03", "01", "02"), (statistics.EntryCount, statistics.EntriesMemorized, statistics.EntriesNotMemorized));
        Assert.Contains("33.33", statistics.PercentComplete);
        Assert.Equal($"•\tFirst drilled {DateTime.Now:MMM} {DateTime.Now.Day}, last drilled today.", statistics.DrillDateInfo);
        Assert.Contains(" over 1 sessions averaging ", statistics.SessionsInfo);
        Assert.StartsWith("•\t3 cards viewed (about 3 per session", statistics.CardsViewedInfo);
        Assert.Equal(new[] { "ἀγάπη", "θεός" }, Skip(Open("s"), 2));

        // Reset zeroes memorized only. After reloading, the other statistics equal those before
        // the restart, so the reset was stored.
        statistics.ResetStatistics();
        Assert.Equal(("00", "03"), (statistics.EntriesMemorized, statistics.EntriesNotMemorized));
        Start();
        var reopened = Statistics();
        Assert.Equal("00", reopened.EntriesMemorized);
        Assert.Equal((reopened.AllStatistics, reopened.EstimatedTimeToMastery), (statistics.AllStatistics, statistics.EstimatedTimeToMastery));
    }

    [Fact]
    public void ThePronunciationButtonShowsWhenTheAddressAnswersWithAudioAndPronunciationFillsAudioBuffer()
    {
        var cards = InOrder(Three);
        // AudioServer returns audio for λόγος, and HasPronunciation turns true only once that
        // check has come back.
        Assert.True(WaitFor(() => cards.HasPronunciation));
        Assert.False(cards.CurrentPronunciationButtonHidden);
        cards.PronunciationCommand.Execute(null);
        Assert.True(WaitFor(() => cards.AudioBuffer != null));
        Assert.Equal(AudioServer.Audio, cards.AudioBuffer);
        // Offline points the services at a port nothing serves, and the failed fetch leaves
        // AudioBuffer null.
        Offline(() => cards.PronunciationCommand.Execute(null));
        Assert.True(WaitFor(() => cards.AudioBuffer == null));
        cards.FlippingCard();
        // On the back side the button is hidden.
        Assert.True(cards.CurrentPronunciationButtonHidden);
        cards.FlippingCard();

        // θεός is not found, and ἀγάπη is answered with a page that isn't audio.
        foreach (var lemma in new[] { "θεός", "ἀγάπη" })
        {
            var answered = new ManualResetEventSlim();
            // The check runs in the background, so the test waits for the hidden flag to change
            // while the card shows this lemma before asserting.
            PropertyChangedEventHandler onChanged = (sender, e) =>
            {
                if (e.PropertyName == "CurrentPronunciationButtonHidden" && cards.CurrentCardText == lemma)
                    answered.Set();
            };
            cards.PropertyChanged += onChanged;
            cards.SkipCard();
            Assert.True(answered.Wait(5000));
            cards.PropertyChanged -= onChanged;
            Assert.Equal((false, true), (cards.HasPronunciation, cards.CurrentPronunciationButtonHidden));
        }
    }

    [Fact]
    public void SetViewReadyAsksWhileNoSectionsAreSetAndSectionsOpensThemAndCloseSavesThem()
    {
        var cards = InOrder(Sectioned);
        // No sections are set yet, so SetViewReady asks, and Answer true keeps the cards on
        // screen.
        Done(cards.SetViewReady());
        Assert.Equal(new[] { "Memorize All Sections?" }, Asked);
        Assert.Same(cards, Shown.Last());

        Answer = false;
        // Answer false opens the sections view instead.
        Done(cards.SetViewReady());
        var sections = Assert.IsType<SectionsViewModel>(Shown.Last());
        Assert.True(WaitFor(() => sections.IsLoaded));
        Assert.Equal("Sectioned", sections.StackTitle);
        sections.Close();
        Assert.Same(sections, Assert.Single(Closed));

        Done(Open("s").SetViewReady());
        // The count stays 2: closing the sections view stored a setting, so reopening the stack
        // does not ask again.
        Assert.Equal(2, Asked.Count);
    }

    [Fact]
    public void TheSectionsAreListedBySortTitleAndOneTurnedOffIsKeptAndItsCardsLeaveTheStack()
    {
        InOrder(Sectioned);
        var statistics = Statistics();
        Assert.Equal("(4 of 4)", statistics.EnabledSectionsText);

        // Closed before its stack has loaded, the view closes all the same.
        SynchronizationContext.SetSynchronizationContext(new BusyContext());
        statistics.EnabledSectionsSelectedCommand.Execute(null);
        var unloaded = Assert.IsType<SectionsViewModel>(Shown.Last());
        unloaded.Close();
        Assert.Same(unloaded, Assert.Single(Closed));
        // The normal context is restored so the next sections view can load.
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        var changes = 0;
        statistics.PropertyChanged += (sender, e) => changes += e.PropertyName == "EnabledSectionsText" ? 1 : 0;

        statistics.EnabledSectionsSelectedCommand.Execute(null);
        var sections = Assert.IsType<SectionsViewModel>(Shown.Last());
        Assert.True(WaitFor(() => sections.IsLoaded));
        // The expected order shows the sort ignores case, the accent and the quote, and lists the
        // empty-named section last as "Unnamed section".
        Assert.Equal(new[] { "Ábel", "beta", "\"Zeta\"", "Unnamed section" }, sections.SectionViewModels.Select(x => x.Title));
        sections.SectionViewModels[1].IsEnabled = false;
        // Turning off "beta" updates the statistics text at once and raises exactly one change.
        Assert.Equal(("(3 of 4)", 1), (statistics.EnabledSectionsText, changes));

        Start();
        Assert.Equal("(3 of 4)", Statistics().EnabledSectionsText);
        // After a restart, β from the "beta" section is gone, and the rest come in file order.
        Assert.Equal(new[] { "ζ", "α", "ש" }, Skip(Open("s"), 3));
    }

    [Fact]
    public void WordsAddedToAnOpenStacksListJoinItAfterASync()
    {
        var cards = InOrder("One\nA\tα\ta\n");
        // Two cards are appended to the open stack's file; they appear only after the sync.
        File.AppendAllText(Path.Combine(Documents, "s.wordlist"), "A\tβ\tb\nA\tγ\tc\n");
        var finished = new TaskCompletionSource<bool>();
        var stacks = Last<TabViewModel>().StacksTable;
        stacks.SyncFinished += (sender, e) => finished.TrySetResult(true);

        stacks.StartSync();

        Done(finished.Task);
        // Sorted before comparing, since spaced repetition is on and the order of the cards may
        // vary.
        Assert.Equal(new[] { "α", "β", "γ" }, Skip(cards, 3).OrderBy(x => x));
    }
}
