/*
 * Part of the MvvmCross console platform: the views. It keeps the shown view models as a back
 * stack and prints the top one: its type, its public properties (a view model's own view models
 * nested, each collection's items numbered) and its commands. Audio that a view model receives is
 * played, that is, reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;

namespace MvvmCross.Console
{
    /// <summary>
    /// Unlike MvvmCross's platform presenters, which build a native view for each shown view model,
    /// this one keeps the view models themselves on a list used as a back stack and only prints the
    /// top one as text. Back calls the view model's own parameterless OnDismiss, or else its Close,
    /// by reflection, and then drops it from the stack. Audio that a view model receives is
    /// reported, not played.
    /// </summary>
    sealed class ConsolePresenter : IMvxViewPresenter
    {
        readonly List<IMvxViewModel> m_stack = new List<IMvxViewModel>();

        public IMvxViewModel Current => m_stack.LastOrDefault();

        public void Show(IMvxViewModel viewModel)
        {
            m_stack.Add(viewModel);
            viewModel.PropertyChanged += OnPropertyChanged;
        }

        public void Close(IMvxViewModel viewModel)
        {
            if (m_stack.Remove(viewModel))
                viewModel.PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>Leaves the shown view as the platform's Back does.</summary>
        public void Back()
        {
            var viewModel = Current;
            var leave = viewModel.GetType().GetMethod("OnDismiss", Type.EmptyTypes) ?? viewModel.GetType().GetMethod("Close", Type.EmptyTypes);
            leave?.Invoke(viewModel, null);
            Close(viewModel);
        }

        static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AudioBuffer" && sender.GetType().GetProperty("AudioBuffer")?.GetValue(sender) is byte[] audio)
                ConsolePlatform.Show($"audio played: {audio.Length} bytes");
        }

        public void Print()
        {
            if (Current != null)
                Print(Current, "");
        }

        static void Print(object viewModel, string indent)
        {
            System.Console.WriteLine($"{indent}== {viewModel.GetType().Name}");
            var commands = new List<string>();
            foreach (var property in Properties(viewModel))
            {
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    commands.Add(property.Name);
                    continue;
                }
                var value = Get(property, viewModel);
                if (value is IMvxViewModel nested)
                {
                    System.Console.WriteLine($"{indent}  {property.Name}:");
                    Print(nested, indent + "    ");
                }
                else if (value is IEnumerable items && !(value is string) && !(value is byte[]))
                {
                    System.Console.WriteLine($"{indent}  {property.Name}:");
                    int i = 0;
                    foreach (var item in items)
                        System.Console.WriteLine($"{indent}    [{i++}] {Inline(item)}");
                }
                else
                {
                    System.Console.WriteLine($"{indent}  {property.Name}: {Inline(value)}");
                }
            }
            if (commands.Count > 0)
                System.Console.WriteLine($"{indent}  Commands: {string.Join(", ", commands)}");
        }

        static IEnumerable<PropertyInfo> Properties(object value) =>
            value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

        static object Get(PropertyInfo property, object owner)
        {
            try
            {
                return property.GetValue(owner);
            }
            catch (TargetInvocationException e)
            {
                return $"({e.InnerException?.GetType().Name})";
            }
        }

        /// <summary>An item on one line: its value, or, where it has no text of its own, its properties.</summary>
        static string Inline(object item, int depth = 0)
        {
            if (item == null || item is string || item is byte[] || item.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object) || depth > 1)
                return Format(item);
            return "{" + string.Join(", ", Properties(item)
                .Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType) && !(typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string)))
                .Select(p => $"{p.Name}: {Inline(Get(p, item), depth + 1)}")) + "}";
        }

        static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "(none)";
                case byte[] bytes:
                    return $"{bytes.Length} bytes";
                case string text:
                    return text.Replace("\n", "\\n");
                default:
                    return value.ToString();
            }
        }
    }
}
