/*
 * Part of the MvvmCross console platform: the services that the maker's mobile library asks of
 * the platform. A confirmation is a prompt whose answer is the next line: the OK button's text
 * (or "ok", "yes") chooses OK, anything else the other button. The console is always connected and
 * always in the foreground.
 */
using System;
using System.Threading.Tasks;
using Lorvinix.Mobile;
using Lorvinix.Mobile.Lifecycle;
using Lorvinix.Mobile.ViewModels;
using MvvmCross.Platform;

namespace MvvmCross.Console
{
    public static partial class ConsolePlatform
    {
        static void RegisterAppServices()
        {
            Mvx.RegisterSingleton<IUserInteraction>(new UserInteraction());
            Mvx.RegisterSingleton<INetworkConnectivityService>(new NetworkConnectivity());
            Mvx.RegisterSingleton<IApplicationLifecycle>(new ApplicationLifecycle());
        }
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
