/*
 * Builds a question from one chosen table times 1 to 9. For example, tables {7} with y = 4 give "7
 * x 4=" with answer "28".
 */
namespace FlashCards
{
    class MultiplicationQuestionGenerator : QuestionGenerator
    {
        protected override QuestionClass getQuestion()
        {
            int index = Random.Next(0, _multiples.Length);
            int x = _multiples[index];
            int y = Random.Next(1, 10);
            return new QuestionClass() { Question = x + " x " + y + "=", Answer = (x * y).ToString() };
        }
    }
}
