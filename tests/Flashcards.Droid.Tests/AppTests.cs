/*
 * Drives the Android app through the console platform: each test runs a script of actions and
 * checks the printed screens, where every screen after the first begins with the echoed action and
 * then the title of the screen shown. Together the tests cover the first and a later launch, the
 * menu, the options with the purchase prompt, and studying with favourites and saving.
 */
using System.IO;
using System.Linq;
using Flashcards.Core;
using Flashcards.Core.Persistence;
using Flashcards.Core.Repositories;
using Flashcards.Core.Services;
using Plugin.InAppBilling;
using SQLite;
using TinyIoC;

public class StartTests : PhoneTest
{
    string DataCopy => Path.Combine(Home, "Documents", "Flashcards", "main.db");

    [Fact]
    public void OnCreateRegistersTheServicesAndCopiesTheDatabase()
    {
        var screens = Run(string.Empty);

        Assert.StartsWith("== Flashcards", screens[0]);
        // FailUnregisteredAndNameNotFound stops TinyIoC from building an unregistered concrete
        // type on the spot, so each of these must have been registered at start.
        foreach (var type in new[] { typeof(DSPersistence), typeof(QuestionRepository), typeof(AnswerRepository), typeof(StudyService) })
            Assert.True(TinyIoCContainer.Current.CanResolve(type, ResolveOptions.FailUnregisteredAndNameNotFound), type.Name);
        // After the first launch the data copy must match the shipped main.db byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "Assets", "main.db")), File.ReadAllBytes(DataCopy));
    }

    [Fact]
    public void ALaterLaunchKeepsTheDataCopy()
    {
        Launch(string.Empty);
        using (var db = new SQLiteConnection(DataCopy))
            db.Execute("UPDATE QUESTIONS SET TEXT = ? WHERE ID = 20", "Changed on the phone");

        var screens = Launch(Actions("study"));

        Assert.Contains("Changed on the phone", screens[3]);
    }
}

public class MenuTests : PhoneTest
{
    [Fact]
    public void ContinueShowsOnceASessionIsSavedAndResumesAtItsPosition()
    {
        var screens = Run(Actions("menu-continue"));

        // With no saved session the menu has no Continue button and a tap on it finds nothing;
        // once a session is saved at question 2 of 3, Continue appears and resumes there.
        Assert.DoesNotContain("btnContinue", screens[0]);
        Assert.Contains("(nothing on the screen takes that)", screens[1]);
        Assert.StartsWith("> tap btnStart\n== Options", screens[2].ReplaceLineEndings("\n"));
        Assert.Contains("progress: 2 OF 3", screens[5]);
        Assert.Contains("btnContinue: Continue", screens[7]);
        Assert.Contains("progress: 2 OF 3", screens[8]);
        Assert.Contains("capital of Spain", screens[8]);
    }

    [Fact]
    public void SupportComposesAnEmailToTheSupportAddress()
    {
        var screens = Run(Actions("menu-support"));

        Assert.Contains("email to support@mail.example: Flashcards support ticket", screens[1]);
    }

    [Fact]
    public void UnlockAsksToPurchaseAndTheAppStaysUnpaid()
    {
        var screens = Run(Actions("menu-unlock"));

        Assert.Contains("dialog: Unlock all the questions? [No] [Purchase]", screens[1]);
        // With the default billing, which returns no purchase, the dialog closes, the Unlock
        // button stays and the app remains unpaid.
        Assert.DoesNotContain("dialog", screens[2]);
        Assert.Contains("btnUnlock", screens[2]);
        Assert.False(Settings.IsPurchased);
    }
}

public class OptionsTests : PhoneTest
{
    [Fact]
    public void SwitchesAndFontSizeAreShownAgainOnTheNextVisit()
    {
        var screens = Run(Actions("options-kept"));

        // Leaving Options and opening it again must show the switches and the font size as they
        // were set.
        Assert.StartsWith("> tap btnBack\n== Flashcards", screens[5].ReplaceLineEndings("\n"));
        Assert.Contains("RandomOrder: Random order on", screens[6]);
        Assert.Contains("FavoriteOnly: Favorites only on", screens[6]);
        Assert.Contains("FontSize: 10", screens[6]);
    }

    [Fact]
    public void ContinueWithASearchThatMatchesNothingShowsNoQuestionMessage()
    {
        var screens = Run(Actions("options-search"));

        Assert.Contains("dialog: No questions match these options. [OK]", screens[3]);
    }

    [Fact]
    public void NoToThePurchaseStudiesOnlyTheUnpaidQuestions()
    {
        var screens = Run(Actions("options-unpaid"));

        Assert.Contains("dialog: Unlock all the questions? [No] [Purchase]", screens[2]);
        // Unpaid, the study holds three questions, ids 20, 40 and 60, shown in that order.
        Assert.Contains("progress: 1 OF 3", screens[3]);
        Assert.Contains("capital of Italy", screens[3]);
        Assert.Contains("capital of Spain", screens[4]);
        Assert.Contains("capital of Ireland", screens[5]);
    }

    [Fact]
    public void APurchaseMarksTheAppPurchasedAndGoesOnWithEveryQuestion()
    {
        var unpaid = CrossInAppBilling.Current;
        // CrossInAppBilling.Current is static, so the default billing is put back in finally and
        // does not leak into later tests.
        CrossInAppBilling.Current = new PaidBilling();
        try
        {
            var screens = Run(Actions("options-purchase"));

            Assert.Contains("dialog: Thank you! All the questions are unlocked. [OK]", screens[3]);
            // Once the app is purchased, studying goes on over all 60 questions, starting with the
            // first.
            Assert.Contains("progress: 1 OF 60", screens[4]);
            Assert.Contains("capital of France", screens[4]);
            Assert.DoesNotContain("btnUnlock", screens[5]);
            Assert.True(Settings.IsPurchased);
        }
        finally
        {
            CrossInAppBilling.Current = unpaid;
        }
    }
}

public class StudyTests : PhoneTest
{
    [Fact]
    public void OpensOnTheFirstQuestionAndShowAnswerAddsItsAnswer()
    {
        var screens = Run(Actions("study-answer"));

        Assert.Contains("progress: 1 OF 3", screens[3]);
        Assert.Contains("capital of Italy", screens[3]);
        // The answer stays hidden until Show answer is tapped, and that button then turns into
        // Next question.
        Assert.DoesNotContain("Rome", screens[3]);
        Assert.Contains("btnShowAnswer: Show answer", screens[3]);
        Assert.Contains("Rome", screens[4]);
        Assert.Contains("btnShowAnswer: Next question", screens[4]);
        Assert.Contains("progress: 2 OF 3", screens[5]);
        Assert.Contains("btnShowAnswer: Show answer", screens[5]);
    }

    [Fact]
    public void NextAndPreviousWrapAround()
    {
        var screens = Run(Actions("study-wrap"));

        // Both wraps are checked: the third of three questions, then the first again.
        Assert.Contains("progress: 3 OF 3", screens[4]);
        Assert.Contains("capital of Ireland", screens[4]);
        Assert.Contains("progress: 1 OF 3", screens[5]);
        Assert.Contains("capital of Italy", screens[5]);
    }

    [Fact]
    public void FavouriteTogglesAndIsKept()
    {
        var screens = Run(Actions("study-favourite"));

        // The icon switches between favorite and favorite_selected on each tap, and after a visit
        // to the menu and back the question still shows as a favourite.
        Assert.Contains("btnFavorite [favorite]", screens[3]);
        Assert.Contains("btnFavorite [favorite_selected]", screens[4]);
        Assert.Contains("btnFavorite [favorite]", screens[5]);
        Assert.Contains("btnFavorite [favorite_selected]", screens[6]);
        Assert.StartsWith("> tap btnBack\n== Flashcards", screens[7].ReplaceLineEndings("\n"));
        Assert.Contains("btnFavorite [favorite_selected]", screens[10]);
    }

    [Fact]
    public void SaveKeepsTheSessionAndAsksBeforeOverwritingIt()
    {
        var screens = Run(Actions("study-save"));

        Assert.Contains("toast: Questions saved", screens[4]);
        // A second save asks before it replaces the saved session and shows no toast until the
        // answer; the saved session ends at position 2 over the unpaid ids.
        Assert.Contains("dialog: Replace the questions saved before? [No] [Yes]", screens[6]);
        Assert.DoesNotContain("toast", screens[6]);
        Assert.Contains("toast: Questions saved", screens[7]);
        Assert.Equal(2, Settings.SavedSession.Position);
        Assert.Equal(new[] { 20, 40, 60 }, Settings.SavedSession.Questions.Select(q => q.Id));
    }
}
