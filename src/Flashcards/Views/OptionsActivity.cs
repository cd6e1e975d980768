/*
 * Lets the user pick study options and starts a study session from them. The favorite-only,
 * random-order and font-size controls are filled from Settings in OnCreate and write each change
 * straight back to Settings, while the search text is saved only when continue is tapped. Continue
 * asks the question repository for matching questions, stores them in Session.Current starting at
 * position zero, and finishes this screen before opening the study screen. When the content is not
 * purchased, a dialog first offers the in-app purchase; declining still starts studying, and a
 * completed purchase runs Continue again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Flashcards.Core;
using Flashcards.Core.Models;
using Flashcards.Core.Repositories;
using Flashcards.Core.Utility;
using Flashcards.Droid;
using Microsoft.AppCenter.Analytics;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace Flashcards.Views
{
    [Activity(
        Label = "Options",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
        )]
    public class OptionsActivity : BaseActivity
    {
        /// <summary>
        /// Resolved from the TinyIoC container in OnCreate; Continue needs it to be set.
        /// </summary>
        private QuestionRepository questionRepository;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.OptionsView);

            CrossCurrentActivity.Current.Activity = this;

            questionRepository = TinyIoC.TinyIoCContainer.Current.Resolve<QuestionRepository>();

            // Controls are seeded here, before OnResume attaches the change handlers, so these
            // assignments do not write back to Settings.
            FavoriteOnly.Checked = Settings.FavoriteOnly;
            RandomOrder.Checked = Settings.RandomOrder;
            // The seek bar starts at zero, so its progress is the font size minus
            // Constants.MinFontSize; with a minimum of 12, a stored size of 16 gives progress 4.
            FontSize.Progress = Settings.FontSize - Constants.MinFontSize;
        }

        protected override void RegisterEvents()
        {
            BtnContinue.Click += BtnContinue_Click;
            BtnBack.Click += BtnBack_Click;
            FavoriteOnly.CheckedChange += FavoriteOnly_CheckedChange;
            RandomOrder.CheckedChange += RandomOrder_CheckedChange;
            FontSize.ProgressChanged += FontSize_ProgressChanged;
        }

        protected override void UnregisterEvents()
        {
            BtnContinue.Click -= BtnContinue_Click;
            BtnBack.Click -= BtnBack_Click;
            FavoriteOnly.CheckedChange -= FavoriteOnly_CheckedChange;
            RandomOrder.CheckedChange -= RandomOrder_CheckedChange;
            FontSize.ProgressChanged -= FontSize_ProgressChanged;
        }

        private void FontSize_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Inverse of the mapping in OnCreate: with a minimum of 12, progress 4 stores 16; each
            // step of a drag is saved as it happens.
            Settings.FontSize = e.Progress + Constants.MinFontSize;
        }

        private void RandomOrder_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Each switch change is saved at once rather than waiting for continue.
            Settings.RandomOrder = e.IsChecked;
        }

        private void FavoriteOnly_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            Settings.FavoriteOnly = e.IsChecked;
        }

        private void BtnContinue_Click(object sender, EventArgs e)
        {
            Continue();
        }

        private void Continue()
        {
            // The search text is stored before the query and stays stored if nothing matches; it
            // is cleared only after a non-empty result.
            Settings.SearchText = Search.Text;

            var questions = questionRepository.GetQuestionListForSelectedOptions();

            // With no matches the user stays on this screen and Session.Current is left unchanged.
            if (!questions.Any())
            {
                new AlertDialog.Builder(this)
                    .SetMessage(GetString(Resource.String.NoQuestionMessage))
                    .SetPositiveButton(Resource.String.Ok, (IDialogInterfaceOnClickListener)null)
                    .Show();

                return;
            }

            Settings.SearchText = string.Empty;

            // Resets the shared session for a new run; ToList copies the results into a new list
            // held by the session.
            Session.Current.Position = 0;
            Session.Current.Questions = questions.ToList();

            // Unpaid users get the purchase offer each time they continue; the session is already
            // set, so declining still studies the selected questions.
            if (!Settings.IsPurchased)
            {
                new AlertDialog.Builder(this)
                    .SetMessage(GetString(Resource.String.PurchaseTitle))
                    .SetPositiveButton(Resource.String.Purchase, async (sp, ep) => await PurchaseAsync())
                    .SetNegativeButton(Resource.String.No, delegate
                    {
                        // Finishing first takes the options screen off the back stack, so going
                        // back from study returns to the menu.
                        Finish();
                        StartActivity(typeof(StudyActivity));
                    })
                    .Show();

                return;
            }

            Finish();
            StartActivity(typeof(StudyActivity));
        }

        /// <summary>
        /// Behaves the same as the system back key.
        /// </summary>
        private void BtnBack_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        /// <summary>
        /// Same billing flow as the menu screen: connect, buy Constants.FullContentId, treat
        /// AlreadyOwned as bought, show the message of any other exception, and always disconnect.
        /// </summary>
        private async Task PurchaseAsync()
        {
            var connected = false;

            try
            {
                connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);

                // Unavailable billing leaves the user on this screen, with the session prepared by
                // Continue unchanged.
                if (connected == false)
                {
                    new AlertDialog.Builder(this)
                        .SetMessage(GetString(Resource.String.BillingNotSupported))
                        .SetPositiveButton(GetString(Resource.String.Ok), (IDialogInterfaceOnClickListener)null)
                        .Show();

                    return;
                }

                var purchase = await CrossInAppBilling.Current.PurchaseAsync(Constants.FullContentId, ItemType.InAppPurchase, "apppayload");

                if (purchase != null)
                {
                    Purchased();
                }
            }
            catch (InAppBillingPurchaseException purchaseError)
            {
                // Other purchase errors, such as cancelling, end silently and leave the user here
                // without starting study.
                if (purchaseError.PurchaseError == PurchaseError.AlreadyOwned)
                {
                    Purchased();
                }
            }
            catch (Exception ex)
            {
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
        /// Unlike the menu version, confirming with OK runs Continue again: it re-reads the search
        /// box, rebuilds the session, and with IsPurchased now true goes straight to study.
        /// </summary>
        private void Purchased()
        {
            Settings.IsPurchased = true;

            new AlertDialog.Builder(this)
                .SetMessage(GetString(Resource.String.Purchased))
                .SetPositiveButton(GetString(Resource.String.Ok), (sender, e) => Continue())
                .Show();

            Analytics.TrackEvent("Purchased", null);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwards the purchase screen's result to the billing plugin so the pending purchase
            // can finish.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Views are found on first access and cached; every first access comes after
        /// SetContentView in OnCreate.
        /// </summary>
        private ImageView btnBack;
        private ImageView BtnBack
        {
            get { return btnBack ?? (btnBack = FindViewById<ImageView>(Resource.Id.btnBack)); }
        }

        private Button btnContinue;
        private Button BtnContinue
        {
            get { return btnContinue ?? (btnContinue = FindViewById<Button>(Resource.Id.btnContinue)); }
        }

        private EditText search;
        private EditText Search
        {
            get { return search ?? (search = FindViewById<EditText>(Resource.Id.Search)); }
        }

        private Switch randomOrder;
        private Switch RandomOrder
        {
            get { return randomOrder ?? (randomOrder = FindViewById<Switch>(Resource.Id.RandomOrder)); }
        }

        private Switch favoriteOnly;
        private Switch FavoriteOnly
        {
            get { return favoriteOnly ?? (favoriteOnly = FindViewById<Switch>(Resource.Id.FavoriteOnly)); }
        }

        private SeekBar fontSize;
        private SeekBar FontSize
        {
            get { return fontSize ?? (fontSize = FindViewById<SeekBar>(Resource.Id.FontSize)); }
        }
    }
}
