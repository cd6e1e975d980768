/*
 * The MvvmCross console platform, a stand-in for a phone's views: it runs the app on one UI thread,
 * presents each view model shown by printing it, and takes the user's actions from standard
 * input, one a line:
 *   NAME [ARG]           runs the shown view model's command NAME
 *   call METHOD [ARGS]   calls a public method
 *   set PROPERTY VALUE   sets a property
 *   back                 leaves the view as Back does, calling OnDismiss() or Close() where there is one
 *   wait SECONDS         lets timers run
 * A name may be a path such as StacksTable.AddCommand; an argument is a number, a word, or a path
 * into the view model such as StackViewModels[1]. A prompt takes the next line as its answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Console
{
    public static partial class ConsolePlatform
    {
        static readonly TimeSpan s_settleTime = TimeSpan.FromSeconds(10);
        static readonly UiThread s_ui = new UiThread();
        static readonly List<Task> s_tasks = new List<Task>();
        static Action<string> s_prompt;

        /// <summary>Sets up the platform, runs <paramref name="start"/> on the UI thread, then the user's actions.</summary>
        public static void Run(Action start)
        {
            SynchronizationContext.SetSynchronizationContext(s_ui);
            s_ui.UnhandledException = Report;
            Mvx.Reset();
            RegisterServices();
            Act(start);

            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                System.Console.WriteLine("> " + line);
                var answer = s_prompt;
                s_prompt = null;
                Act(answer != null ? () => answer(line.Trim()) : () => Interpret(line.Trim()));
            }
        }

        static void Act(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e);
            }
            s_ui.Pump(() => s_ui.IsIdle && (s_prompt != null || (s_ui.Operations == 0 && s_tasks.All(t => t.IsCompleted))), s_settleTime);
            s_tasks.RemoveAll(t => t.IsCompleted);
            Presenter.Print();
        }

        internal static void Show(string what) => System.Console.WriteLine("» " + what);

        /// <summary>Shows a prompt; the next line of input is handed to <paramref name="answer"/>.</summary>
        internal static void Ask(string prompt, Action<string> answer)
        {
            Show(prompt);
            s_prompt = answer;
        }

        static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            System.Console.WriteLine($"! {e.GetType().Name}: {e.Message}");
        }

        static ConsolePresenter Presenter => (ConsolePresenter)Mvx.Resolve<IMvxViewPresenter>();

        static void Interpret(string line)
        {
            var viewModel = Presenter.Current ?? throw new InvalidOperationException("No view is shown.");
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "back":
                    Presenter.Back();
                    break;
                case "wait":
                    s_ui.Pump(() => false, TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "set":
                {
                    var parts = rest.Split(' ', 2);
                    var (target, name) = Owner(viewModel, parts[0]);
                    var property = target.GetType().GetProperty(name) ?? throw new MissingMemberException(name);
                    property.SetValue(target, Convert(parts.Length > 1 ? parts[1] : "", property.PropertyType));
                    break;
                }
                case "call":
                {
                    var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var (target, name) = Owner(viewModel, parts[0]);
                    var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parts.Length - 1)
                        ?? throw new MissingMethodException(name);
                    var arguments = method.GetParameters().Select((p, i) => Convert(Argument(viewModel, parts[i + 1]), p.ParameterType)).ToArray();
                    if (method.Invoke(target, arguments) is Task task)
                        s_tasks.Add(task.ContinueWith(t => { if (t.IsFaulted) Report(t.Exception.InnerException); }, TaskScheduler.FromCurrentSynchronizationContext()));
                    break;
                }
                default:
                {
                    var command = Resolve(viewModel, words[0]) as ICommand ?? throw new MissingMemberException(words[0] + " is no command");
                    var type = command.GetType().IsGenericType ? command.GetType().GetGenericArguments()[0] : typeof(object);
                    command.Execute(rest.Length == 0 ? null : Convert(Argument(viewModel, rest), type));
                    break;
                }
            }
        }

        /// <summary>The object that holds the last member of a path such as StacksTable.DeleteItemAt, and that member's name.</summary>
        static (object, string) Owner(object viewModel, string path)
        {
            int dot = path.LastIndexOf('.');
            return dot < 0 ? (viewModel, path) : (Resolve(viewModel, path.Substring(0, dot)), path.Substring(dot + 1));
        }

        /// <summary>The value at a path such as StacksTable.StackViewModels[1].</summary>
        static object Resolve(object value, string path)
        {
            foreach (Match step in Regex.Matches(path, @"(\w+)|\[(\d+)\]"))
            {
                if (step.Groups[1].Success)
                {
                    var property = value?.GetType().GetProperty(step.Groups[1].Value) ?? throw new MissingMemberException(path);
                    value = property.GetValue(value);
                }
                else
                {
                    value = ((IEnumerable)value).Cast<object>().ElementAt(int.Parse(step.Groups[2].Value));
                }
            }
            return value;
        }

        static object Argument(object viewModel, string text)
        {
            if (Regex.IsMatch(text, @"^[A-Za-z_]\w*(\.\w+|\[\d+\])*$"))
            {
                try
                {
                    return Resolve(viewModel, text);
                }
                catch (MissingMemberException)
                {
                }
            }
            return text;
        }

        static object Convert(object value, Type type)
        {
            if (!(value is string text) || type == typeof(string) || type == typeof(object))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
