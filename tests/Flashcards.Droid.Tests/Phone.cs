using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A phone with a new home for each test, on which the app runs a file of actions.</summary>
public abstract class PhoneTest
{
    protected readonly string Home = Path.Combine(Path.GetTempPath(), "flashcards-droid-tests", Guid.NewGuid().ToString("N"));

    protected PhoneTest()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
    }

    protected static string Actions(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Actions", name + ".txt"));

    /// <summary>Runs the app in this process: the screens, the one it opens on first, then one an action.</summary>
    protected static string[] Run(string actions)
    {
        var screen = new StringWriter();
        Device.Run(typeof(Flashcards.Application).Assembly, new StringReader(actions), screen);
        return Screens(screen.ToString());
    }

    /// <summary>Launches the app in a process of its own, as a phone starts it anew.</summary>
    protected string[] Launch(string actions)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["HOME"] = Home;
        using var device = Process.Start(start);
        device.StandardInput.Write(actions);
        device.StandardInput.Close();
        var output = device.StandardOutput.ReadToEnd();
        device.WaitForExit();
        Assert.Equal(0, device.ExitCode);
        return Screens(output);
    }

    static string[] Screens(string output) =>
        output.Split(Environment.NewLine + Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
}

/// <summary>A store on which the purchase goes through, for tests alone.</summary>
public class PaidBilling : IInAppBilling
{
    public Task<bool> ConnectAsync(ItemType itemType) => Task.FromResult(true);

    public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
    {
        await Task.Yield();
        return new InAppBillingPurchase();
    }

    public Task DisconnectAsync() => Task.CompletedTask;
}
