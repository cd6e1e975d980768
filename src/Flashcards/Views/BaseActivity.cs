/*
 * Ties event-handler wiring to the foreground lifecycle: subclasses attach handlers in
 * RegisterEvents right after OnResume and detach them in UnregisterEvents just before OnPause.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Flashcards.Views
{
    public class BaseActivity : AppCompatActivity
    {
        protected override void OnResume()
        {
            base.OnResume();
            RegisterEvents();
        }

        protected override void OnPause()
        {
            UnregisterEvents();
            base.OnPause();
        }

        protected virtual void RegisterEvents()
        {
        }

        protected virtual void UnregisterEvents()
        {
        }
    }
}
