/*
 * Question record holding only the database ID used to fetch its text.
 */
namespace Flashcards.Core.Models
{
    public class Question
    {
        public int Id { get; set; }
    }
}
