/*
 * Shared names and limits: the default persistence context key, the bundled database file name and
 * the font size bounds.
 */
using Xamarin.Essentials;

namespace Flashcards.Core.Utility;

public class Constants
{
    public const string DbDefaultContext = "_DEFAULT_";
    /// <summary>
    /// Recomputed from the app's package name on every read.
    /// </summary>
    public static string FullContentId => AppInfo.PackageName + ".full";
    public static readonly string TempFolderName = "tmp";
    public static readonly string MainDbName = "main.db";
    public static readonly int MinFontSize = 14;
    public static readonly int MaxFontSize = 40;
}
