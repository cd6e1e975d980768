/*
 * Reads the answer text linked to a question through the QUESTIONS_ANSWERS join table, using the
 * default database context.
 */
using Flashcards.Core.Persistence;

namespace Flashcards.Core.Repositories;

public class AnswerRepository
{
    private readonly DSPersistence persistence;

    public AnswerRepository(DSPersistence persistence)
    {
        this.persistence = persistence;
    }

    public string GetAnswerTextByQuestionId(int questionId)
    {
        // If several answers are linked, only the first row's TEXT is returned. If none are
        // linked, the result is null.
        var sql = $@"SELECT TEXT FROM ANSWERS JOIN QUESTIONS_ANSWERS ON ANSWERS.ID=QUESTIONS_ANSWERS.ANSWERID WHERE QUESTIONS_ANSWERS.QUESTIONID={questionId}";
        return persistence.GetScalar<string>(sql);
    }
}
