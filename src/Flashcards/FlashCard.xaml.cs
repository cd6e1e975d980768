/*
 * A content control with two visual states, Question and Answer. Its default template overlays
 * Content and AnswerContent and swaps their opacity. ShowAnswer and ShowQuestion move between the
 * states and record in IsAnswerShown which side is up; the game reads this to choose between
 * flipping and moving on.
 */
using System.Windows;
using System.Windows.Controls;

namespace FlashCards
{
    [TemplateVisualState(Name = "Answer", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Question", GroupName = "CommonStates")]
    public class FlashCard : ContentControl
    {
        public FlashCard()
        {
            DefaultStyleKey = typeof(FlashCard);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Starts on the question side, without animation, once the template parts exist.
            VisualStateManager.GoToState(this, "Question", false);
        }

        public static readonly DependencyProperty AnswerContentProperty =
            DependencyProperty.Register("AnswerContent",
                                        typeof(object),
                                        typeof(FlashCard),
                                        new PropertyMetadata("15"));
        public object AnswerContent 
        {
            get { return GetValue(AnswerContentProperty); }
            set { SetValue(AnswerContentProperty, value); }
        }

        public bool IsAnswerShown { get; set; }
        public void ShowAnswer()
        {
            VisualStateManager.GoToState(this, "Answer", true);
            IsAnswerShown = true;
        }

        public void ShowQuestion(bool transitions)
        {
            VisualStateManager.GoToState(this, "Question", transitions);
            IsAnswerShown = false;
        }
    }
}
