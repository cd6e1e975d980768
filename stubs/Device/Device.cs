/*
 * Stand-in for the phone that runs the Android app. It gives the app its storage folder, creates
 * its [Application] and calls OnCreate, starts the MainLauncher activity, and then takes the user's
 * actions from standard input, one a line:
 *   tap ID | type ID TEXT | switch ID on|off | seek ID N | press BUTTON-TEXT | back
 * After each action it prints the screen. The app runs on one thread, whose synchronization
 * context runs each continuation of the app's async handlers before the next action is read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;

public static class Device
{
    public static void Main() => Run(typeof(Flashcards.Application).Assembly, Console.In, Console.Out);

    /// <summary>Starts the app of the given assembly and runs it on the actions read from input.</summary>
    public static void Run(Assembly app, TextReader input, TextWriter screen)
    {
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
        Activity.Stack.Clear();
        Activity.Resumed = null;
        AlertDialog.Open.Clear();
        Toast.Shown.Clear();
        var mails = new List<string>();
        Email.Composer = message => mails.Add($"email to {string.Join(", ", message.To)}: {message.Subject}");

        var looper = new Looper();
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(looper);
        try
        {
            looper.Run(() =>
            {
                var application = (Android.App.Application)Activator.CreateInstance(app.GetTypes().Single(t => t.IsDefined(typeof(ApplicationAttribute))));
                application.OnCreate();
                Activity.Stack.Add((Activity)Activator.CreateInstance(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
            });
            Print(screen, mails);
            for (string line; (line = input.ReadLine()) != null;)
            {
                screen.WriteLine("> " + line);
                looper.Run(() => Act(line, screen));
                Print(screen, mails);
            }
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    static void Act(string line, TextWriter screen)
    {
        var words = line.Split(' ', 3);
        var top = Activity.Stack.LastOrDefault();
        var dialog = AlertDialog.Open.LastOrDefault();
        var view = words.Length > 1 && dialog == null
            ? top?.Views.FirstOrDefault(v => v.IdName == words[1] && v.Visibility == ViewStates.Visible)
            : null;
        var text = words.Length > 2 ? words[2] : string.Empty;
        var buttonText = line.Substring(words[0].Length).Trim();

        if (words[0] == "back" && dialog != null)
            AlertDialog.Open.Remove(dialog);
        else if (words[0] == "back" && top != null)
            top.OnBackPressed();
        else if (words[0] == "press" && dialog != null && dialog.Buttons.Any(b => b.Text == buttonText))
            dialog.Press(buttonText);
        else if (words[0] == "tap" && view != null)
            view.PerformClick();
        else if (words[0] == "type" && view is EditText editText)
            editText.Text = text;
        else if (words[0] == "switch" && view is Switch switchView && (text == "on" || text == "off"))
            switchView.Checked = text == "on";
        else if (words[0] == "seek" && view is SeekBar seekBar && int.TryParse(text, out var progress))
            seekBar.Progress = progress;
        else
            screen.WriteLine("(nothing on the screen takes that)");
    }

    static void Print(TextWriter screen, List<string> mails)
    {
        var top = Activity.Stack.LastOrDefault();
        screen.WriteLine("== " + (top == null ? "(home screen: the app has closed)" : top.Label));
        foreach (var view in top?.Views.Where(v => v.Visibility == ViewStates.Visible) ?? Enumerable.Empty<View>())
        {
            var background = ResourceTable.NameOf(view.BackgroundResource);
            screen.WriteLine($"{view.IdName}{(view.Shown == string.Empty ? "" : ": " + view.Shown.TrimEnd())}{(background == null ? "" : $" [{background}]")}");
        }
        foreach (var dialog in AlertDialog.Open)
            screen.WriteLine($"dialog: {dialog.Message} {string.Join(" ", dialog.Buttons.Select(b => $"[{b.Text}]"))}");
        foreach (var toast in Toast.Shown)
            screen.WriteLine("toast: " + toast);
        mails.ForEach(screen.WriteLine);
        Toast.Shown.Clear();
        mails.Clear();
        screen.WriteLine();
    }

    /// <summary>
    /// The app's main thread: runs an action, then every callback posted to it, and brings the
    /// activities to rest whenever nothing is left to run, until no async handler is still going.
    /// </summary>
    sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int running;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref running);
            Post(_ => { }, null);
        }

        public void Run(Action action)
        {
            Post(_ => action(), null);
            while (queue.Count > 0 || running > 0)
            {
                var (callback, state) = queue.Take();
                callback(state);
                if (queue.Count == 0)
                    Activity.Settle();
            }
        }
    }
}
