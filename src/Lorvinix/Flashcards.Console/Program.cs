/*
 * The word-list app's start on the console platform: it creates the app model, initializes it
 * and starts its app start, as a platform's setup does.
 */
using Lorvinix.Flashcards.Core;
using MvvmCross.Console;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

ConsolePlatform.Run(() =>
{
    var app = new AppModel<TabViewModel>();
    app.Initialize();
    Mvx.Resolve<IMvxAppStart>().Start();
});
