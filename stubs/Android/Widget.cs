/*
 * Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Webkit: the views that the
 * app's layouts hold, made from a layout file, with their text, checked state, progress and page,
 * and toasts. The device shows them on its screen and hands the user's actions to them.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum LayerType
    {
        Hardware = 2,
    }

    public class View
    {
        /// <summary>The name of its android:id, and the resource id of its background.</summary>
        internal string IdName;
        internal int BackgroundResource;

        public event EventHandler Click;

        public ViewStates Visibility { get; set; }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
        }

        /// <summary>The screen shows no colours or layers.</summary>
        public void SetBackgroundColor(Color color)
        {
        }

        public void SetLayerType(LayerType layerType, Paint paint)
        {
        }

        /// <summary>Takes the layout's attributes, read by name.</summary>
        internal virtual void Inflate(Func<string, string> attribute)
        {
        }

        /// <summary>What the screen shows of the view beside its id.</summary>
        internal virtual string Shown => string.Empty;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Widget
{
    using Android.Content.Res;
    using Android.Views;

    public class TextView : View
    {
        public string Text { get; set; } = string.Empty;

        internal override void Inflate(Func<string, string> attribute) => Text = ResourceTable.Resolve(attribute("text")) ?? string.Empty;

        internal override string Shown => Text;
    }

    public class Button : TextView
    {
    }

    public class EditText : TextView
    {
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        internal override string Shown => $"{Text} {(Checked ? "on" : "off")}".Trim();

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
    }

    public class ImageView : View
    {
    }

    public class SeekBar : View
    {
        int progress;
        int max = 100;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>Kept between 0 and the layout's android:max.</summary>
        public int Progress
        {
            get => progress;
            set
            {
                value = Math.Clamp(value, 0, max);
                if (progress == value)
                    return;
                progress = value;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(value));
            }
        }

        internal override void Inflate(Func<string, string> attribute) => max = int.Parse(attribute("max") ?? "100");

        internal override string Shown => Progress.ToString();

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress)
            {
                Progress = progress;
            }

            public int Progress { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
    }

    public class Toast
    {
        /// <summary>The toasts shown since the screen was last drawn.</summary>
        internal static readonly List<string> Shown = new List<string>();

        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Shown.Add(text);
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public class WebView : View
    {
        string content = string.Empty;

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            content = data;
        }

        internal override string Shown => content;
    }
}
