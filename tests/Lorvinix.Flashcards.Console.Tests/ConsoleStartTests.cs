/*
 * Runs the console build of the app end to end. Each test starts it with dotnet as a child process
 * whose HOME is a temp folder unique to the test, writes a session of actions to its standard
 * input, closes it, and reads everything it printed. Run splits that output at every line starting
 * with "> ", and the assertions index into the resulting steps. Tests that need a signed-in user
 * first run register.txt in the same home, so the next run starts signed in. One test also starts
 * a pronunciation server process, which Dispose kills.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

/// <summary>
/// Runs the word-list app's console start as its user would, on the files of actions in Sessions/,
/// each in a new home. A run's output splits into the screen it opens on and one an action.
/// </summary>
public class ConsoleStartTests : IDisposable
{
    /// <summary>
    /// Working directory of every started process, and the folder the session files and
    /// greek.wordlist are read from.
    /// </summary>
    static readonly string Sessions = Path.Combine(AppContext.BaseDirectory, "Sessions");
    /// <summary>
    /// xUnit makes a new instance for each test, so runs within one test share this home and
    /// separate tests never do.
    /// </summary>
    readonly string m_home = Path.Combine(Path.GetTempPath(), "flashcards-console-tests", Guid.NewGuid().ToString("N"));
    Process m_server;

    /// <summary>
    /// Only the test that starts the pronunciation server sets m_server, so in every other test it
    /// is null here.
    /// </summary>
    public void Dispose() => m_server?.Kill();

    Process Start(string program, string arguments = "", string servicesUrl = null)
    {
        // The program path is quoted so a base directory with spaces stays one argument; callers
        // quote their own arguments.
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, program)}\" {arguments}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = Sessions,
        };
        start.Environment["HOME"] = m_home;
        // Without a URL the child keeps whatever LORVINIX_SERVICES_URL this process has.
        if (servicesUrl != null)
            start.Environment["LORVINIX_SERVICES_URL"] = servicesUrl;
        return Process.Start(start);
    }

    string[] Run(string actions, string servicesUrl = null, Func<Process, string> opening = null)
    {
        using var app = Start("Lorvinix.Flashcards.Console.dll", servicesUrl: servicesUrl);
        // Lets a test read the first screen before any action is written; with no callback output
        // starts as null, and the += below treats null as empty.
        var output = opening?.Invoke(app);
        app.StandardInput.Write(actions);
        app.StandardInput.Close();
        output += app.StandardOutput.ReadToEnd();
        // Fails the test if the app has not exited within 60 seconds of its input being closed.
        Assert.True(app.WaitForExit(60000));
        // The "> " marker is removed by the split: "A\n> x\nB\n> y" gives "A\n", "x\nB\n" and "y",
        // so steps[0] is the screen the app opens on.
        return Regex.Split(output, @"^> ", RegexOptions.Multiline);
    }

    static string Session(string name) => File.ReadAllText(Path.Combine(Sessions, name));

    /// <summary>
    /// Single() requires exactly one user folder under Users, so this works only after a run that
    /// signed someone in.
    /// </summary>
    string DocumentsFolder => Directory.GetDirectories(Path.Combine(m_home, "Documents", "Lorvinix", "Users")).Single() + "/Documents/Documents";

    [Fact]
    public void SignedOutTheIntroMovesOnAndSignInRefusesAnEmptyPassword()
    {
        var steps = Run(Session("intro.txt"));

        Assert.StartsWith("== IntroViewModel", steps[0]);
        Assert.Contains("SelectedMessage: {BackgroundImage: master-vocabulary", steps[0]);
        Assert.Contains("SelectedMessage: {BackgroundImage: hone-your-skills", steps[1]);
        Assert.Contains("SelectedMessage: {BackgroundImage: sync-from-lorvinix", steps[2]);
        Assert.Contains("ErrorMessage: Enter your email address and password to sign in.", steps[5]);
        Assert.Contains("» page: https://auth.example/oauth/v1/passwordreset", steps[6]);
        Assert.Contains("== TabViewModel", steps[8]);
        Assert.Contains("UserEmail: reader@mail.example", steps[8]);
    }

    [Fact]
    public void RegisterRefusesAnEmptyEmailThenRegisters()
    {
        var steps = Run(Session("register.txt"));

        Assert.Contains("ErrorMessage: Enter an email address and a password to create your account.", steps[3]);
        Assert.Contains("» page: https://auth.example/oauth/v1/terms", steps[4]);
        Assert.Contains("== TabViewModel", steps[6]);
    }

    [Fact]
    public void ARestartStillSignedInRunsEveryScreen()
    {
        Run(Session("register.txt"));
        File.Copy(Path.Combine(Sessions, "greek.wordlist"), Path.Combine(DocumentsFolder, "greek.wordlist"));
        var audio = Directory.CreateDirectory(Path.Combine(m_home, "audio")).FullName;
        // The two audio files differ in length (3 and 4 bytes), so "audio played: N bytes" shows
        // which lemma was served.
        File.WriteAllBytes(Path.Combine(audio, "λόγος.wav"), new byte[] { 1, 2, 3 });
        File.WriteAllBytes(Path.Combine(audio, "lemma.lbs.el.λόγος.wav"), new byte[] { 1, 2, 3, 4 });
        // Binding port 0 makes the OS pick a free port; the listener is stopped so the server can
        // bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        m_server = Start("PronunciationServer.dll", $"\"{audio}\" {port}");
        // Blocks until the server prints its first line, so the app does not start before the
        // server has been given time to listen.
        m_server.StandardOutput.ReadLine();

        var steps = Run(Session("study.txt"), $"http://127.0.0.1:{port}");

        Assert.Matches(@"^== TabViewModel(.|\n)*\[0\] {.*Title: Tutorial(.|\n)*\[1\] {.*Title: Greek, week 1", steps[0]);
        Assert.DoesNotContain("Title: Tutorial", steps[3]);
        Assert.Contains("» page: https://www.vendor.example/mobile/flashcards", steps[6]);
        Assert.Contains("CurrentCardText: λόγος", steps[7]);
        Assert.Contains("» prompt: Memorize All Sections?", steps[8]);
        Assert.Contains("» audio played: 3 bytes", steps[10]);
        Assert.Contains("CurrentCardText: word", steps[11]);
        Assert.Contains("CurrentCardText: ὁ θεός", steps[12]);
        Assert.Contains("CurrentCardText: ἀγάπη", steps[13]);
        Assert.Contains("CurrentCardText: κόσμος", steps[14]);
        Assert.Contains("CurrentCardText: ἀγάπη", steps[15]);
        Assert.StartsWith("back\n== TabViewModel", steps[16]);
        Assert.Contains("EntriesMemorized: 01", steps[17]);
        Assert.Contains("EntriesMemorized: 00", steps[18]);
        Assert.Contains("[1] {Title: John 3, IsEnabled: False}", steps[20]);
        Assert.Contains("EnabledSectionsText: (2 of 3)", steps[21]);
        Assert.Contains("CurrentCardText: Have fun!", steps[34]);
        Assert.Contains("» audio played: 4 bytes", steps[34]);
        Assert.Contains("InstructionsText: Tap anywhere to get back to your list of card stacks.", steps[35]);
        Assert.DoesNotContain("Title: Tutorial", steps[37]);
        Assert.Contains("» choose a picture", steps[38]);
        Assert.Matches(@"UseCustomBackground: True\n.*BackgroundImagePath: .*LorvinixFlashcards_Bkg.jpg", steps[39]);
        // No step of the whole run may contain a line beginning with "! ".
        Assert.DoesNotContain("\n! ", string.Concat(steps));
    }

    [Fact]
    public void SyncShowsAWordListAddedWhileTheAppRuns()
    {
        Run(Session("register.txt"));

        var steps = Run("call StacksTable.StartSync\nwait 1\n", opening: app =>
        {
            var screen = "";
            // Reads line by line until the screen ends with "TakePictureCommand\n"; only then is
            // the word list written, so it appears after the app has loaded its stacks and before
            // the sync action is sent.
            while (!screen.EndsWith("TakePictureCommand\n"))
                screen += app.StandardOutput.ReadLine() + "\n";
            File.WriteAllText(Path.Combine(DocumentsFolder, "aramaic.wordlist"), "Aramaic\nDaniel 2\tמַלְכָּא\tthe king\tarc\n");
            return screen;
        });

        // The opening screen predates the file; steps[2] follows the sync and its one-second wait.
        Assert.DoesNotContain("Title: Aramaic", steps[0]);
        Assert.Contains("Title: Aramaic", steps[2]);
    }
}
