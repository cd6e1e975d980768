/*
 * Checks the core against the shipped database: stepping through and answering questions in the
 * study service, the question list's search, favourite, random and unpaid filters, and that saved
 * settings read back.
 */
using System.Linq;
using Flashcards.Core;
using Flashcards.Core.Models;

public class StudyServiceTests : CoreTestBase
{
    [Fact]
    public void NextWrapsPreviousGoesBackAndTheAnswerFollowsTheQuestion()
    {
        Session.Current.Questions = Questions.GetQuestionList(new[] { 1, 2, 3 }).ToList();
        Session.Current.Position = 0;
        int shown = 0;
        Study.QuestionChanged = id => shown = id;

        // The list works as a ring: three steps forward from position 0 end on id 3, a fourth
        // wraps to 1, and stepping back from 1 gives 3, then 2.
        Study.RenderNextQuestion();
        Study.RenderNextQuestion();
        Study.RenderNextQuestion();
        Assert.Equal(3, shown);
        Study.RenderNextQuestion();
        Assert.Equal(1, shown);
        Study.RenderPreviousQuestion();
        Assert.Equal(3, shown);
        Study.RenderPreviousQuestion();
        Assert.Equal(2, shown);

        var html = Study.RenderAnswer();
        Assert.True(Study.IsAnswerRendered);
        // The rendered answer keeps the question text and puts the answer text after it.
        var question = html.IndexOf("How many continents are there?");
        Assert.True(question >= 0 && html.IndexOf("Seven") > question, html);
    }
}

public class QuestionListTests : CoreTestBase
{
    static int[] Ids(System.Collections.Generic.IEnumerable<Question> questions) => questions.Select(q => q.Id).ToArray();

    public QuestionListTests()
    {
        // xUnit builds a new instance for each test, so every test starts paid and sees all
        // questions unless it clears this flag.
        Settings.IsPurchased = true;
    }

    [Fact]
    public void SearchMatchesQuestionOrAnswerText()
    {
        Settings.SearchText = "Jupiter";
        Assert.Equal(new[] { 4 }, Ids(Questions.GetQuestionListForSelectedOptions()));
        Settings.SearchText = "capital of Ire";
        Assert.Equal(new[] { 60 }, Ids(Questions.GetQuestionListForSelectedOptions()));
    }

    [Fact]
    public void FavouritesOnlyKeepsTheFavouriteIds()
    {
        Settings.FavoriteIds = new System.Collections.Generic.HashSet<int> { 7, 3 };
        Settings.FavoriteOnly = true;
        // The result follows the list's id order, 3 then 7, not the order in which the set was
        // filled.
        Assert.Equal(new[] { 3, 7 }, Ids(Questions.GetQuestionListForSelectedOptions()));
    }

    [Fact]
    public void RandomOrderShufflesEveryQuestion()
    {
        var ordered = Ids(Questions.GetQuestionListForSelectedOptions());
        Settings.RandomOrder = true;
        var shuffled = Ids(Questions.GetQuestionListForSelectedOptions());
        // Once sorted, the shuffle must hold exactly the same ids; left unsorted, it must differ
        // from the plain order.
        Assert.Equal(ordered, shuffled.OrderBy(id => id));
        Assert.NotEqual(ordered, shuffled);
    }

    [Fact]
    public void UnpaidKeepsOnlyIdsDivisibleByTwenty()
    {
        Settings.IsPurchased = false;
        // Unpaid, only every twentieth id stays, which leaves 20, 40 and 60 of the shipped
        // questions.
        Assert.Equal(new[] { 20, 40, 60 }, Ids(Questions.GetQuestionListForSelectedOptions()));
    }
}

public class SettingsTests
{
    [Fact]
    public void SavedSessionAndFavouritesAreKept()
    {
        // Made only to move HOME to a fresh folder, so the settings written below go to a new
        // home.
        new TestApplicationData();
        Session.Current.Questions = new[] { 5, 9, 2 }.Select(id => new Question { Id = id }).ToList();
        Session.Current.Position = 2;
        Settings.SavedSession = Session.Current;
        Settings.FavoriteIds = new System.Collections.Generic.HashSet<int> { 9 };

        var saved = Settings.SavedSession;
        // The saved session reads back as a new object that has the same position and question
        // ids.
        Assert.NotSame(Session.Current, saved);
        Assert.Equal(2, saved.Position);
        Assert.Equal(new[] { 5, 9, 2 }, saved.Questions.Select(q => q.Id));
        Assert.Equal(new[] { 9 }, Settings.FavoriteIds);
    }
}
