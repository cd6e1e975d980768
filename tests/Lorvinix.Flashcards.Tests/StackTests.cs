/*
 * Tests the stacks list of the signed-in main screen. SignedInWith writes the word lists to the
 * user's documents folder and restarts, so each test starts from a freshly loaded list with the
 * tutorial in row 0. The tests cover sort order, search filtering, selection, deletion that
 * survives a restart, the add prompt, navigation, and sync with its finished and failed events.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorvinix.Flashcards.Core;
using MvvmCross.Platform;

public class StackTests : AppTest
{
    /// <summary>
    /// Pairs of id and file text: the first line is the title, and each later line is a
    /// tab-separated card. The expected order below puts "Alpha", "\"Gamma\"" and "The Beta" in
    /// that order, so the sort ignores the quote and the leading "The".
    /// </summary>
    static readonly string[] Lists =
    {
        "b", "The Beta list\nS\tβ\tbeta\n",
        "a", "Alpha list\nS\tα\talpha\n",
        "c", "\"Gamma\" list\nS\tγ\tgamma\n",
    };

    static string[] Titles(StacksViewModel stacks) => stacks.StackViewModels.Select(x => x.Title).ToArray();

    [Fact]
    public void TheTutorialComesFirstThenTheListsBySortTitleAndTheSearchTextFiltersByTitle()
    {
        var stacks = SignedInWith(Lists);
        Assert.Equal(new[] { "Tutorial: Using Flashcards", "Alpha list", "\"Gamma\" list", "The Beta list" }, Titles(stacks));

        // "LIST" matching lowercase titles shows the filter ignores case, and the tutorial is left
        // out while a search text is set.
        stacks.SearchTextField = "LIST";
        Assert.Equal(new[] { "Alpha list", "\"Gamma\" list", "The Beta list" }, Titles(stacks));
        stacks.SearchTextField = "gam";
        Assert.Equal(new[] { "\"Gamma\" list" }, Titles(stacks));
    }

    [Fact]
    public void SelectItemSelectsItsRowAndTheStatsIconInfoToastsIt()
    {
        var stacks = SignedInWith(Lists);
        var toasts = new List<int>();
        stacks.PropertyChanged += (sender, e) => { if (e.PropertyName == "ShouldToastItem") toasts.Add(stacks.ShouldToastItem); };

        stacks.SelectItemCommand.Execute(stacks.StackViewModels[2]);
        stacks.StackViewModels[2].StatsIconInfo.Execute(null);

        Assert.Equal(2, stacks.SelectedItem);
        // The stats icon raised ShouldToastItem once, with the row of that stack.
        Assert.Equal(new[] { 2 }, toasts);
    }

    [Fact]
    public void DeletingRowZeroRemovesTheTutorialForGoodAndDeletingAStackDeletesItsWordList()
    {
        var stacks = SignedInWith(Lists);

        // With a search text, row 0 is the first stack it shows.
        stacks.SearchTextField = "gam";
        // Row 0 is Gamma under the "gam" filter. Afterwards every remaining stack is listed again,
        // tutorial included, so the filter no longer hides rows.
        stacks.DeleteItemAt(0);
        Assert.False(File.Exists(Path.Combine(Documents, "c.wordlist")));
        Assert.Equal(new[] { "Tutorial: Using Flashcards", "Alpha list", "The Beta list" }, Titles(stacks));

        // Row 0 is now the tutorial; the restart below shows its removal is stored.
        stacks.DeleteItemAt(0);
        Assert.Equal(new[] { "Alpha list", "The Beta list" }, Titles(stacks));
        stacks.DeleteItemAt(0);
        Assert.False(File.Exists(Path.Combine(Documents, "a.wordlist")));
        Assert.Equal(new[] { "The Beta list" }, Titles(stacks));

        Start();
        Assert.Equal(new[] { "The Beta list" }, Titles(Last<TabViewModel>().StacksTable));
    }

    [Fact]
    public void AddAsksAndOnOkOpensThePage()
    {
        var stacks = SignedInWith();

        // ConfirmAsync answers false, so the first Add is asked but opens no page; only the second
        // opens it.
        Answer = false;
        stacks.AddCommand.Execute(null);
        Answer = true;
        stacks.AddCommand.Execute(null);

        Assert.Equal(new[] { "New Stack", "New Stack" }, Asked);
        Assert.Equal(new[] { "https://www.vendor.example/mobile/flashcards" }, Pages);
    }

    [Fact]
    public void NavigationOpensTheTutorialTheStackAndItsStatistics()
    {
        var stacks = SignedInWith(Lists);

        stacks.NavigateToItemCommand.Execute(stacks.StackViewModels[0]);
        Assert.IsType<TutorialViewModel>(Shown.Last());
        Assert.Equal("γ", Open("c").CurrentCardText);

        // The index is a row of the sorted list: 3 is "The Beta list", and 0 is the tutorial,
        // which opens the tutorial rather than statistics.
        stacks.NavigateToStatistics(3);
        var statistics = Assert.IsType<StackStatisticsViewModel>(Shown.Last());
        Assert.True(WaitFor(() => statistics.IsLoaded));
        Assert.Equal("The Beta list", statistics.Title);
        stacks.NavigateToStatistics(0);
        Assert.IsType<TutorialViewModel>(Shown.Last());
    }

    [Fact]
    public void ASyncSignedInShowsTheListsAsTheyNowAreThenRaisesSyncFinished()
    {
        var stacks = SignedInWith(Lists);
        // Added, renamed and deleted after the list loaded; only the sync makes the list show
        // them.
        WriteList("d", "Delta\nS\tδ\tdelta\n");
        WriteList("a", "Alpha, renamed\nS\tα\talpha\n");
        File.Delete(Path.Combine(Documents, "b.wordlist"));
        var finished = new TaskCompletionSource<string[]>();
        stacks.SyncFinished += (sender, e) => finished.TrySetResult(Titles(stacks));

        stacks.StartSync();

        Assert.Equal(new[] { "Tutorial: Using Flashcards", "Alpha, renamed", "Delta", "\"Gamma\" list" }, Done(finished.Task));
    }

    [Fact]
    public void ASyncSignedOutFinishesAtOnce()
    {
        Start();
        // Signed out, Start shows the intro, so the tabs view model is built straight from the
        // container.
        var tab = (TabViewModel)Mvx.IocConstruct(typeof(TabViewModel));
        var finished = 0;
        tab.StacksTable.SyncFinished += (sender, e) => finished++;

        tab.StacksTable.StartSync();

        // Checked right after StartSync returns, so SyncFinished must already have been raised by
        // then.
        Assert.Equal(1, finished);
        Assert.Equal(new[] { "Tutorial: Using Flashcards" }, Titles(tab.StacksTable));
        Assert.Equal("Not Signed In", tab.SettingsTable.UserEmail);
    }

    [Fact]
    public void AFailingSyncRaisesSyncFailedAndALaterSyncFinishes()
    {
        var stacks = SignedInWith(Lists);
        // A card line with a single field makes the sync fail; once the file is removed, the next
        // sync finishes.
        WriteList("e", "Broken\nonly one field\n");
        var failed = new TaskCompletionSource<bool>();
        var finished = new TaskCompletionSource<bool>();
        stacks.SyncFailed += (sender, e) => failed.TrySetResult(true);
        stacks.SyncFinished += (sender, e) => finished.TrySetResult(true);

        stacks.StartSync();
        Done(failed.Task);
        Assert.False(finished.Task.IsCompleted);

        File.Delete(Path.Combine(Documents, "e.wordlist"));
        stacks.StartSync();
        Done(finished.Task);
    }
}
