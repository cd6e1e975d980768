/*
 * Named section of a stack with an enabled flag; setting IsEnabled to a different value stores it
 * and forwards the change to the owning stack, while setting the same value does nothing.
 */
namespace Lorvinix.Flashcards.Models
{
    public sealed class Section
    {
        readonly Stack m_stack;
        readonly string m_title;
        bool m_isEnabled;

        public Section(Stack stack, string title, bool isEnabled)
        {
            m_stack = stack;
            m_title = title;
            m_isEnabled = isEnabled;
        }

        public Stack Stack => m_stack;
        public string Title => m_title;

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                if (value == m_isEnabled)
                    return;
                m_isEnabled = value;
                m_stack.SetSectionEnabled(m_title, value);
            }
        }
    }
}
