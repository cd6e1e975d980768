/*
 * Abstract MvvmCross view model that holds what a flashcard screen shows: the current and previous
 * card text, which face is up, the font, whether the pronunciation button is hidden, and
 * downloaded audio bytes. The three command properties route taps to abstract handlers, and
 * subclasses supply the card logic. Most settable properties raise a change notification so bound
 * views refresh, and some do so only when the value actually changes. Audio is fetched from
 * AudioUrl into AudioBuffer by a blocking or an async method. A non-OK response or a WebException
 * clears the buffer instead of leaving stale bytes.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Windows.Input;
using Libronix.Utility;
using Libronix.Utility.Net;
using MvvmCross.Core.ViewModels;

namespace Lorvinix.Flashcards.Core
{
    public abstract class CardViewModel : MvxViewModel
    {
        private string m_currentCardText;
        private string m_previousCardText;
        private string m_cardFont;
        private bool m_frontIsShowing;
        private bool m_frontWasShowing;
        private bool m_animateToNextCard;
        private bool m_currentPronunciationButtonHidden;

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new MvxCommand, so two reads give two different
        /// objects that both call the same abstract handler.
        /// </summary>
        public ICommand CorrectCommand
        {
            get { return new MvxCommand(GotItCorrect); }
        }

        public ICommand IncorrectCommand
        {
            get { return new MvxCommand(MissedIt); }
        }

        public ICommand PronunciationCommand
        {
            get { return new MvxCommand(Pronunciation); }
        }
        #endregion

        public abstract void SkipCard();
        public abstract void PreviousCard();
        public abstract void FlippingCard();
        public abstract void GotItCorrect();
        public abstract void MissedIt();
        protected abstract void Pronunciation();

        #region Constants
        public string CorrectLabel
        {
            get { return "Got it"; }
        }

        public string IncorrectLabel
        {
            get { return "Missed it"; }
        }

        public string BackButtonText
        {
            get { return "Stacks"; }
        }

        public string RotationLockIcon
        {
            get { return @"Images/RotationLock"; }
        }

        public string PronunciationImageFileName
        {
            get { return @"Images/audio-icon"; }
        }

        public int CardFontSize
        {
            get { return 60; }
        }

        public int MinCardFontSize
        {
            get { return 24; }
        }

        public int MaxLinesOfFont
        {
            get { return 5; }
        }

        public int ButtonFontSize
        {
            get { return 18; }
        }

        public int CornerRadius
        {
            get { return 10; }
        }

        public int ShadowRadius
        {
            get { return 10; }
        }

        public int ShadowOpacity
        {
            get { return 1; }
        }

        public float MinimumScaleFactor
        {
            get { return 0.8f; }
        }
        #endregion

        /// <summary>
        /// Public array field, so any caller holding the view model can change these four values in
        /// place.
        /// </summary>
        public float[] Blue = new float[] {0.91764706f, 0.9490196f, 0.9882353f, 1};

        #region Display Text Properties
        public string CurrentCardText
        {
            get { return m_currentCardText; }

            set
            {
                m_currentCardText = value;
                RaisePropertyChanged(() => CurrentCardText);
            }
        }

        /// <summary>
        /// The setter stores and notifies, but FlashcardViewModel hides this property with `new`
        /// and a computed getter. Code that reads through a CardViewModel reference gets this
        /// stored field, while code that reads through the derived type gets the computed value.
        /// </summary>
        public bool CurrentPronunciationButtonHidden
        {
            get { return m_currentPronunciationButtonHidden; }
            set
            {
                m_currentPronunciationButtonHidden = value;
                RaisePropertyChanged(() => CurrentPronunciationButtonHidden);
            }
        }

        public string PreviousCardText
        {
            get { return m_previousCardText; }

            set
            {
                m_previousCardText = value;
                RaisePropertyChanged(() => PreviousCardText);
            }
        }
        /// <summary>
        /// Always true here. The derived class hides it with `new`, so what a binding sees depends
        /// on the static type it reads through.
        /// </summary>
        public bool PreviousPronunciationButtonHidden
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// These strings equal the property names sent in change notifications, so they can be
        /// compared with PropertyChangedEventArgs.PropertyName.
        /// </summary>
        public static string CurrentPronunciationButtonHiddenProperty = "CurrentPronunciationButtonHidden";
        public static string PreviousCardTextProperty = "PreviousCardText";
        public static string PreviousPronunciationButtonHiddenProperty = "PreviousPronunciationButtonHidden";

        public virtual string CardFont
        {
            get { return m_cardFont; }

            set
            {
                m_cardFont = value;
                RaisePropertyChanged(() => CardFont);
            }
        }
        public static string CardFontProperty = "CardFont";

        /// <summary>
        /// Notifies only on a real change, so setting the face that is already showing raises
        /// nothing. FrontWasShowing, by contrast, notifies on every set.
        /// </summary>
        public bool FrontIsShowing
        {
            get { return m_frontIsShowing; }

            set
            {
                if (m_frontIsShowing != value)
                {
                    m_frontIsShowing = value;
                    RaisePropertyChanged(() => FrontIsShowing);
                }
            }
        }
        public static string FrontIsShowingProperty = "FrontIsShowing";

        public bool FrontWasShowing
        {
            get { return m_frontWasShowing; }
            set
            {
                m_frontWasShowing = value;
                RaisePropertyChanged(() => FrontWasShowing);
            }
        }
        public static string FrontWasShowingProperty = "FrontWasShowing";

        /// <summary>
        /// Only a true value raises a notification. Resetting to false is stored silently, so
        /// listeners see one event per requested animation.
        /// </summary>
        public bool AnimateToNextCard
        {
            get { return m_animateToNextCard; }
            set 
            { 
                m_animateToNextCard = value;
                if (value)
                    RaisePropertyChanged(() => AnimateToNextCard);
            }
        }
        public static string AnimateToNextCardProperty = "AnimateToNextCard";

        /// <summary>
        /// The equality check means reassigning the same URL for a new card raises no AudioUrl
        /// notification.
        /// </summary>
        public string AudioUrl
        {
            get { return m_audioUrl; }
            set
            {
                if (m_audioUrl != value)
                {
                    m_audioUrl = value;
                    RaisePropertyChanged(() => AudioUrl);
                }
            }
        }
        public static string AudioUrlProperty = "AudioUrl";
        #endregion

        #region Pronunciation Properties
        private string m_audioUrl;
        /// <summary>
        /// Protected so a subclass can clear the bytes directly without raising an AudioBuffer
        /// notification, as ResetAudioProperties does.
        /// </summary>
        protected byte[] m_audioBuffer;
        
        public byte[] AudioBuffer
        {
            get { return m_audioBuffer; }
            set 
            {
                if (m_audioBuffer != value)
                {
                    m_audioBuffer = value;
                    RaisePropertyChanged(() => AudioBuffer);
                }
            }
        }
        public static string AudioBufferProperty = "AudioBuffer";
        #endregion

        /// <summary>
        /// Because this is async void, the caller continues at once and learns the outcome only
        /// through the AudioBuffer change notification. It reads the backing field, and a null or
        /// empty URL returns without touching AudioBuffer, so any earlier bytes stay in place.
        /// </summary>
        protected async void StreamAudioBytesAsync()
        {
            if (string.IsNullOrEmpty(m_audioUrl))
                return;

            try
            {
                using (HttpWebResponse response = await HttpWebRequestUtility.GetHttpResponseAsync((HttpWebRequest) WebRequest.Create(m_audioUrl)))
                {
                    // Only status 200 counts as success. Any other status that comes back as a
                    // response clears AudioBuffer, so a listener sees null rather than a partial
                    // body.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            // The whole body is read before it is assigned, so AudioBuffer goes
                            // straight from its old value to the full byte array with one
                            // notification.
                            AudioBuffer = stream.ReadAllBytes();
                        }
                    }
                    else
                        AudioBuffer = null;
                }
            }
            catch (WebException)
            {
                AudioBuffer = null;
            }
        }

        /// <summary>
        /// Blocking counterpart of StreamAudioBytesAsync that reads through the AudioUrl property
        /// and holds the calling thread until the body is read. The empty-URL, non-OK and
        /// WebException outcomes are the same.
        /// </summary>
        protected void StreamAudioBytes()
        {
            if (string.IsNullOrEmpty(AudioUrl))
                return;

            try
            {
                using (HttpWebResponse response = HttpWebRequestUtility.GetHttpResponse((HttpWebRequest) WebRequest.Create(AudioUrl)))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            AudioBuffer = stream.ReadAllBytes();
                        }
                    }
                    else
                        AudioBuffer = null;
                }
            }
            catch (WebException)
            {
                AudioBuffer = null;
            }
        }
    }
}
