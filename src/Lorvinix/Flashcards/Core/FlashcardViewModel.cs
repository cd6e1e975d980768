/*
 * Runs a study session over one stack of flashcards. Init looks up the stack by id, then Start
 * loads the stack and, on a background task, builds a memorization algorithm, seeds it with cards
 * and selects the first card. The answer commands record a result with the algorithm and then move
 * to another card. The algorithm's StatusMemorized event persists the card's status and updates a
 * shared statistics object. UpdateCardProperties puts the front face up and refreshes text, audio
 * and font after every move. Pronunciation availability is checked by a fire-and-forget HEAD
 * request, and OnDismiss saves the current card only after a load that finished without
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Libronix.DigitalLibrary.Documents.MemorizationUtility;
using Libronix.Globalization;
using Libronix.Utility;
using Libronix.Utility.Logging;
using Libronix.Utility.Net;

using Lorvinix.Flashcards.Models;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

using Lorvinix.Mobile.ViewModels;

using Wintellect.PowerCollections;


namespace Lorvinix.Flashcards.Core
{
    public class FlashcardViewModel : CardViewModel
    {
        private const string c_defaultFontFamily = "Skolar Lorvinix";
        private const string c_hebrewFontFamily = "SBL Hebrew";
        /// <summary>
        /// Four intervals, from 30 minutes to 36 hours, are handed in this order to the Leitner
        /// algorithm when spaced repetition is enabled.
        /// </summary>
        private static readonly ReadOnlyCollection<TimeSpan> s_leitnerBoxTimes = new TimeSpan[]
        {
            TimeSpan.FromMinutes( 30 ),
            TimeSpan.FromHours( 4 ),
            TimeSpan.FromHours( 12 ),
            TimeSpan.FromHours( 36 ),
        }.AsReadOnly();

        private static readonly Logger Log = LogManager.GetLogger("FlashcardViewModel");
        /// <summary>
        /// One Random is shared by every instance and is used for the optional shuffles in
        /// PrepareFlashcardViewModel and AddStatusForNewEntries.
        /// </summary>
        private static readonly Random s_random = new Random();

        private readonly UserSettingsModel m_userSettingsModel;
        private readonly IStackManager m_stackManager;

        /// <summary>
        /// One source serves the view model's whole life. After CancelFlashcardLoad, its token
        /// stays cancelled for any later Load on the same instance.
        /// </summary>
        private readonly CancellationTokenSource m_cancellationTokenSource;
        private bool m_isCancelled;

        private bool m_hasPronunciation;
        private bool m_isLoading;
        private bool m_isLoaded;

        private StackInfo m_stackInfo;
        private Stack m_stack;
        private IMemorizationAlgorithm<Card> m_learningAlgorithm;
        private MemorizationStatistics m_statistics;

        #region Constructor
        public FlashcardViewModel(UserSettingsModel userSettingsModel, IStackManager stackManager)
            : base()
        {
            m_userSettingsModel = userSettingsModel;
            m_stackManager = stackManager;
            m_cancellationTokenSource = new CancellationTokenSource();
        }
        #endregion

        /// <summary>
        /// Must run before Start, StackTitle or SetViewReady, since they all dereference
        /// m_stackInfo. A null id throws at once rather than failing later in the stack manager.
        /// </summary>
        public void Init(string stackId)
        {
            if (stackId == null) throw new ArgumentNullException("stackId");
            m_stackInfo = m_stackManager.GetStackInfo(stackId);
        }

        /// <summary>
        /// base.Start runs before loading begins. Because this is async void, the caller returns as
        /// soon as Load first awaits.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            await Load();
        }

        public void OnDismiss()
        {
            // A cancelled or unfinished load may leave the algorithm missing or partly built, so
            // nothing is persisted. SaveStatus and UpdateEndSessionStatistics each also skip when
            // there is no current card.
            if (!m_isCancelled && m_isLoaded)
            {
                SaveStatus();
                UpdateEndSessionStatistics();
            }
        }

        /// <summary>
        /// IsLoading goes true first, then the stack is fetched and the algorithm is built
        /// off-thread, and the first card's properties are filled in. On cancellation the catch
        /// only logs, so IsLoading stays true and m_isLoaded stays false, which also makes
        /// OnDismiss skip saving.
        /// </summary>
        public async Task Load()
        {
            this.IsLoading = true;

            try
            {
                CancellationToken ct = m_cancellationTokenSource.Token;

                m_stack = await m_stackManager.LoadStackAsync(m_stackInfo.StackId, ct);
                // This is cleared after the stack arrives so IsLoaded reads false while the
                // algorithm is being rebuilt.
                m_isLoaded = false;

                await SetupFlashcardsAsync(ct);
                // Setup can finish after cancellation was requested, and this check stops the card
                // text from being updated in that case.
                ct.ThrowIfCancellationRequested();

                // An empty stack skips the card update but still counts as loaded, so the view can
                // show EmptyWordListMessage.
                if (HasItems)
                {
                    UpdateCardProperties();
                }

                m_isLoaded = true;
                this.IsLoading = false;
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Flashcard Loading Cancelled");
            }
        }

        public void CancelFlashcardLoad()
        {
            // The flag is set before cancelling so OnDismiss skips saving even if loading had
            // already completed.
            m_isCancelled = true;
            m_cancellationTokenSource.Cancel();
        }

        public async Task SetViewReady()
        {
            // The prompt appears only when the stack has no sections chosen. Answering "All"
            // (true) keeps the current session, while "Sections" navigates to SectionsViewModel
            // with this stack's id.
            if (!m_stackManager.HasSectionsSet(m_stackInfo.StackId))
            {
                string message = "Start memorizing all cards or choose specific sections to memorize.";
                string title = "Memorize All Sections?";
                string okay = "All";
                string cancel = "Sections";
                bool allCardsAnswer = await Mvx.Resolve<IUserInteraction>().ConfirmAsync(message, title, okay, cancel);

                if (!allCardsAnswer)
                {
                    ShowViewModel<SectionsViewModel>(new { stackId = m_stackInfo.StackId });
                }
            }
        }

        #region View Model public properties
        public bool IsLoading
        {
            get { return m_isLoading; }
            private set
            {
                if (m_isLoading != value)
                {
                    m_isLoading = value;
                    RaisePropertyChanged(() => IsLoading);
                }
            }
        }
        public static string IsLoadingProperty = "IsLoading";

        public bool IsLoaded
        {
            get { return m_isLoaded; }
        }

        public string StackTitle
        {
            get { return m_stackInfo.Title; }
        }

        public bool HasPreviousItem
        {
            // Valid only after setup has created the algorithm. Unlike HasItems, this property has
            // no null check.
            get { return m_learningAlgorithm.HasPreviousItem(); }
        }

        public bool HasItems
        {
            get { return m_learningAlgorithm != null && m_learningAlgorithm.CurrentItem != null; }
        }

        public string EmptyWordListMessage
        {
            get { return "This stack is empty."; }
        }

        /// <summary>
        /// Computed rather than stored: the button shows only when the current card's audio was
        /// verified and the front is up. For example, with audio present and the back showing, it
        /// returns true (hidden). Nothing notifies automatically, which is why
        /// UpdatePronunciationButton raises the change by hand.
        /// </summary>
        public new bool CurrentPronunciationButtonHidden
        {
            get { return !m_hasPronunciation || !FrontIsShowing; }
        }

        /// <summary>
        /// Combines the current card's pronunciation flag with FrontWasShowing, the face that was
        /// up before the last face change.
        /// </summary>
        public new bool PreviousPronunciationButtonHidden
        {
            get { return !m_hasPronunciation || !FrontWasShowing; }
        }

        public bool HasPronunciation
        {
            get { return m_hasPronunciation; }
            private set
            {
                if (m_hasPronunciation != value)
                {
                    m_hasPronunciation = value;
                    RaisePropertyChanged(() => HasPronunciation);
                }
            }
        }
        public static string HasPronunciationProperty = "HasPronunciation";

        public string BackgroundImagePath
        {
            get
            {
                if (!HasValidCustomBackgroundSettings)
                    return null;

                return m_userSettingsModel.BackgroundImagePath;
            }
        }

        public bool HasValidCustomBackgroundSettings
        {
            // Requires both the setting to be enabled and a non-blank path. BackgroundImagePath
            // returns null whenever this is false.
            get { return m_userSettingsModel.UseCustomBackground && !m_userSettingsModel.BackgroundImagePath.IsNullOrWhiteSpace(); }
        }

        public bool IsHebrewCardFont
        {
            get { return CardFont == c_hebrewFontFamily; }
        }
        #endregion

        #region View Model Commands


        public override void SkipCard()
        {
            // AnimateToNextCard is raised before the result is recorded, so listeners hear about
            // the animation before the card text changes.
            AnimateToNextCard = true;
            m_learningAlgorithm.MemorizeItem(CurrentItem, MemorizationResult.Skipped);
            GoToNextCard();
        }

        public override void FlippingCard()
        {
            UpdateFrontIsShowing(!FrontIsShowing);            
            UpdateCardText();
            UpdateFont();
        }

        public override void GotItCorrect()
        {
            AnimateToNextCard = true;
            // The result depends on the face showing when answered. If the front is up it counts
            // as KnewForward, and after a flip it counts as KnewBackward.
            MemorizationResult memorization = (FrontIsShowing) ? MemorizationResult.KnewForward : MemorizationResult.KnewBackward;
            m_learningAlgorithm.MemorizeItem(CurrentItem, memorization);
            GoToNextCard();
        }

        public override void MissedIt()
        {
            AnimateToNextCard = true;
            m_learningAlgorithm.MemorizeItem(CurrentItem, MemorizationResult.MissedCompletely);
            GoToNextCard();
        }

        public override void PreviousCard()
        {
            // Going back records Skipped for the card being left and, unlike the other moves, does
            // not request the next-card animation.
            m_learningAlgorithm.MemorizeItem(CurrentItem, MemorizationResult.Skipped);
            GoToPreviousCard();
        }

        protected override void Pronunciation()
        {
            StreamAudioBytesAsync();
        }
        #endregion

        #region Flashcard Logic
        protected void GoToNextCard()
        {
            // The outgoing text is captured before the algorithm moves, so PreviousCardText holds
            // the card just left.
            PreviousCardText = CurrentCardText;
            m_learningAlgorithm.ChooseNextItem();
            UpdateCardProperties();
        }

        protected void GoToPreviousCard()
        {
            PreviousCardText = CurrentCardText;
            m_learningAlgorithm.ChoosePreviousItem();
            UpdateCardProperties();
        }

        //Updates Proporties that are dependant on the current card
        protected void UpdateCardProperties()
        {
            //Reset State - Unflip, Texts, Audio
            UpdateFrontIsShowing(true);
            // The face is reset first, because both the text and the font are chosen from
            // FrontIsShowing.
            UpdateCardText();
            // This replaces AudioUrl with the new card's URL and may start the asynchronous
            // availability check.
            UpdateAudioProperties();
            UpdateFont();
        }
        #endregion

        #region Change Flashcard State
        private void SaveStatus()
        {
            // Without a current card, such as in an empty stack, there is nothing to persist.
            if (m_learningAlgorithm.CurrentItem != null)
                m_stackManager.SaveStatus(CurrentItem);
        }

        private void UpdateEndSessionStatistics()
        {
            if (m_learningAlgorithm.CurrentItem != null)
            {
                m_stackManager.UpdateStatistics(CurrentItem);
            }
        }
        #endregion

        #region Update Flashcard View - Card Text
        private void UpdateFrontIsShowing(bool isFrontShowing)
        {
            // The old face is copied before the new one is set. Both pronunciation properties are
            // computed from these values, so the button notifications follow.
            FrontWasShowing = FrontIsShowing;
            FrontIsShowing = isFrontShowing;
            UpdatePronunciationButton();
        }

        internal void UpdateCardText()
        {
            // With no current card, CurrentCardText keeps its previous value.
            if (CurrentItem != null)
            {
                CurrentCardText = FrontIsShowing ? CurrentItem.FrontText : CurrentItem.BackText;
            }
        }

        /// <summary>
        /// The Hebrew family can apply only while the front is showing, and the back always uses
        /// the default. The language comes from the card's FrontLanguage, and when that is empty it
        /// falls back to the first language detected from the front text's script. For example, a
        /// front language of "arc" gives the Hebrew font, but flipping to the back switches to the
        /// default.
        /// </summary>
        private void UpdateFont()
        {
            string fontFamily = c_defaultFontFamily;

            if (FrontIsShowing)
            {
                string fontLanguage = null;
                if (CurrentItem != null)
                {
                    fontLanguage = CurrentItem.FrontLanguage.Language;
                    if (string.IsNullOrEmpty(fontLanguage))
                    {
                        fontLanguage = TextScriptUtility.GetLanguages(TextScriptUtility.GetTextScript(CurrentItem.FrontText))
                                                        .Select(x => x.Language)
                                                        .FirstOrDefault();
                    }
                }

                // Only these three codes select the Hebrew family. Any other value, including null
                // when there is no card or no language was detected, keeps the default.
                if (fontLanguage == "he" || fontLanguage == "arc" || fontLanguage == "x-arc")
                {
                    fontFamily = c_hebrewFontFamily;
                }
            }

            CardFont = fontFamily;
        }
        #endregion

        #region Update Flashcard View - Pronunciation Button
        private void UpdateAudioProperties()
        {
            // The reset clears the previous card's flag and bytes first, so a stale true can never
            // show the button for a card without audio.
            ResetAudioProperties();
            if (AudioUrl != null)
                CheckForInternetConnection();
        }

        private void ResetAudioProperties()
        {
            // Assigning the field bypasses the AudioBuffer setter, so clearing the bytes raises no
            // notification.
            m_audioBuffer = null;
            HasPronunciation = false;
            // The null-conditional chain yields null when there is no current card or the card has
            // no audio URI, and UpdateAudioProperties then skips the check.
            AudioUrl = CurrentItem?.AudioUrl?.AbsoluteUri;
        }

        /// <summary>
        /// A fire-and-forget HEAD request that sets HasPronunciation only for status 200 with a
        /// Content-Type starting with "audio/". For example, "audio/mpeg" passes, while "text/html"
        /// logs a warning and leaves the flag false. A response can arrive after the user has
        /// already moved to another card.
        /// </summary>
        private async void CheckForInternetConnection()
        {
            try
            {
                var request = (HttpWebRequest) WebRequest.Create(AudioUrl);
                request.Method = "HEAD";

                using (HttpWebResponse response = await HttpWebRequestUtility.GetHttpResponseAsync(request))
                {
                    if (response.StatusCode == HttpStatusCode.OK && response.Headers["Content-Type"].DefaultIfEmpty("")
                                                                            .StartsWith("audio/", StringComparison.Ordinal))
                    {
                        HasPronunciation = true;
                    }
                    else
                        Log.Warn("Audio not available at {0} : {1}", request.RequestUri.AbsoluteUri, response.StatusDescription);
                }

                // Runs after both a success and a rejection so the computed button properties are
                // re-read by the view.
                UpdatePronunciationButton();
            }
            catch (AggregateException e)
            {
                // Failures are only logged, and HasPronunciation keeps the false value set by
                // ResetAudioProperties.
                Log.Warn(e.Flatten().StackTrace);
            }
            catch (WebException e)
            {
                Log.Error("FlashcardViewModel threw WebException:\n{0}\n\tWith response:\n\t{1}", e.Message, e.Response);
            }
        }

        private void UpdatePronunciationButton()
        {
            RaisePropertyChanged(() => CurrentPronunciationButtonHidden);
            RaisePropertyChanged(() => PreviousPronunciationButtonHidden);
        }
        #endregion

        #region Setup Flashcards
        private async Task SetupFlashcardsAsync(CancellationToken ct)
        {
            // Preparation moves off the calling thread. Cancellation is checked only before it
            // starts, so once PrepareFlashcardViewModel begins it runs to completion.
            await Task.Run(() => {
                if (ct.IsCancellationRequested)
                {
                    Log.Debug("SetupFlashcardsAsync was cancelled before it got started.");
                    ct.ThrowIfCancellationRequested();
                }

                PrepareFlashcardViewModel();
            });
        }

        private void PrepareFlashcardViewModel()
        {
            // Set the learning algorithm for the stack
            if (m_userSettingsModel.UseSpacedRepetition)
            {
                // Spaced repetition selects the Leitner algorithm with the four box intervals, and
                // otherwise cards come in sequence.
                m_learningAlgorithm = new LeitnerMemorizationAlgorithm<Card>(s_leitnerBoxTimes);
            }
            else
            {
                m_learningAlgorithm = new SequentialMemorizationAlgorithm<Card>();
            }
            // From here on, every recorded result flows through OnEntryMemorized, and cards added
            // to the stack later flow through OnDocumentEntriesAdded.
            m_learningAlgorithm.StatusMemorized += OnEntryMemorized;
            m_stack.CardsAdded += OnDocumentEntriesAdded;

            // Set the statistics for the stack
            m_statistics = m_stackManager.GetMemoryStatistics(m_stackInfo.StackId);

            bool? deletionStatus = m_stackManager.GetDocumentDeletionStatus(m_stackInfo.StackId);
            // Cards are added only when the deletion status is known and false. A null or true
            // status leaves the algorithm empty, so HasItems reports false.
            if (deletionStatus.HasValue && !deletionStatus.Value)
            {
                ReadOnlyCollection<Card> cardsWithoutStatus = m_stack.GetCardsWithoutMemorizationStatus();
                // When every card already has a status, all cards are added, shuffled first if
                // RandomizeOrder is set. Otherwise only the cards lacking a status go through
                // AddStatusForNewEntries in this branch.
                if (cardsWithoutStatus.IsNullOrEmpty())
                {
                    IEnumerable<Card> cards = m_stack.GetCards();
                    if (m_userSettingsModel.RandomizeOrder)
                    {
                        cards = Algorithms.RandomShuffle(cards, s_random);
                    }

                    m_learningAlgorithm.AddItems(cards);
                }
                else
                {
                    AddStatusForNewEntries(cardsWithoutStatus);
                }
            }

            // Selecting an item here is what makes CurrentItem available when Load fills in the
            // card properties.
            m_learningAlgorithm.ChooseNextItem();
        }

        private void OnDocumentEntriesAdded(object sender, GenericEventArgs<ReadOnlyCollection<Card>> e)
        {
            // add status for each of these entries
            AddStatusForNewEntries(e.Value);
        }

        private void AddStatusForNewEntries(IEnumerable<Card> entries)
        {
            // Each entry gets a default status saved before it is added to the algorithm, and each
            // one adds one to EntryCount. For example, three new cards raise EntryCount by 3.
            if (m_userSettingsModel.RandomizeOrder)
            {
                entries = Algorithms.RandomShuffle(entries, s_random);
            }

            foreach (Card entry in entries)
            {
                // initialize the database with default status
                m_stackManager.SaveStatus(entry);

                m_learningAlgorithm.AddItem(entry);

                // add to the total card count
                m_statistics.EntryCount++;
            }
        }

        void OnEntryMemorized(object sender, MemorizationEventArgs<Card> e)
        {
            Card entry = e.Item;

            // Status and statistics are persisted on every recorded result, including Skipped.
            m_stackManager.SaveStatus(entry);
            m_stackManager.UpdateStatistics(entry);

            // update memorized card count if this is the first time this card has been memorized
            if ((e.Memorization == MemorizationResult.KnewForward || e.Memorization == MemorizationResult.KnewBackward)
                && e.OldMemorization == MemorizationResult.MissedCompletely)
            {
                // The count changes only on transitions between missed and known. MissedCompletely
                // to KnewForward adds 1, KnewBackward to MissedCompletely subtracts 1, and Skipped
                // or known-to-known changes leave it unchanged.
                m_statistics.EntriesMemorized++;
            }
            else if (e.Memorization == MemorizationResult.MissedCompletely
                && (e.OldMemorization == MemorizationResult.KnewForward || e.OldMemorization == MemorizationResult.KnewBackward))
            {
                m_statistics.EntriesMemorized--;
            }

            // A gap under 15 minutes since the last recorded result is added to TotalSessionTime.
            // A longer gap counts as a new session and its time is not added. For example, a
            // 4-minute gap adds 4 minutes, while a 20-minute gap adds 1 to SessionCount. The
            // timestamp is then reset to now either way.
            TimeSpan time = DateTimeOffset.Now - m_statistics.LastSessionEndDate;
            if (time < TimeSpan.FromMinutes( 15 ))
            {
                m_statistics.TotalSessionTime += time;
            }
            else
            {
                m_statistics.SessionCount++;
            }
            m_statistics.LastSessionEndDate = DateTimeOffset.Now;
        }

        private void OnDocumentEntryRemoved(object sender, GenericEventArgs<Card> e)
        {
            Card entry = m_learningAlgorithm.Items.First(x => x == e.Value);
            m_learningAlgorithm.RemoveItem(entry);

            // subtract the count of document entries deleted to the total count
            m_statistics.EntryCount--;

            // update memorization status
            if (entry.LearningStatus > 0)
            {
                m_statistics.EntriesMemorized--;
            }
        }

        private Card CurrentItem
        {
            // Every card action reads through this property, so each one needs the algorithm that
            // setup creates.
            get { return m_learningAlgorithm.CurrentItem; }
        }
        #endregion
    }
}
