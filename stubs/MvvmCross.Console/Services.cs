/*
 * Part of the MvvmCross console platform: the platform services that a phone would register.
 * Files are kept in the app's storage folder; a picture is chosen, or taken, by giving a picture
 * file's path at the prompt; a web page is shown by printing its address. For the maker's mobile
 * library: a confirmation is a prompt whose answer is the next line (the OK button's text, or "ok",
 * "yes", chooses OK, anything else the other button); the console is always connected and always
 * in the foreground.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Lorvinix.Mobile;
using Lorvinix.Mobile.Lifecycle;
using Lorvinix.Mobile.ViewModels;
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
            Mvx.RegisterSingleton<IUserInteraction>(new UserInteraction());
            Mvx.RegisterSingleton<INetworkConnectivityService>(new NetworkConnectivity());
            Mvx.RegisterSingleton<IApplicationLifecycle>(new ApplicationLifecycle());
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

    sealed class UserInteraction : IUserInteraction
    {
        public Task<bool> ConfirmAsync(string message, string title, string okButton, string cancelButton)
        {
            var answer = new TaskCompletionSource<bool>();
            ConsolePlatform.Ask($"prompt: {title}: {message} [{okButton}] [{cancelButton}]", line =>
                answer.SetResult(line.Equals(okButton, StringComparison.OrdinalIgnoreCase) || line.Equals("ok", StringComparison.OrdinalIgnoreCase) || line.Equals("yes", StringComparison.OrdinalIgnoreCase)));
            return answer.Task;
        }
    }

    sealed class NetworkConnectivity : INetworkConnectivityService
    {
    }

    sealed class ApplicationLifecycle : IApplicationLifecycle
    {
    }
}
