/*
 * Builds SQL that selects question IDs, either from an explicit ID list or from the filter
 * preferences in Settings. It returns them as Question objects holding only Id.
 * GetQuestionTextById supplies the text for a single question.
 */
using Flashcards.Core.Models;
using Flashcards.Core.Persistence;
using Flashcards.Core.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Flashcards.Core.Repositories
{
    public class QuestionRepository
    {
        private readonly DSPersistence persistence;

        public QuestionRepository(DSPersistence persistence)
        {
            this.persistence = persistence;
        }

        public IEnumerable<Question> GetQuestionList(IEnumerable<int> ids)
        {
            // Null or empty input returns an empty array without running a query.
            if (ids == null || !ids.Any())
            {
                return new Question[0];
            }

            // Duplicate IDs are dropped, so [3, 3, 7] becomes "3,7".
            var idString = string.Join(",", ids.Select(id => id.ToString()).Distinct().ToArray());
            var sql = $"SELECT ID AS Id FROM QUESTIONS WHERE ID IN ({idString})";
            return persistence.RunQuery<Question>(sql);
        }

        public IEnumerable<Question> GetQuestionListForSelectedOptions()
        {
            var parameters = new List<object>();
            var sqlBuilder = new StringBuilder();
            // The comma join with ANSWERS combined with the INNER JOIN on QUESTIONS_ANSWERS yields
            // one row per question–answer link, so a question with two answers appears twice. ID >
            // 0 gives the optional AND clauses below a condition to follow.
            sqlBuilder.AppendLine("SELECT QUESTIONS.ID AS Id")
                .AppendLine("FROM QUESTIONS, ANSWERS")
                .AppendLine("INNER JOIN QUESTIONS_ANSWERS ON QUESTIONS_ANSWERS.QUESTIONID=QUESTIONS.ID")
                .AppendLine("AND QUESTIONS_ANSWERS.ANSWERID=ANSWERS.ID")
                .AppendLine("WHERE QUESTIONS.ID > 0");

            if (!string.IsNullOrWhiteSpace(Settings.SearchText))
            {
                // Wrapped in % so the text matches anywhere. It is bound once for each of the two
                // LIKE placeholders rather than spliced into the SQL.
                var searchPattern = $"%{Settings.SearchText}%";
                sqlBuilder.AppendLine("AND ((ANSWERS.TEXT LIKE ? ) OR (QUESTIONS.TEXT LIKE ? ))");
                parameters.Add(searchPattern);
                parameters.Add(searchPattern);
            }

            if (Settings.FavoriteOnly)
            {
                // If FavoriteOnly is set and there are no favorites, this produces the clause IN
                // ().
                var favoritesString = string.Join(",", Settings.FavoriteIds.Select(id => id.ToString())
                        .Distinct().ToArray());
                sqlBuilder.AppendLine($"AND QUESTIONS.ID IN ({favoritesString})");
            }

            if (!Settings.IsPurchased)
            {
                // Without a purchase, only IDs divisible by 20 (20, 40, 60, …) are returned.
                sqlBuilder.AppendLine($"AND QUESTIONS.ID % 20 = 0");
            }

            if (Settings.RandomOrder)
            {
                // The order is reshuffled on every call.
                sqlBuilder.AppendLine("ORDER BY RANDOM()");
            }
            else
            {
                sqlBuilder.AppendLine("ORDER BY QUESTIONS.ID");
            }

            return persistence.RunQuery<Question>(sqlBuilder.ToString(), parameters.ToArray());
        }

        public string GetQuestionTextById(int questionId)
        {
            var sql = $@"SELECT TEXT FROM QUESTIONS WHERE ID={questionId}";
            // A missing question yields an empty string instead of null.
            return persistence.GetScalar<string>(sql) ?? string.Empty;
        }
    }
}
