/*
 * Stand-in for the MvvmCross plug-in interfaces that the view models call: File, PictureChooser
 * and WebBrowser. The platform registers their implementations.
 */
using System;
using System.IO;

namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        void EnsureFolderExists(string folderPath);
        string PathCombine(string items0, string items1);
        void WriteFile(string path, byte[] contents);
        string NativePath(string path);
    }
}

namespace MvvmCross.Plugins.PictureChooser
{
    public interface IMvxPictureChooserTask
    {
        void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
        void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
    }
}

namespace MvvmCross.Plugins.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }
}
