/*
 * Runs a study session in a WebView, one question at a time, with controls to move forward and
 * back, reveal the answer, mark favorites and save the session. The activity resolves a
 * StudyService and registers its QuestionChanged method so the service can refresh the progress
 * label and favorite icon. Every HTML fragment the service renders goes through ApplyStyles before
 * it is loaded. Favorites are kept in a HashSet read from Settings once at creation and assigned
 * back to Settings on each toggle.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Flashcards.Core;
using Flashcards.Core.Models;
using Flashcards.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Flashcards.Droid;
using Android.Graphics;
using TinyIoC;


namespace Flashcards.Views
{
    [Activity(Label = "Questions", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class StudyActivity : BaseActivity
    {
        #region Private members

        StudyService studyService;

        HashSet<int> favoriteIds;

        private ImageView btnBack;
        private ImageView btnSave;
        private ImageView btnFavorite;
        private TextView progress;
        private WebView webView;
        private ImageView btnPrev;
        private ImageView btnNext;
        private Button btnShowAnswer;

        /// <summary>
        /// Each view property looks up its view on first access and caches it in the backing field.
        /// A lookup made before SetContentView in OnCreate finds nothing, leaves the field null and
        /// is repeated on the next access.
        /// </summary>
        ImageView BtnBack => btnBack ?? (btnBack = FindViewById<ImageView>(Resource.Id.btnBack));

        ImageView BtnSave => btnSave ?? (btnSave = FindViewById<ImageView>(Resource.Id.btnSave));

        ImageView BtnFavorite => btnFavorite ?? (btnFavorite = FindViewById<ImageView>(Resource.Id.btnFavorite));

        TextView Progress => progress ?? (progress = FindViewById<TextView>(Resource.Id.progress));

        WebView WebView => webView ?? (webView = FindViewById<WebView>(Resource.Id.webView));

        ImageView BtnPrev => btnPrev ?? (btnPrev = FindViewById<ImageView>(Resource.Id.btnPrev));

        ImageView BtnNext => btnNext ?? (btnNext = FindViewById<ImageView>(Resource.Id.btnNext));

        Button BtnShowAnswer => btnShowAnswer ?? (btnShowAnswer = FindViewById<Button>(Resource.Id.btnShowAnswer));

        #endregion


        #region Public override members

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.StudyLayout);

            // A transparent WebView background and a hardware layer let the activity layout show
            // through the page. The #FFFFFF00 body colour in ApplyStyles has zero alpha, so the
            // page itself adds no colour either.
            WebView.SetBackgroundResource(Android.Resource.Color.Transparent);
            WebView.SetBackgroundColor(Color.Transparent);
            WebView.SetLayerType(LayerType.Hardware, null);

            favoriteIds = Settings.FavoriteIds;

            // QuestionChanged is assigned before the first question is rendered so the progress
            // label and favorite icon are set for it too. Plain assignment replaces any handler
            // assigned earlier.
            studyService = TinyIoCContainer.Current.Resolve<StudyService>();
            studyService.QuestionChanged = QuestionChanged;

            ShowNextQuestion();
        }

        /// <summary>
        /// The system Back key steps to the previous question and never calls the base method, so
        /// only BtnBack closes the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            ShowPreviousQuestion();
        }

        #endregion


        #region Protected override methods

        protected override void RegisterEvents()
        {
            BtnBack.Click += BtnBack_Click;
            BtnNext.Click += BtnNext_Click;
            BtnPrev.Click += BtnPrev_Click;
            BtnShowAnswer.Click += BtnShowAnswer_Click;
            BtnFavorite.Click += BtnFavorite_Click;
            BtnSave.Click += BtnSave_Click;
        }

        protected override void UnregisterEvents()
        {
            BtnBack.Click -= BtnBack_Click;
            BtnNext.Click -= BtnNext_Click;
            BtnPrev.Click -= BtnPrev_Click;
            BtnShowAnswer.Click -= BtnShowAnswer_Click;
            BtnFavorite.Click -= BtnFavorite_Click;
            BtnSave.Click -= BtnSave_Click;
        }

        #endregion


        #region Public methods

        void QuestionChanged(int questionId)
        {
            // With Position 3 and QuestionsCount 20 the label reads "3 OF 20".
            Progress.Text = $"{Session.Current.Position} OF {studyService.QuestionsCount}";
            UpdateFavoriteBackground(questionId);
        }

        /// <summary>
        /// Picks the selected or plain favorite drawable depending on whether the id is in
        /// favoriteIds.
        /// </summary>
        void UpdateFavoriteBackground(int questionId)
        {
            if (favoriteIds.Contains(questionId))
            {
                BtnFavorite.SetBackgroundResource(Resource.Drawable.favorite_selected);
            }
            else
            {
                BtnFavorite.SetBackgroundResource(Resource.Drawable.favorite);
            }
        }

        public void ShowAnswer()
        {
            var html = studyService.RenderAnswer();
            RenderQuestion(html);
        }

        public void ShowPreviousQuestion()
        {
            var html = studyService.RenderPreviousQuestion();
            RenderQuestion(html);
        }

        #endregion


        #region Private methods

        void ShowNextQuestion()
        {
            var html = studyService.RenderNextQuestion();
            RenderQuestion(html);
        }

        /// <summary>
        /// The fragment is wrapped in the style block and loaded with an empty base URL, UTF-8
        /// encoding and no history URL.
        /// </summary>
        void RenderQuestion(string questionHtml)
        {
            var html = ApplyStyles(questionHtml);
            
            WebView.LoadDataWithBaseURL(string.Empty,
                                         html,
                                         "text/html",
                                         "UTF-8",
                                         null);
        }

        string ApplyStyles(string questionHtml)
        {
            var sb = new StringBuilder();

            // Braces are doubled to escape them in the interpolated string. The font size from
            // Settings applies in pixels to every element inside the body.
            sb.AppendLine($"<style>body {{margin:0;padding:10;background-color:#FFFFFF00;}} body * {{ font-size: {Settings.FontSize}px; font-family: Helvetica, tahoma, sans-serif; }}</style>")
              .AppendLine($"<body>{questionHtml}</body>");

            return sb.ToString();
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// IsAnswerRendered decides what the button does. After an answer it advances and relabels
        /// itself "show answer"; before one it reveals the answer and relabels itself "next
        /// question".
        /// </summary>
        void BtnShowAnswer_Click(object sender, EventArgs e)
        {
            if (studyService.IsAnswerRendered)
            {
                BtnShowAnswer.Text = GetString(Resource.String.show_answer);
                ShowNextQuestion();
            }
            else
            {
                BtnShowAnswer.Text = GetString(Resource.String.next_question);
                ShowAnswer();
            }
        }

        void BtnPrev_Click(object sender, EventArgs e)
        {
            ShowPreviousQuestion();
        }

        void BtnNext_Click(object sender, EventArgs e)
        {
            ShowNextQuestion();
        }

        void BtnBack_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Toggles the current question's id in the set, assigns the set back to Settings, then
        /// redraws the icon for that id.
        /// </summary>
        void BtnFavorite_Click(object sender, EventArgs e)
        {
            var questionId = studyService.CurrentQuestion.Id;

            if (favoriteIds.Contains(questionId))
            {
                favoriteIds.Remove(questionId);
            }
            else
            {
                favoriteIds.Add(questionId);
            }

            Settings.FavoriteIds = favoriteIds;
            UpdateFavoriteBackground(questionId);
        }

        void BtnSave_Click(object sender, EventArgs e)
        {
            // An existing saved session triggers a confirmation dialog. Only Yes overwrites it,
            // and No just closes the dialog.
            if (Settings.SavedSession != null)
            {
                new AlertDialog.Builder(this)
                    .SetMessage(GetString(Resource.String.questions_overwrite))
                    .SetPositiveButton(Resource.String.yes, (s, ev) =>
                    {
                        SaveSession();
                    })
                    .SetNegativeButton(Resource.String.no, (IDialogInterfaceOnClickListener)null)
                    .Show();
            }
            else
            {
                SaveSession();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Stores Session.Current as the saved session and confirms this with a short toast.
        /// </summary>
        void SaveSession()
        {
            Settings.SavedSession = Session.Current;
            Toast.MakeText(this, GetString(Resource.String.questions_saved), ToastLength.Short).Show();
        }

        #endregion
    }
}
