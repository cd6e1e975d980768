/*
 * Runs a round of cards. The back card shows QuestionPreview, while questionFlashCard inside
 * FlipTrashBorder shows Question. A matching typed answer flips the front card; Enter, a click or
 * Next card then fades the border out, resets the card to its question side, fades it back in and
 * advances the generator. An optional one-second timer counts SecondsLeft down and shows the score
 * at zero. QuestionGenerator must be set before StartGame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FlashCards
{
    public partial class GameView : UserControl
    {
        private const int SecondsToPlay = 60;

        public static readonly DependencyProperty SecondsLeftProperty =
            DependencyProperty.Register("SecondsLeft",
                                        typeof(int),
                                        typeof(GameView),
                                        new PropertyMetadata(SecondsToPlay));

        private DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        public GameView()
        {
            InitializeComponent();

            StoryboardTrash.Completed += new EventHandler(StoryboardTrash_Completed);
            StoryboardNewCard.Completed += new EventHandler(StoryboardNewCard_Completed);

            timer.Tick += new EventHandler(timer_Tick);

            // Set explicitly so this binding keeps pointing at the view's SecondsLeft after
            // DataContext is set to the generator.
            textBlockSecondsLeft.DataContext = this;

            // Fades in the first card. Its Completed handler shows the Next card link and the
            // score.
            StoryboardNewCard.Begin();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            SecondsLeft--;

            // Ticks start from 60, so the round ends on the 60th tick. SecondsLeft goes back to 60
            // so the next timed round starts full.
            if (SecondsLeft == 0)
            {
                timer.Stop();
                SecondsLeft = SecondsToPlay;

                flashCard.Visibility = System.Windows.Visibility.Collapsed;
                FlipTrashBorder.Visibility = System.Windows.Visibility.Collapsed;

                timeUpMessage.Text = string.Format("You answered {0} questions correctly in 60 seconds",
                        QuestionGenerator.CorrectAnswers);

                flashCardTimeUp.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public int SecondsLeft
        {
            get { return (int)GetValue(SecondsLeftProperty); }
            set { SetValue(SecondsLeftProperty, value); }
        }

        public void StartGame()
        {
            questionFlashCard.ShowQuestion(false);
            flashCardTimeUp.Visibility = System.Windows.Visibility.Collapsed;
            flashCard.Visibility = System.Windows.Visibility.Visible;
            FlipTrashBorder.Visibility = System.Windows.Visibility.Visible;
            timerView.Visibility = TimeMe ? Visibility.Visible : Visibility.Collapsed;
            
            QuestionGenerator.ResetAndNextQuestion();

            textBoxAnswer.Text = "";
            textBoxAnswer.Focus();

            if (TimeMe)
            {
                timer.Start();
            }
        }

        public string GameTime { get; private set; }
        void StoryboardNewCard_Completed(object sender, EventArgs e)
        {
            hyperlinkButton.Visibility = Visibility.Visible;
            score.Visibility = Visibility.Visible;
            textBoxAnswer.Focus();
        }

        private void StoryboardTrash_Completed(object sender, EventArgs e)
        {
            textBoxAnswer.Text = "";

            // Stopping both storyboards releases their hold on the border's opacity, and Begin
            // then restarts the fade-in from 0. The card is turned back to its question side
            // before it becomes visible.
            StoryboardTrash.Seek(TimeSpan.Zero);
            StoryboardTrash.Stop();

            StoryboardNewCard.Seek(TimeSpan.Zero);
            StoryboardNewCard.Stop();

            questionFlashCard.ShowQuestion(false);

            StoryboardNewCard.Begin();

            // Runs as the fade-in starts from zero opacity, so the question swap is not seen. This
            // is the only call that counts a card as given.
            this.QuestionGenerator.NextQuestion(true);
        }

        public void SetMultiples(params int[] multiples)
        {
            QuestionGenerator.SetMultiples(multiples);
        }

        private void questionFlashCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on the question side reveals the answer without scoring it. A click on the
            // answer side moves on.
            if (questionFlashCard.IsAnswerShown)
            {
                nextCard();
            }
            else
            {
                score.Visibility = Visibility.Visible;
                questionFlashCard.ShowAnswer();
            }
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            nextCard();
        }

        private void nextCard()
        {
            // Hidden while the card fades out. StoryboardNewCard_Completed shows it again.
            this.hyperlinkButton.Visibility = Visibility.Collapsed;
            StoryboardTrash.Begin();
        }

        private IQuestionGenerator _questionGenerator;
        public IQuestionGenerator QuestionGenerator
        {
            get { return _questionGenerator; }
            set
            {
                _questionGenerator = value;
                // Both cards and the view bind to the generator, so the score, font size, Question
                // and QuestionPreview paths all resolve against it.
                questionFlashCard.DataContext = this.QuestionGenerator;
                flashCard.DataContext = this.QuestionGenerator;
                this.DataContext = this.QuestionGenerator;
            }
        }

        private void textBoxAnswer_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Checked on every keystroke with an exact string match. For "7 x 4=", typing "2" does
            // nothing, while "28" flips the card and scores; spaces or a leading zero never match.
            // Once the answer side is up, by typing or by a click, the card scores no more.
            if (!questionFlashCard.IsAnswerShown && textBoxAnswer.Text == QuestionGenerator.Question.Answer.ToString())
            {
                doCorrectAnswer();
            }
        }

        public bool TimeMe { get; set; }

        private void doCorrectAnswer()
        {
            QuestionGenerator.RegisterCorrectAnswer();
            questionFlashCard.ShowAnswer();
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter advances only once the answer side is up.
            if (e.Key == Key.Enter && questionFlashCard.IsAnswerShown)
            {
                nextCard();
            }
        }

        public event EventHandler<EventArgs> Reset;
        /// <summary>
        /// Handles both Start over and Try again. It stops the timer, restores 60 seconds, hides
        /// the cards and lets MainPage return to the type menu.
        /// </summary>
        private void buttonStartOver_Click(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            SecondsLeft = SecondsToPlay;

            flashCardTimeUp.Visibility = System.Windows.Visibility.Collapsed;
            flashCard.Visibility = System.Windows.Visibility.Collapsed;
            FlipTrashBorder.Visibility = System.Windows.Visibility.Collapsed;

            if (Reset != null)
            {
                Reset(this, System.EventArgs.Empty);
            }
        }
    }
}
