/*
 * Checks the math-practice question generators by parsing each generated question string back into
 * numbers and recomputing its answer. Evaluate is the shared parser for the arithmetic generators,
 * while the rounding test uses its own pattern. Because questions are random, each test draws many
 * of them, Draws or twenty times that. Other tests pin down negative operands, the chosen
 * multiplication tables, and how NextQuestion, RegisterCorrectAnswer and ResetAndNextQuestion move
 * the preview and update the counters.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using FlashCards;

public class QuestionGeneratorTests
{
    /// <summary>
    /// Repeats per randomized test; each draw must pass, so a rarely produced bad question is more
    /// likely to be caught with more draws.
    /// </summary>
    const int Draws = 2000;

    // "4 + 8=", "6-2=", "3-⁻5=", "28÷7=" or "7 x 4=", where a superscript minus marks a negative operand.
    static int Evaluate(string question)
    {
        // Spaces around the operator are optional and each operand may carry the superscript
        // minus; any other shape fails with the question as the message. For "3-⁻5=", x is 3, y is
        // -5 and the result is 8.
        var m = Regex.Match(question, @"^(⁻?\d+) ?([-+x÷]) ?(⁻?\d+)=$");
        Assert.True(m.Success, question);
        int Operand(string s) => s.StartsWith("⁻") ? -int.Parse(s.Substring(1)) : int.Parse(s);
        int x = Operand(m.Groups[1].Value), y = Operand(m.Groups[3].Value);
        switch (m.Groups[2].Value)
        {
            case "+": return x + y;
            case "-": return x - y;
            case "x": return x * y;
            default:
                // Division must come out even, so "28÷7=" gives 4 while a remainder fails the test
                // instead of being truncated.
                Assert.Equal(0, x % y);
                return x / y;
        }
    }

    [Theory]
    [InlineData(typeof(AdditionQuestionGenerator))]
    [InlineData(typeof(SubtractionQuestionGenerator))]
    [InlineData(typeof(MultiplicationQuestionGenerator))]
    [InlineData(typeof(DivisionQuestionGenerator))]
    [InlineData(typeof(NegativeQuestionGenerator))]
    public void EachQuestionsAnswerIsItsResult(Type kind)
    {
        var generator = (QuestionGenerator)Activator.CreateInstance(kind);
        for (int i = 0; i < Draws; i++)
        {
            generator.NextQuestion(false);
            // Compared as the result's ToString text, so a negative answer such as -8 must use the
            // ordinary minus sign, not the superscript one shown in questions.
            Assert.Equal(Evaluate((string)generator.Question.Question).ToString(), generator.Question.Answer);
        }
    }

    [Fact]
    public void NegativePracticeHasANegativeOperandInEveryQuestion()
    {
        var generator = new NegativeQuestionGenerator();
        for (int i = 0; i < Draws; i++)
        {
            generator.NextQuestion(false);
            Assert.Contains("⁻", (string)generator.Question.Question);
        }
    }

    [Fact]
    public void MultiplicationUsesOnlyTheChosenTables()
    {
        var generator = new MultiplicationQuestionGenerator();
        // Both the current question and the preview must already use table 7 right after
        // SetMultiples, and every later preview must too.
        generator.SetMultiples(new[] { 7 });
        Assert.StartsWith("7 x ", (string)generator.Question.Question);
        Assert.StartsWith("7 x ", (string)generator.QuestionPreview.Question);
        for (int i = 0; i < Draws; i++)
        {
            generator.NextQuestion(false);
            Assert.StartsWith("7 x ", (string)generator.QuestionPreview.Question);
        }

        // Play with no table checked keeps the tables 1 to 9.
        generator = new MultiplicationQuestionGenerator();
        generator.SetMultiples(new int[0]);
        for (int i = 0; i < Draws; i++)
        {
            generator.NextQuestion(false);
            Assert.Matches(@"^[1-9] x ", (string)generator.Question.Question);
        }
    }

    [Fact]
    public void RoundingRoundsTheNumberShownHalvesAwayFromZero()
    {
        var places = new[] { "whole number", "tenth", "hundredth" };
        var generator = new RoundingQuestionGenerator();
        for (int i = 0; i < 20 * Draws; i++)
        {
            generator.NextQuestion(false);
            var m = Regex.Match((string)generator.Question.Question, @"^([\d.]+) rounded to\s+the\s+nearest (.+)$");
            Assert.True(m.Success, (string)generator.Question.Question);
            var shown = decimal.Parse(m.Groups[1].Value, CultureInfo.CurrentCulture);
            // The place name's index in places is the number of decimals: "tenth" is 1, so 2.45
            // expects 2.5, since AwayFromZero sends midpoints up in magnitude. An unknown name
            // gives -1, which decimal.Round rejects with an exception.
            var expected = decimal.Round(shown, Array.IndexOf(places, m.Groups[2].Value), MidpointRounding.AwayFromZero);
            // Going through double drops trailing zeros that decimal keeps, so 2.50 rounded to
            // hundredths is compared as "2.5", not "2.50".
            Assert.Equal(((double)expected).ToString(), generator.Question.Answer);
        }
    }

    [Fact]
    public void ScoringCountsCardsGivenAndCorrectAnswers()
    {
        var generator = new AdditionQuestionGenerator();
        var preview = generator.QuestionPreview;

        // With the flag true, the earlier preview must become the current question and count as
        // one question given; RegisterCorrectAnswer then makes the correct count 1.
        generator.NextQuestion(true);
        generator.RegisterCorrectAnswer();
        Assert.Same(preview, generator.Question);
        Assert.Equal(1, generator.NumberOfQuestionsGiven);
        Assert.Equal(1, generator.CorrectAnswers);

        preview = generator.QuestionPreview;
        // The new current question must not be the preview taken just before, and the given count
        // is expected to read 1 afterwards.
        generator.ResetAndNextQuestion();
        Assert.NotSame(preview, generator.Question);
        Assert.Equal(1, generator.NumberOfQuestionsGiven);
    }
}
