/*
 * Stand-in for Mono.Android's Android.App and for Android.Support.V7.App: the application, the
 * activity lifecycle on a back stack, alert dialogs and the attributes, with the members the app
 * calls. The device (stubs/Device) starts the app and brings the activities to rest after each
 * user action, as a phone's framework does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Context
    {
        /// <summary>The running application, as the app's context.</summary>
        public static Context Context { get; private set; }

        public Application()
        {
            Context = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        /// <summary>The back stack, the top last, and the activity that has last been resumed.</summary>
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static Activity Resumed;

        bool created;
        internal List<View> Views = new List<View>();

        internal string Label => ResourceTable.Resolve(GetType().GetCustomAttribute<ActivityAttribute>()?.Label);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void SetContentView(int layoutResID)
        {
            Views = ResourceTable.Inflate(layoutResID);
        }

        public T FindViewById<T>(int id) where T : View
        {
            var name = ResourceTable.NameOf(id);
            return (T)Views.FirstOrDefault(view => view.IdName == name);
        }

        public void StartActivity(Type type)
        {
            Stack.Add((Activity)Activator.CreateInstance(type));
        }

        public void Finish()
        {
            Stack.Remove(this);
        }

        /// <summary>
        /// Pauses the resumed activity when it is no longer on top, creates the new top and resumes
        /// it, until the top is the resumed one.
        /// </summary>
        internal static void Settle()
        {
            for (Activity top; (top = Stack.LastOrDefault()) != Resumed;)
            {
                if (Resumed != null)
                {
                    var paused = Resumed;
                    Resumed = null;
                    paused.OnPause();
                }
                else if (!top.created)
                {
                    top.created = true;
                    top.OnCreate(null);
                }
                else
                {
                    Resumed = top;
                    top.OnResume();
                }
            }
        }
    }

    public class AlertDialog : IDialogInterface
    {
        /// <summary>The dialogs on screen, the last one in front.</summary>
        internal static readonly List<AlertDialog> Open = new List<AlertDialog>();

        internal string Message;
        internal readonly List<(string Text, int Which, Action<AlertDialog, int> Click)> Buttons = new List<(string, int, Action<AlertDialog, int>)>();

        /// <summary>Closes the dialog, then runs the handler of its button.</summary>
        internal void Press(string text)
        {
            var button = Buttons.First(b => b.Text == text);
            Open.Remove(this);
            button.Click(this, button.Which);
        }

        public class Builder
        {
            readonly Context context;
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, -1, (d, which) => handler?.Invoke(d, new DialogClickEventArgs(which)));
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Add(text, -1, (d, which) => listener?.OnClick(d, which));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(context.GetString(textId), handler);
            public Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) => SetPositiveButton(context.GetString(textId), listener);

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Add(context.GetString(textId), -2, (d, which) => handler?.Invoke(d, new DialogClickEventArgs(which)));
            public Builder SetNegativeButton(int textId, IDialogInterfaceOnClickListener listener) => Add(context.GetString(textId), -2, (d, which) => listener?.OnClick(d, which));

            /// <summary>The negative button stands left of the positive one.</summary>
            Builder Add(string text, int which, Action<AlertDialog, int> click)
            {
                dialog.Buttons.Insert(which == -2 ? 0 : dialog.Buttons.Count, (text, which, click));
                return this;
            }

            public AlertDialog Show()
            {
                Open.Add(dialog);
                return dialog;
            }
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
