/*
 * Asks for the sum of two digits from 0 to 9. For example, 4 and 8 give "4 + 8=" with answer "12".
 */
namespace FlashCards
{
    public class AdditionQuestionGenerator : QuestionGenerator
    {
        protected override QuestionClass getQuestion()
        {
            int x = Random.Next(0, 10);
            int y = Random.Next(0, 10);
            return new QuestionClass() { Question = x + " + " + y + "=", Answer = (x + y).ToString() };
        }
    }
}
