/*
 * Drives a scripted flashcard tutorial that reuses the card screen but steps through fixed frames
 * instead of a real stack. Every card action (flip, got it, missed it, skip, previous,
 * pronunciation) calls UpdateCardText, which disables all controls, advances m_tutorialFrame one
 * step in the order LeftRight, GotMissed, Previous, Skip, Got, Pronunciation, End, and sets the
 * card text. SetUpNextTutorialFrame then enables only the buttons, gestures, arrows and
 * instruction text that the new frame teaches, so it has to run after the card change. Each
 * bindable setter raises PropertyChanged only when its value actually changes.
 */
using Lorvinix.Flashcards.Models;
using MvvmCross.Core.ViewModels;

namespace Lorvinix.Flashcards.Core
{
	public class TutorialViewModel : CardViewModel
	{
		const string c_leftRightInstruction = "Swipe left or right to\nflip the card.";
		const string c_gotMissedInstruction = "Press \"Missed it\"\nor \"Got it\"";
		const string c_skipInstruction = "Swipe up to skip\nthis card.";
		const string c_previousInstruction = "Swipe down to revisit\nthe previous card.";
		const string c_gotInstruction = "Pressing \"Got it\" on the front of the\ncard means you REALLY know this one.";
		const string c_pronunciationInstruction = "Pressing the Speaker button will\npronounce the word for you.";
		const string c_endInstruction = "Tap anywhere to get back to your list of card stacks.";

		/// <summary>
		/// Property names as strings, for listeners that compare
		/// PropertyChangedEventArgs.PropertyName.
		/// </summary>
		public static string LeftGestureEnabledProperty = "LeftGestureEnabled";
		public static string RightGestureEnabledProperty = "RightGestureEnabled";
		public static string UpGestureEnabledProperty = "UpGestureEnabled";
		public static string DownGestureEnabledProperty = "DownGestureEnabled";

		string m_instructionsText;
		bool m_pointLeftArrowHidden;
		bool m_pointRightArrowHidden;
		bool m_pointDownArrowHidden;
		bool m_pointUpArrowHidden;
		bool m_instructionsLabelHidden;

		bool m_correctButtonEnabled;
		bool m_incorrectButtonEnabled;

		bool m_leftGestureEnabled;
		bool m_rightGestureEnabled;
		bool m_upGestureEnabled;
		bool m_downGestureEnabled;

		TutorialFrame m_tutorialFrame;

		public TutorialViewModel ()
		{
			// Sets up the first step directly without assigning m_tutorialFrame: left and right
			// gestures and arrows are enabled with their instruction, both answer buttons are
			// disabled, and the front side shows "Front".
			m_instructionsText = c_leftRightInstruction;
			// Fixed audio source for the pronunciation step, played through StreamAudioBytes.
			AudioUrl = "https://libapi.vendor.example/v1/Guide/GetPronunciation?lemma=lemma.lbs.el.λόγος";
			FrontIsShowing = true;
			SetDefaultText ();

			CorrectButtonEnabled = false;
			IncorrectButtonEnabled = false;
			LeftGestureEnabled = true;
			RightGestureEnabled = true;
			UpGestureEnabled = false;
			DownGestureEnabled = false;

			CurrentPronunciationButtonHidden = true;
			InstructionsLabelHidden = false;

			PointLeftArrowHidden = false;
			PointRightArrowHidden = false;
			PointUpArrowHidden = true;
			PointDownArrowHidden = true;
		}

		public string BackgroundImagePath {
			get {
				return null;
			}
		}

		public string StackTitle {
			get {
				return "Tutorial: Using Flashcards";
			}
		}

		public string ArrowImage {
			get {
				return "Images/arrow";
			}
		}

		public override string CardFont {
			get {
				return "Skolar Lorvinix";
			}
		}

		public bool HasPronunciation {
			get {
				// True only while the card shows the pronunciation word, which UpdateCardText sets
				// for the Pronunciation frame; with no backing field, UpdateCardText raises its
				// change notification itself.
				return CurrentCardText == "λόγος";
			}
		}

		public bool PointLeftArrowHidden {
			get { return m_pointLeftArrowHidden; }
			set { 
				if (m_pointLeftArrowHidden != value) 
				{
					m_pointLeftArrowHidden = value; 
					RaisePropertyChanged (() => PointLeftArrowHidden);
				}
			}
		}

		public bool PointRightArrowHidden {
			get { return m_pointRightArrowHidden; }
			set { 
				if (m_pointRightArrowHidden != value) 
				{
					m_pointRightArrowHidden = value; 
					RaisePropertyChanged (() => PointRightArrowHidden);
				}
			}
		}

		public bool PointDownArrowHidden {
			get { return m_pointDownArrowHidden; }
			set { 
				if (m_pointDownArrowHidden != value) 
				{
					m_pointDownArrowHidden = value; 
					RaisePropertyChanged (() => PointDownArrowHidden);
				}
			}
		}

		public bool PointUpArrowHidden {
			get { return m_pointUpArrowHidden; }
			set { 
				if (m_pointUpArrowHidden != value) 
				{
					m_pointUpArrowHidden = value; 
					RaisePropertyChanged (() => PointUpArrowHidden);
				}
			}
		}

		public TutorialFrame TutorialFrame
		{
			get { return m_tutorialFrame; }
			set { 
				if (m_tutorialFrame != value) 
				{
					m_tutorialFrame = value; 
					RaisePropertyChanged (() => TutorialFrame);
				}
			}
		}

		public string InstructionsText {
			get { return m_instructionsText; }
			set {
				if (m_instructionsText != value) 
				{
					m_instructionsText = value; 
					RaisePropertyChanged (() => InstructionsText);
				}
			}
		}

		public bool InstructionsLabelHidden {
			get { return m_instructionsLabelHidden; }
			set {
				if (m_instructionsLabelHidden != value) {
					m_instructionsLabelHidden = value;
					RaisePropertyChanged (() => InstructionsLabelHidden);
				}
			}
		}

		public bool CorrectButtonEnabled {
			get { return m_correctButtonEnabled; }
			set {
				if (m_correctButtonEnabled != value)
				{
					m_correctButtonEnabled = value;
					RaisePropertyChanged(() => CorrectButtonEnabled);
				}
			}
		}

		public bool IncorrectButtonEnabled {
			get { return m_incorrectButtonEnabled; }
			set {
				if (m_incorrectButtonEnabled != value) {
					m_incorrectButtonEnabled = value;
					RaisePropertyChanged (() => IncorrectButtonEnabled);
				}
			}
		}

		public bool LeftGestureEnabled {
			get { return m_leftGestureEnabled; }
			set {
				if (m_leftGestureEnabled != value) {
					m_leftGestureEnabled = value;
					RaisePropertyChanged (() => LeftGestureEnabled);
				}
			}
		}

		public bool RightGestureEnabled {
			get { return m_rightGestureEnabled; }
			set {
				if (m_rightGestureEnabled != value) {
					m_rightGestureEnabled = value;
					RaisePropertyChanged (() => RightGestureEnabled);
				}
			}
		}

		public bool UpGestureEnabled {
			get { return m_upGestureEnabled; }
			set {
				if (m_upGestureEnabled != value) {
					m_upGestureEnabled = value;
					RaisePropertyChanged (() => UpGestureEnabled);
				}
			}
		}

		public bool DownGestureEnabled {
			get { return m_downGestureEnabled; }
			set {
				if (m_downGestureEnabled != value) {
					m_downGestureEnabled = value;
					RaisePropertyChanged (() => DownGestureEnabled);
				}
			}
		}

		public override void SkipCard()
		{
			AnimateToNextCard = true;
			GoToNextCard ();
		}

		public override void FlippingCard()
		{
			// A flip both turns the card and advances the frame; for example from LeftRight the
			// back side becomes current, the frame becomes GotMissed and the text reads "Back".
			UpdateFrontIsShowing (!FrontIsShowing);
			UpdateCardText ();
		}

		public override void GotItCorrect()
		{
			AnimateToNextCard = true;
			GoToNextCard ();
		}

		public override void MissedIt()
		{
			AnimateToNextCard = true;
			GoToNextCard ();
		}

		public override void PreviousCard()
		{
			// Unlike skip, got and missed, this leaves AnimateToNextCard unchanged; otherwise it
			// advances the tutorial the same way.
			GoToNextCard ();
		}

		protected override void Pronunciation ()
		{
			// Plays the audio, then advances, which from the Pronunciation frame moves to End.
			StreamAudioBytes ();
			GoToNextCard ();
		}

		protected void GoToNextCard()
		{
			// Keeps the outgoing text, then always turns to the front side before the text for the
			// next frame is chosen.
			PreviousCardText = CurrentCardText;
			UpdateFrontIsShowing (true);
			UpdateCardText ();
		}

		void UpdateFrontIsShowing (bool isFrontShowing)
		{
			// FrontWasShowing takes the side shown before the change, FrontIsShowing the new side.
			FrontWasShowing = FrontIsShowing;
			FrontIsShowing = isFrontShowing;
		}

		void UpdateCardText ()
		{
			// The reset has to come before the frame advance so nothing from the previous step
			// stays enabled; SetUpNextTutorialFrame turns on the controls for the new frame.
			ResetAllProperties ();
			PickNextFrame ();

			switch (m_tutorialFrame) 
			{
			case TutorialFrame.Pronunciation:
				CurrentCardText = "λόγος";
				RaisePropertyChanged (() => HasPronunciation);
				break;
			// End has no successor in PickNextFrame, so further actions keep showing "Have fun!".
			case TutorialFrame.End:
				CurrentCardText = "Have fun!";
				break;
			default:
				// Frames without special text show "Front" or "Back" according to the current
				// side.
				SetDefaultText ();
				break;
			}
		}

		void SetDefaultText()
		{
			CurrentCardText = FrontIsShowing ? "Front" : "Back";
		}

		void ResetAllProperties ()
		{
			CorrectButtonEnabled = false;
			IncorrectButtonEnabled = false;
			LeftGestureEnabled = false;
			RightGestureEnabled = false;
			UpGestureEnabled = false;
			DownGestureEnabled = false;

			CurrentPronunciationButtonHidden = true;
			InstructionsLabelHidden = true;

			PointLeftArrowHidden = true;
			PointRightArrowHidden = true;
			PointUpArrowHidden = true;
			PointDownArrowHidden = true;
		}

		void PickNextFrame ()
		{
			// Moves one step along the fixed order; End stays on End.
			switch (m_tutorialFrame)
			{
				case TutorialFrame.LeftRight:
					m_tutorialFrame = TutorialFrame.GotMissed;
					break;
				case TutorialFrame.GotMissed:
					m_tutorialFrame = TutorialFrame.Previous;
					break;
				case TutorialFrame.Previous:
					m_tutorialFrame = TutorialFrame.Skip;
					break;
				case TutorialFrame.Skip:
					m_tutorialFrame = TutorialFrame.Got;
					break;
				case TutorialFrame.Got:
					m_tutorialFrame = TutorialFrame.Pronunciation;
					break;
				case TutorialFrame.Pronunciation:
					m_tutorialFrame = TutorialFrame.End;
					break;
				case TutorialFrame.End:
					break;
			}
		}

		public void SetUpNextTutorialFrame()
		{
			// Shows the instruction label and enables only this frame's controls on top of the
			// all-off state left by ResetAllProperties; for example Skip enables just the up
			// gesture and up arrow. The Got frame enables only the correct button, whereas
			// GotMissed enables both answer buttons.
			InstructionsLabelHidden = false;
			switch (m_tutorialFrame)
			{
				case TutorialFrame.GotMissed:
					CorrectButtonEnabled = true;
					IncorrectButtonEnabled = true;
					InstructionsText = c_gotMissedInstruction;
					break;
				case TutorialFrame.Previous:
					DownGestureEnabled = true;
					PointDownArrowHidden = false;
					InstructionsText = c_previousInstruction;
					break;
				case TutorialFrame.Skip:
					UpGestureEnabled = true;
					PointUpArrowHidden = false;
					InstructionsText = c_skipInstruction;
					break;
				case TutorialFrame.Got:
					CorrectButtonEnabled = true;
					InstructionsText = c_gotInstruction;
					break;
				case TutorialFrame.Pronunciation:
					CurrentPronunciationButtonHidden = false;
					InstructionsText = c_pronunciationInstruction;
					break;
				case TutorialFrame.End:
					InstructionsText = c_endInstruction;
					break;
			}
		}
	}
}
