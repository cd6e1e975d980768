/*
 * Exercises the intro, sign-in and registration screens in this process, with AppTest standing in
 * for the platform: Start builds the app afresh, and every view model the app shows, every page it
 * opens and every AuthenticationManager state are checked through AppTest's records and Mvx.
 */
using System.Diagnostics;
using System.Linq;
using Lorvinix.Flashcards.Core;
using Lorvinix.Mobile.Accounts;
using MvvmCross.Platform;

public class AccountTests : AppTest
{
    [Fact]
    public void TheStartShowsTheIntroWhenSignedOutAndTheTabsWhenSignedIn()
    {
        Start();
        Assert.IsType<IntroViewModel>(Assert.Single(Shown));

        SignIn("reader@mail.example");
        // A second Start is a restart in the same home, so the sign-in made above must have been
        // stored.
        Start();

        var tab = Assert.IsType<TabViewModel>(Assert.Single(Shown));
        Assert.True(tab.StacksTable.IsSignedIn);
        Assert.True(tab.SettingsTable.IsSignedIn);
    }

    [Fact]
    public void TheIntroMovesOnEveryFiveSecondsAndSelectMessagePicksOne()
    {
        // Started before Start so the measured interval includes startup; the range 4.5 to 9
        // seconds allows for scheduling delays.
        var clock = Stopwatch.StartNew();
        Start();
        var intro = Last<IntroViewModel>();
        Assert.Same(intro.Messages[0], intro.SelectedMessage);

        Assert.True(WaitFor(() => intro.SelectedMessage == intro.Messages[1], 9000));
        Assert.InRange(clock.Elapsed.TotalSeconds, 4.5, 9);
        // After jumping to message 3 by hand, the next automatic move goes to 4 a full interval
        // later, measured from the restarted clock.
        intro.SelectMessageCommand.Execute(3);
        Assert.Same(intro.Messages[3], intro.SelectedMessage);

        clock.Restart();
        Assert.True(WaitFor(() => intro.SelectedMessage == intro.Messages[4], 9000));
        Assert.InRange(clock.Elapsed.TotalSeconds, 4.5, 9);
    }

    [Fact]
    public void SignInRefusesAnEmptyFieldAndWithBothShowsTheMainViewModel()
    {
        Start();
        Last<IntroViewModel>().SignInCommand.Execute(null);
        var signIn = Last<SignInViewModel>();
        signIn.Email = "reader@mail.example";

        signIn.SignInCommand.Execute(null);
        Assert.Equal("Enter your email address and password to sign in.", signIn.ErrorMessage);
        // Still signed out, and nothing new was shown, since Shown.Last() is still the sign-in
        // screen.
        Assert.False(Mvx.Resolve<AuthenticationManager>().IsSignedIn);
        Assert.Same(signIn, Shown.Last());

        signIn.LostPasswordCommand.Execute(null);
        Assert.Equal(new[] { "https://auth.example/oauth/v1/passwordreset" }, Pages);

        signIn.Password = "secret";
        signIn.SignInCommand.Execute(null);
        Assert.Null(signIn.ErrorMessage);
        Assert.IsType<TabViewModel>(Shown.Last());
        Assert.Equal("reader@mail.example", Mvx.Resolve<AuthenticationManager>().User.Email.Value);
    }

    [Fact]
    public void RegisterRefusesAnEmptyFieldAndWithBothShowsTheMainViewModel()
    {
        Start();
        Last<IntroViewModel>().RegisterCommand.Execute(null);
        var register = Last<RegisterUserAccountViewModel>();
        register.Password = "secret";

        register.RegisterCommand.Execute(null);
        Assert.Equal("Enter an email address and a password to create your account.", register.ErrorMessage);
        Assert.False(Mvx.Resolve<AuthenticationManager>().IsSignedIn);
        Assert.Same(register, Shown.Last());

        register.ShowTermsCommand.Execute(null);
        Assert.Equal(new[] { "https://auth.example/oauth/v1/terms" }, Pages);

        register.Email = "new@mail.example";
        register.RegisterCommand.Execute(null);
        Assert.Null(register.ErrorMessage);
        Assert.IsType<TabViewModel>(Shown.Last());
        Assert.True(Mvx.Resolve<AuthenticationManager>().IsSignedIn);
    }
}
