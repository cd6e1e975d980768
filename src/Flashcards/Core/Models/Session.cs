/*
 * Process-wide study session holding a question list and a position in it, shared through a lazily
 * created static Current instance.
 */
using System.Collections.Generic;

namespace Flashcards.Core.Models
{
    public class Session
    {
        private static Session currentSession;
        public static Session Current
        {
            get
            {
                if (currentSession == null)
                {
                    currentSession = new Session();
                }
                return currentSession;
            }
            // Assigning null makes the next read create a fresh, empty session.
            set
            {
                currentSession = value;
            }
        }

        /// <summary>
        /// StudyService treats this as one past the index of the question on screen.
        /// </summary>
        public int Position { get; set; }

        public List<Question> Questions { get; set; }

        private Session()
        {
            this.Position = 0;
            this.Questions = new List<Question>();
        }
    }
}
