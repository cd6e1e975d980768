/*
 * Part of the MvvmCross console platform: the platform services that a phone would register.
 * Files are kept in the app's storage folder; a picture is chosen, or taken, by giving a picture
 * file's path at the prompt; a web page is shown by printing its address.
 */
using System;
using System.IO;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.PictureChooser;
using MvvmCross.Plugins.WebBrowser;

namespace MvvmCross.Console
{
    public static partial class ConsolePlatform
    {
        static void RegisterServices()
        {
            Mvx.RegisterSingleton<IMvxViewPresenter>(new ConsolePresenter());
            Mvx.RegisterSingleton<IMvxFileStore>(new FileStore());
            Mvx.RegisterSingleton<IMvxPictureChooserTask>(new PictureChooser());
            Mvx.RegisterSingleton<IMvxWebBrowserTask>(new WebBrowser());
            RegisterAppServices();
        }
    }

    sealed class FileStore : IMvxFileStore
    {
        static string Root => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(NativePath(folderPath));

        public string PathCombine(string items0, string items1) => Path.Combine(items0, items1);

        public void WriteFile(string path, byte[] contents) => File.WriteAllBytes(NativePath(path), contents);

        public string NativePath(string path) => Path.Combine(Root, path);
    }

    sealed class PictureChooser : IMvxPictureChooserTask
    {
        public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled) =>
            ConsolePlatform.Ask("choose a picture: the path of a picture file", path => Hand(path, pictureAvailable, assumeCancelled));

        public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled) =>
            ConsolePlatform.Ask("take a picture: the path of a picture file", path => Hand(path, pictureAvailable, assumeCancelled));

        static void Hand(string path, Action<Stream> pictureAvailable, Action assumeCancelled)
        {
            if (!File.Exists(path))
            {
                ConsolePlatform.Show("no picture");
                assumeCancelled();
                return;
            }
            using (var stream = File.OpenRead(path))
                pictureAvailable(stream);
        }
    }

    sealed class WebBrowser : IMvxWebBrowserTask
    {
        public void ShowWebPage(string url) => ConsolePlatform.Show("page: " + url);
    }
}
