/*
 * Immutable identity of a stack: the id used to look it up and a display title.
 */
namespace Lorvinix.Flashcards.Models
{
    public sealed class StackInfo
    {
        readonly string m_stackId;
        readonly string m_title;

        public StackInfo(string stackId, string title)
        {
            m_stackId = stackId;
            m_title = title;
        }

        public string StackId => m_stackId;
        public string Title => m_title;
    }
}
