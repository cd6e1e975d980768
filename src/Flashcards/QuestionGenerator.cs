/*
 * Produces arithmetic flash-card questions and keeps the score that the game screen binds to. Each
 * subclass supplies only getQuestion. The base class keeps two questions in play: the current
 * Question and a QuestionPreview shown on the card behind it. NextQuestion moves the preview into
 * the current slot and then generates a fresh preview. Every public property raises
 * PropertyChanged, so bound text updates as it changes.
 */
using System.ComponentModel;

namespace FlashCards
{
    public abstract class QuestionGenerator : IQuestionGenerator, INotifyPropertyChanged
    {
        /// <summary>
        /// Called by NextQuestion whenever a card is needed, including twice from the base
        /// constructor before any subclass constructor body runs.
        /// </summary>
        protected abstract QuestionClass getQuestion();
        
        private int _correctAnswers;
        /// <summary>
        /// Only RegisterCorrectAnswer changes this, and nothing here resets it. A round starts from
        /// zero because the menu builds a new generator for each practice type.
        /// </summary>
        public int CorrectAnswers
        {
            get
            {
                return _correctAnswers;
            }
            private set
            {
                _correctAnswers = value;
                InvokePropertyChanged("CorrectAnswers");
            }
        }

        private int _numberOfQuestionsGiven;
        /// <summary>
        /// Counts cards moved past, not cards answered. Only NextQuestion(true) increments it, so a
        /// card revealed by clicking counts here but not in CorrectAnswers.
        /// </summary>
        public int NumberOfQuestionsGiven
        {
            get
            {
                return _numberOfQuestionsGiven;
            }
            private set
            {
                _numberOfQuestionsGiven = value;
                InvokePropertyChanged("NumberOfQuestionsGiven");
            }
        }

        /// <summary>
        /// Base card text size. Subclasses may override it, and the game screen binds its card font
        /// sizes to it.
        /// </summary>
        public virtual double FontSize
        {
            get
            {
                return 133.0;
            }
        }

        protected readonly System.Random Random = new System.Random();
        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, int>> _questions =
            new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, int>>();

        /// <summary>
        /// The tables the multiplication subclass draws from. SetMultiples replaces them.
        /// </summary>
        protected int[] _multiples = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };

        public QuestionGenerator()
        {
            NextQuestion(false);
        }

        private QuestionClass _question;
        public QuestionClass Question 
        {
            get
            {
                return _question;
            }
            set
            {
                _question = value;
                InvokePropertyChanged("Question");
            }
        }

        private QuestionClass _questionPreview;
        public QuestionClass QuestionPreview
        {
            get
            {
                return _questionPreview;
            }
            set
            {
                _questionPreview = value;
                InvokePropertyChanged("QuestionPreview");
            }
        }

        public void NextQuestion(bool incrementTotal)
        {
            if (incrementTotal)
            {
                NumberOfQuestionsGiven++;
            }

            // A null preview means a fresh start, so one is generated just to be promoted. Without
            // this step Question would become null.
            if (QuestionPreview == null)
            {
                QuestionPreview = getQuestion();
            }

            Question = QuestionPreview;

            QuestionPreview = getQuestion();
        }

        public void RegisterCorrectAnswer()
        {
            CorrectAnswers++;
        }

        public void SetMultiples(int[] multiples)
        {
            // An empty choice, such as the picker's play button with no table checked, keeps the
            // tables already set.
            if (multiples.Length > 0)
            {
                _multiples = multiples;
            }
            // Drops the preview built from the old tables. After switching from 1 to 9 to {7},
            // both the new question and the new preview are 7 x something.
            QuestionPreview = null;
            NextQuestion(false);
        }

        public void ResetAndNextQuestion()
        {
            QuestionPreview = null;
            NextQuestion(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void InvokePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    class SubtractionQuestionGenerator : QuestionGenerator
    {
        protected override QuestionClass getQuestion()
        {
            int x = Random.Next(1, 10);
            int y = Random.Next(0, x);
            // y is drawn below x, so the answer is 1 to 9 and never zero or negative. For example,
            // x = 6 and y = 2 give "6-2=" with answer "4".
            return new QuestionClass() { Question = x + "-" + y + "=", Answer = (x - y).ToString() };
        }
    }

    class NegativeQuestionGenerator : QuestionGenerator
    {
        protected override QuestionClass getQuestion()
        {
            int x = Random.Next(0, 10);
            int y = Random.Next(0, 10);

            bool isAdd = Random.Next(0, 3) == 1;
            string sign = isAdd ? "+" : "-";

            bool isNegative1 = Random.Next(0, 3) == 1;
            // At least one operand is negative. The second is always negative when the first is
            // not, and has even odds of being negative when the first is.
            bool isNegative2 = isNegative1 ? Random.Next(0, 2) == 1 : true;
            
            string x2 = isNegative1 ? "⁻" + x : x.ToString();
            string y2 = isNegative2 ? "⁻" + y : y.ToString();
            
            if (isNegative1)
            {
                // The numbers are negated only after the display strings are built, so the
                // superscript minus marks each sign. For example, x = 3 and y = 5 with only the
                // second negative, subtracting, give "3-⁻5=" with answer "8".
                x *= -1;
            }

            if (isNegative2)
            {
                y *= -1;
            }

            int result =  isAdd ? x + y : x - y;
            return new QuestionClass() { Question = x2 + sign + y2 + "=", Answer = result.ToString() };
        }
    }

    class DivisionQuestionGenerator : QuestionGenerator
    {
        protected override QuestionClass getQuestion()
        {
            int x = Random.Next(1, 10);
            int y = Random.Next(1, 10);
            int m = x * y;
            // The dividend is built as a product, so the division is always exact and the answer
            // is 1 to 9.
            return new QuestionClass() { Question = m + "÷" + x + "=", Answer = y.ToString() };
        }
    }
}
