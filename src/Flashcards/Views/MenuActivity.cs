/*
 * Runs the launcher screen: it starts App Center analytics and crash reporting, shows the continue
 * button and hides the unlock button from stored Settings, and routes each button tap. Start goes
 * to the options screen, while continue loads Settings.SavedSession into Session.Current before
 * opening the study screen. Unlock offers a one-time in-app purchase through the billing plugin; a
 * completed or already-owned purchase sets Settings.IsPurchased and is tracked as an analytics
 * event. Button handlers are attached and detached through the BaseActivity resume and pause
 * hooks, and the controls themselves are looked up lazily and cached.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Flashcards.Core;
using Flashcards.Core.Models;
using Flashcards.Core.Utility;
using Flashcards.Droid;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Essentials;

namespace Flashcards.Views
{
    [Activity(
        Label = "@string/app_name",
        Theme = "@style/AppTheme",
        MainLauncher = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
    )]
    public class MenuActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.MenuView);

            // Hands this activity to plugins that read CrossCurrentActivity, such as the in-app
            // billing plugin used below.
            CrossCurrentActivity.Current.Activity = this;

            // Starts the Analytics and Crashes services; the TrackEvent call in Purchased depends
            // on this having run.
            AppCenter.Start("<app-center-secret>", typeof(Analytics), typeof(Crashes));
        }

        protected override void OnResume()
        {
            // The base call attaches the button handlers before the visibility checks below.
            base.OnResume();

            // This only ever shows the continue button; nothing in this activity hides it again.
            if (Settings.SavedSession != null)
            {
                BtnContinue.Visibility = ViewStates.Visible;
            }

            // After a purchase made on this screen, the unlock button disappears only on the next
            // resume.
            if (Settings.IsPurchased)
            {
                BtnUnlock.Visibility = ViewStates.Gone;
            }
        }

        protected override void RegisterEvents()
        {
            BtnStart.Click += BtnStart_Click;
            BtnContinue.Click += BtnContinue_Click;
            BtnSupport.Click += BtnSupport_Click;
            BtnUnlock.Click += BtnUnlock_Click;
        }

        protected override void UnregisterEvents()
        {
            BtnStart.Click -= BtnStart_Click;
            BtnContinue.Click -= BtnContinue_Click;
            BtnSupport.Click -= BtnSupport_Click;
            BtnUnlock.Click -= BtnUnlock_Click;
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(OptionsActivity));
        }

        private void BtnContinue_Click(object sender, EventArgs e)
        {
            Session.Current = Settings.SavedSession;
            // Study opens on the question after Position: step back to the one that was saved on.
            Session.Current.Position--;

            StartActivity(typeof(StudyActivity));
        }

        /// <summary>
        /// An event handler, so it is async void; any exception from building or composing the
        /// email, such as no mail support on the device, is swallowed and the tap does nothing.
        /// </summary>
        private async void BtnSupport_Click(object sender, EventArgs e)
        {
            try
            {
                 var message = new EmailMessage
                {
                    Subject = $"{AppInfo.Name} support ticket",
                    To = new System.Collections.Generic.List<string>
                    {
                        "support@mail.example"
                    } 
                 };

                await Email.ComposeAsync(message);
            }
            catch
            {
            }
        }

        private void BtnUnlock_Click(object sender, EventArgs e)
        {
            // Asks before buying: the positive button starts PurchaseAsync and the negative button
            // only closes the dialog.
            new AlertDialog.Builder(this)
                .SetMessage(GetString(Resource.String.PurchaseTitle))
                .SetPositiveButton(Resource.String.Purchase, async (sp, ep) => await PurchaseAsync())
                .SetNegativeButton(Resource.String.No, (IDialogInterfaceOnClickListener)null)
                .Show();
        }

        /// <summary>
        /// Connects to billing, buys Constants.FullContentId as a one-time in-app product, and
        /// disconnects in finally on every path, including a refused connection or a caught
        /// exception.
        /// </summary>
        private async Task PurchaseAsync()
        {
            var connected = false;

            try
            {
                connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);

                // A false result means billing is unavailable; the user is told, and the early
                // return still runs the finally disconnect.
                if (connected == false)
                {
                    new AlertDialog.Builder(this)
                        .SetMessage(GetString(Resource.String.BillingNotSupported))
                        .SetPositiveButton(GetString(Resource.String.Ok), (IDialogInterfaceOnClickListener)null)
                        .Show();

                    return;
                }

                var purchase = await CrossInAppBilling.Current.PurchaseAsync(Constants.FullContentId, ItemType.InAppPurchase, "apppayload");

                // A null purchase result is not treated as an error, and no message is shown.
                if (purchase != null)
                {
                    Purchased();
                }
            }
            catch (InAppBillingPurchaseException purchaseError)
            {
                // An already-owned product counts as bought, so the unlocked state is restored;
                // every other purchase error, such as the user cancelling, is dropped silently.
                if (purchaseError.PurchaseError == PurchaseError.AlreadyOwned)
                {
                    Purchased();
                }
            }
            catch (Exception ex)
            {
                // Any other failure shows its message text, or an empty message if it has none.
                new AlertDialog.Builder(this)
                    .SetMessage(ex?.Message ?? string.Empty)
                    .SetPositiveButton(GetString(Resource.String.Ok), (IDialogInterfaceOnClickListener)null)
                    .Show();
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        /// <summary>
        /// Persists the unlock, confirms it to the user and records an analytics event.
        /// </summary>
        private void Purchased()
        {
            Settings.IsPurchased = true;

            new AlertDialog.Builder(this)
                .SetMessage(GetString(Resource.String.Purchased))
                .SetPositiveButton(GetString(Resource.String.Ok), (IDialogInterfaceOnClickListener)null)
                .Show();

            Analytics.TrackEvent("Purchased", null);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Passes the purchase screen's result on to the billing plugin so the pending
            // PurchaseAsync call can complete.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Each view property finds its control on first use and caches it; first use must come
        /// after SetContentView, which holds because handlers are attached only from OnResume.
        /// </summary>
        private Button btnStart;
        private Button BtnStart
        {
            get { return btnStart ?? (btnStart = FindViewById<Button>(Resource.Id.btnStart)); }
        }

        private Button btnContinue;
        private Button BtnContinue
        {
            get { return btnContinue ?? (btnContinue = FindViewById<Button>(Resource.Id.btnContinue)); }
        }

        /// <summary>
        /// Unlock and support are image views rather than buttons, but expose the same Click event.
        /// </summary>
        private ImageView btnUnlock;
        private ImageView BtnUnlock
        {
            get { return btnUnlock ?? (btnUnlock = FindViewById<ImageView>(Resource.Id.btnUnlock)); }
        }

        private ImageView btnSupport;
        private ImageView BtnSupport
        {
            get { return btnSupport ?? (btnSupport = FindViewById<ImageView>(Resource.Id.btnSupport)); }
        }
    }
}
