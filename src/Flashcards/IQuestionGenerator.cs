/*
 * Pairs a question with its answer as untyped objects, and declares a question source that counts
 * correct answers and questions given, exposes a font size and raises property-change
 * notifications.
 */
using System.ComponentModel;

namespace FlashCards
{
    public class QuestionClass
    {
        /// <summary>
        /// Both fields are object, so a question or answer can be any type and readers must cast it
        /// back themselves.
        /// </summary>
        private object question;
        private object answer;

        public object Question
        {
            get { return question; }
            set { question = value; }
        }

        public object Answer
        {
            get { return answer; }
            set { answer = value; }
        }
    }

    public interface IQuestionGenerator : INotifyPropertyChanged
    {
        int CorrectAnswers { get; }

        int NumberOfQuestionsGiven { get; }

        double FontSize { get; }

        void NextQuestion(bool incrementTotal);

        void RegisterCorrectAnswer();

        void SetMultiples(int[] multiples);

        void ResetAndNextQuestion();


        QuestionClass Question { get; set; }
    }
}
