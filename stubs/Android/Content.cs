/*
 * Stand-in for Mono.Android's Android.Content, Android.Content.Res, Android.Content.PM, Android.OS,
 * Android.Runtime, Android.Graphics and Android.Resource: the context with its assets and strings,
 * and the app's resources read from the Resources folder beside it through its Resource class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
    public class Context
    {
        public AssetManager Assets { get; } = new AssetManager();

        public string GetString(int resId) => ResourceTable.GetString(ResourceTable.NameOf(resId));
    }

    public class Intent
    {
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: the files of its Assets folder.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    /// <summary>
    /// The app's resources: the names behind the ids of the Resource class that the application's
    /// assembly names in its ResourceDesigner attribute, and the files of its Resources folder.
    /// </summary>
    static class ResourceTable
    {
        static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        static Dictionary<int, string> names;

        static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static string NameOf(int id)
        {
            if (names == null)
            {
                var app = global::Android.App.Application.Context.GetType().Assembly;
                var designer = app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName);
                names = designer.GetNestedTypes().SelectMany(kind => kind.GetFields())
                    .ToDictionary(field => (int)field.GetValue(null), field => field.Name);
            }
            return names.TryGetValue(id, out var name) ? name : null;
        }

        internal static string GetString(string name) =>
            XDocument.Load(Path.Combine(Folder, "values", "strings.xml")).Root
                .Elements("string").First(s => (string)s.Attribute("name") == name).Value;

        /// <summary>The text itself, or the string it names as @string/name.</summary>
        internal static string Resolve(string text) =>
            text != null && text.StartsWith("@string/") ? GetString(text.Substring(8)) : text;

        /// <summary>The views of a layout file, in their order, each made from its element's name.</summary>
        internal static List<View> Inflate(int layoutId)
        {
            var views = new List<View>();
            foreach (var element in XDocument.Load(Path.Combine(Folder, "layout", NameOf(layoutId) + ".xml")).Root.DescendantsAndSelf())
            {
                var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == element.Name.LocalName && typeof(View).IsAssignableFrom(t));
                if (type == null)
                    continue;
                var view = (View)Activator.CreateInstance(type);
                view.IdName = ((string)element.Attribute(Android + "id"))?.Substring("@+id/".Length);
                view.Visibility = Enum.Parse<ViewStates>((string)element.Attribute(Android + "visibility") ?? "visible", true);
                view.Inflate(name => (string)element.Attribute(Android + name));
                views.Add(view);
            }
            return views;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the app's Resource class, whose ids the resources are looked up by.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Library resource ids are fixed up here on a phone; an app with no libraries has none.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static Color Transparent => new Color();
    }

    public class Paint
    {
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Color
        {
            public const int Transparent = 0x0106000d;
        }
    }
}
