/*
 * Drives the flashcard app's first-run tutorial and its settings table through view models
 * obtained from the AppTest base, asserting on what a user would see. Frame reduces the tutorial's
 * state to one string, so the whole run of frames can be compared against a single expected list.
 * The settings test changes values, calls Start again and reads a fresh SettingsTable to check
 * that the choices and the background image path are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorvinix.Flashcards;
using Lorvinix.Flashcards.Core;

public class TutorialAndSettingsTests : AppTest
{
    /// <summary>
    /// A gesture is listed only when it is enabled and its pointing arrow is not hidden, and the
    /// speaker only when its button is visible and the card has a pronunciation. Enabled controls
    /// are appended in this fixed order, each with a leading space, so a frame with none ends right
    /// after the instructions colon, as the End frame does.
    /// </summary>
    static string Frame(TutorialViewModel tutorial)
    {
        var controls = new[]
        {
            (tutorial.LeftGestureEnabled && !tutorial.PointLeftArrowHidden, " left"),
            (tutorial.RightGestureEnabled && !tutorial.PointRightArrowHidden, " right"),
            (tutorial.UpGestureEnabled && !tutorial.PointUpArrowHidden, " up"),
            (tutorial.DownGestureEnabled && !tutorial.PointDownArrowHidden, " down"),
            (tutorial.CorrectButtonEnabled, " got"),
            (tutorial.IncorrectButtonEnabled, " missed"),
            (!tutorial.CurrentPronunciationButtonHidden && tutorial.HasPronunciation, " speaker"),
        };
        return $"{tutorial.TutorialFrame} {tutorial.CurrentCardText}: {tutorial.InstructionsText}:" +
            string.Concat(controls.Where(x => x.Item1).Select(x => x.Item2));
    }

    [Fact]
    public void EachActionMovesTheTutorialToItsNextFrame()
    {
        var stacks = SignedInWith();
        stacks.NavigateToItemCommand.Execute(stacks.StackViewModels[0]);
        var tutorial = Assert.IsType<TutorialViewModel>(Shown.Last());
        var frames = new List<string> { Frame(tutorial) };

        // SetUpNextTutorialFrame must run after each action and before the frame is captured, so
        // six actions plus the starting frame give the seven expected entries.
        foreach (var action in new Action[] { tutorial.FlippingCard, tutorial.GotItCorrect, tutorial.PreviousCard, tutorial.SkipCard,
            tutorial.GotItCorrect, () => tutorial.PronunciationCommand.Execute(null) })
        {
            action();
            tutorial.SetUpNextTutorialFrame();
            frames.Add(Frame(tutorial));
        }

        Assert.Equal(new[]
        {
            "LeftRight Front: Swipe left or right to\nflip the card.: left right",
            "GotMissed Back: Press \"Missed it\"\nor \"Got it\": got missed",
            "Previous Front: Swipe down to revisit\nthe previous card.: down",
            "Skip Front: Swipe up to skip\nthis card.: up",
            "Got Front: Pressing \"Got it\" on the front of the\ncard means you REALLY know this one.: got",
            "Pronunciation λόγος: Pressing the Speaker button will\npronounce the word for you.: speaker",
            "End Have fun!: Tap anywhere to get back to your list of card stacks.:",
        }, frames);
        // The pronunciation action is expected to have filled AudioBuffer with AudioServer's
        // audio; a second request made inside Offline must leave the buffer null rather than keep
        // the earlier bytes.
        Assert.Equal(AudioServer.Audio, tutorial.AudioBuffer);
        Offline(() => tutorial.PronunciationCommand.Execute(null));
        Assert.Null(tutorial.AudioBuffer);
    }

    [Fact]
    public void TheSettingsAreKeptAndAChosenOrTakenPictureBecomesTheBackground()
    {
        SignedInWith();
        var settings = Last<TabViewModel>().SettingsTable;
        Assert.Equal("reader@mail.example", settings.UserEmail);
        settings.UseSpacedRepetition = false;
        settings.RandomizeOrder = false;

        // Choosing a picture and then taking one each update BackgroundImagePath's file, and the
        // second read shows the taken picture replacing the chosen one.
        settings.ChooseBackgroundCommand.Execute(null);
        Assert.True(settings.UseCustomBackground);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(settings.BackgroundImagePath));
        settings.TakePictureCommand.Execute(null);
        Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(settings.BackgroundImagePath));

        // Start runs the app again, so the settings table must be fetched anew; its values and
        // email must match those set before, and the path is compared in platform-native form.
        Start();
        settings = Last<TabViewModel>().SettingsTable;
        Assert.Equal((false, false, true), (settings.UseSpacedRepetition, settings.RandomizeOrder, settings.UseCustomBackground));
        Assert.Equal(NativePath(Path.Combine("LorvinixFlashcards_Bkg", "LorvinixFlashcards_Bkg.jpg")), settings.BackgroundImagePath);
        Assert.Equal("reader@mail.example", settings.UserEmail);
    }

    [Fact]
    public void DegreesToRadians()
    {
        // Compared to five decimal places, since the result is a double approximation of π/2.
        Assert.Equal(Math.PI / 2, MathUtility.DegreesToRadians(90), 5);
    }
}
