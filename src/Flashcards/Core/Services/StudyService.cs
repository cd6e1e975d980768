/*
 * Steps through the shared Session.Current question list and renders the current question, or the
 * question plus its answer, as HTML fragments. Navigation methods set Session.Current.Position and
 * then reuse RenderNextQuestion. That method reads the question at Position, advances Position
 * past it and fires QuestionChanged. After each move, Position is one past the index of
 * CurrentQuestion. Question and answer text is fetched from the repositories on every render, and
 * QuestionChanged must be assigned before any navigation.
 */
using Flashcards.Core.Models;
using Flashcards.Core.Repositories;
using System;
using System.Linq;
using System.Text;

namespace Flashcards.Core.Services;

public class StudyService
{
    private readonly QuestionRepository questionRepository;
    private readonly AnswerRepository answerRepository;

    public int QuestionsCount => Session.Current.Questions.Count();

    public Question CurrentQuestion { get; private set; }

    public Action<int> QuestionChanged { get; set; }

    public bool IsAnswerRendered { get; set; }

    /// <summary>
    /// With 5 questions and the third shown, Position is 3 and 3 &lt; 5 is true. Once the last
    /// question is shown, Position equals the count.
    /// </summary>
    public bool HasNextQuestion => Session.Current.Position < QuestionsCount;

    /// <summary>
    /// True when the current question's index is at least 1.
    /// </summary>
    public bool HasPreviousQuestion => Session.Current.Position > 1;

    public StudyService(QuestionRepository questionRepository,
        AnswerRepository answerRepository)
    {
        this.questionRepository = questionRepository;
        this.answerRepository = answerRepository;
    }

    public string RenderNextQuestion()
    {
        IsAnswerRendered = false;
        // Wraps to the first question after the last one. On an empty list, Position becomes 0 and
        // the indexer below throws.
        if (Session.Current.Position >= QuestionsCount)
        {
            Session.Current.Position = 0;
        }
        CurrentQuestion = Session.Current.Questions[Session.Current.Position++];

        // Invoke throws NullReferenceException when no handler is assigned.
        QuestionChanged.Invoke(CurrentQuestion.Id);

        return GetCurrentQuestionHtml();
    }

    public string RenderCurrentQuestion()
    {
        IsAnswerRendered = false;
        return GetCurrentQuestionHtml();
    }

    public string RenderPreviousQuestion()
    {
        IsAnswerRendered = false;

        // Uses CurrentQuestion's index, not Position. From index 0 of 5 it wraps to Position 4,
        // the last question.
        var currentIndex = Session.Current.Questions.IndexOf(CurrentQuestion);
        Session.Current.Position = currentIndex - 1;

        if (Session.Current.Position < 0)
        {
            Session.Current.Position = QuestionsCount - 1;
        }
        // This check only fails for an empty list, where Position is -1 and the current question
        // stays as it is.
        if (Session.Current.Position >= 0 &&
            Session.Current.Position < Session.Current.Questions.Count)
        {
            CurrentQuestion = Session.Current.Questions[Session.Current.Position++];
            QuestionChanged.Invoke(CurrentQuestion.Id);
        }
        return GetCurrentQuestionHtml();
    }

    public string RenderFirstQuestion()
    {
        Session.Current.Position = 0;
        return RenderNextQuestion();
    }

    public string RenderLastQuestion()
    {
        // RenderNextQuestion then shows index Count-1 and leaves Position at Count.
        Session.Current.Position = QuestionsCount - 1;
        return RenderNextQuestion();
    }

    public string RenderQuestionById(int questionId)
    {
        // An unknown ID leaves Position and CurrentQuestion unchanged and re-renders the current
        // question.
        var question = Session.Current.Questions.FirstOrDefault(q => q.Id == questionId);
        if (question != null)
        {
            Session.Current.Position = Session.Current.Questions.IndexOf(question);
            return RenderNextQuestion();
        }
        return GetCurrentQuestionHtml();
    }

    public string RenderAnswer()
    {
        // Output is the question box, a line break, then the answer box.
        IsAnswerRendered = true;

        var sb = new StringBuilder();
        sb.Append(GetCurrentQuestionHtml());
        sb.Append("<br/>");
        sb.Append(GetCurrentAnswerHtml());

        return sb.ToString();
    }

    private string GetCurrentQuestionHtml()
    {
        var questionText = questionRepository.GetQuestionTextById(CurrentQuestion.Id);

        var sb = new StringBuilder();
        sb.Append("<div style=\"border-width:4px;border-style:solid;border-color:#E0B3EA;background-color:white;padding:15px;position:relative;overflow:auto;\">");
        // The stored text is inserted into the markup as is, so any HTML it contains renders.
        sb.Append(questionText);
        sb.Append("</div>");

        return sb.ToString();
    }

    private string GetCurrentAnswerHtml()
    {
        var answerText = answerRepository.GetAnswerTextByQuestionId(CurrentQuestion.Id);

        var sb = new StringBuilder();
        sb.Append("<div style=\"border-width:4px;border-style:solid;border-color:#E0B3EA;background-color:white;padding:15px;position:relative;overflow:auto;\">");
        sb.Append(answerText);
        sb.Append("</div>");

        return sb.ToString();
    }
}
