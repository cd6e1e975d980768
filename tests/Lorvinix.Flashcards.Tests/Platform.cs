using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lorvinix.Flashcards.Core;
using Lorvinix.Mobile;
using Lorvinix.Mobile.Lifecycle;
using Lorvinix.Mobile.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.PictureChooser;
using MvvmCross.Plugins.WebBrowser;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The platform's side, as a phone's setup joins the app: its services, registered in Mvx,
/// record what the app shows and asks; each test has a new home (the app's storage folder).</summary>
public abstract class AppTest : IMvxViewPresenter, IUserInteraction, IMvxWebBrowserTask, IMvxFileStore, IMvxPictureChooserTask,
    INetworkConnectivityService, IApplicationLifecycle
{
    protected readonly string Home = Path.Combine(Path.GetTempPath(), "lorvinix-flashcards-tests", Guid.NewGuid().ToString("N"));
    protected List<IMvxViewModel> Shown = new List<IMvxViewModel>();
    protected readonly List<IMvxViewModel> Closed = new List<IMvxViewModel>();
    protected readonly List<string> Asked = new List<string>();
    protected readonly List<string> Pages = new List<string>();
    protected bool Answer = true;

    static AppTest()
    {
        Environment.SetEnvironmentVariable("LORVINIX_SERVICES_URL", AudioServer.Start());
    }

    protected AppTest()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
    }

    /// <summary>Starts the app, as the platform does; a start after the first is a restart.</summary>
    protected void Start()
    {
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        Shown = new List<IMvxViewModel>();
        Mvx.Reset();
        Mvx.RegisterSingleton<IMvxViewPresenter>(this);
        Mvx.RegisterSingleton<IUserInteraction>(this);
        Mvx.RegisterSingleton<IMvxWebBrowserTask>(this);
        Mvx.RegisterSingleton<IMvxFileStore>(this);
        Mvx.RegisterSingleton<IMvxPictureChooserTask>(this);
        Mvx.RegisterSingleton<INetworkConnectivityService>(this);
        Mvx.RegisterSingleton<IApplicationLifecycle>(this);
        var app = new AppModel<TabViewModel>();
        app.Initialize();
        Mvx.Resolve<IMvxAppStart>().Start();
    }

    protected T Last<T>() where T : class
    {
        lock (Shown)
            return Shown.OfType<T>().LastOrDefault();
    }

    protected void SignIn(string email)
    {
        Last<IntroViewModel>().SignInCommand.Execute(null);
        var signIn = Last<SignInViewModel>();
        signIn.Email = email;
        signIn.Password = "secret";
        signIn.SignInCommand.Execute(null);
    }

    /// <summary>Signs in, puts the word lists (id, text) in the user's documents folder and restarts:
    /// the stacks of the main view model.</summary>
    protected StacksViewModel SignedInWith(params string[] idsAndTexts)
    {
        Start();
        SignIn("reader@mail.example");
        for (int i = 0; i < idsAndTexts.Length; i += 2)
            WriteList(idsAndTexts[i], idsAndTexts[i + 1]);
        Start();
        return Last<TabViewModel>().StacksTable;
    }

    protected string Documents => Path.Combine(Home, "Documents", "Lorvinix", "Users",
        Mvx.Resolve<Lorvinix.Mobile.Accounts.AuthenticationManager>().User.Id.ToString(), "Documents", "Documents");

    protected void WriteList(string id, string text)
    {
        Directory.CreateDirectory(Documents);
        File.WriteAllText(Path.Combine(Documents, id + ".wordlist"), text);
    }

    /// <summary>Opens the stack from the stacks list, and waits for its cards.</summary>
    protected FlashcardViewModel Open(string id)
    {
        var stacks = Last<TabViewModel>().StacksTable;
        stacks.NavigateToItemCommand.Execute(stacks.StackViewModels.Single(x => x.Id == id));
        var flashcards = Last<FlashcardViewModel>();
        Assert.True(WaitFor(() => flashcards.IsLoaded));
        return flashcards;
    }

    protected static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
                return false;
            Thread.Sleep(10);
        }
        return true;
    }

    /// <summary>Waits for what the app does in the background.</summary>
    protected static void Done(Task task) => Assert.True(task.Wait(5000));

    /// <summary>Runs the action with the services out of reach: a port on this machine that nothing serves.</summary>
    protected static void Offline(Action action)
    {
        var servicesUrl = Environment.GetEnvironmentVariable("LORVINIX_SERVICES_URL");
        Environment.SetEnvironmentVariable("LORVINIX_SERVICES_URL", "http://127.0.0.1:1");
        try
        {
            action();
        }
        finally
        {
            Environment.SetEnvironmentVariable("LORVINIX_SERVICES_URL", servicesUrl);
        }
    }

    protected static T Done<T>(Task<T> task)
    {
        Done((Task)task);
        return task.Result;
    }

    public void Show(IMvxViewModel viewModel)
    {
        lock (Shown)
            Shown.Add(viewModel);
    }

    public void Close(IMvxViewModel viewModel) => Closed.Add(viewModel);

    public Task<bool> ConfirmAsync(string message, string title, string okButton, string cancelButton)
    {
        Asked.Add(title);
        return Task.FromResult(Answer);
    }

    public void ShowWebPage(string url) => Pages.Add(url);

    public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(NativePath(folderPath));
    public string PathCombine(string items0, string items1) => Path.Combine(items0, items1);
    public void WriteFile(string path, byte[] contents) => File.WriteAllBytes(NativePath(path), contents);
    public string NativePath(string path) => Path.Combine(Home, "files", path);

    public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled) =>
        pictureAvailable(new MemoryStream(new byte[] { 1, 2, 3 }));

    public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled) =>
        pictureAvailable(new MemoryStream(new byte[] { 4, 5 }));
}

/// <summary>A UI thread that is busy: what the app posts to it never runs.</summary>
class BusyContext : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object state)
    {
    }
}

/// <summary>The pronunciation service on this machine: audio for λόγος (as the cards and the
/// tutorial ask for it), nothing for θεός, and a page that isn't audio for any other lemma.</summary>
static class AudioServer
{
    public static readonly byte[] Audio = { 7, 7, 7 };

    public static string Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var lemma = context.Request.QueryString["lemma"];
                var response = context.Response;
                if (context.Request.Url.AbsolutePath != "/v1/Guide/GetPronunciation" || lemma == "θεός")
                    response.StatusCode = 404;
                else
                {
                    var audio = lemma == "λόγος" || lemma == "lemma.lbs.el.λόγος";
                    response.ContentType = audio ? "audio/mpeg" : "text/plain";
                    response.ContentLength64 = Audio.Length;
                    if (context.Request.HttpMethod != "HEAD")
                        response.OutputStream.Write(Audio);
                }
                response.Close();
            }
        });
        return url.TrimEnd('/');
    }
}
