/*
 * Asks for a number from 1 to 10 with up to three decimals to be rounded to a whole number, tenth
 * or hundredth, with halves rounded away from zero. For example, z = 3.456 with digits = 1 gives
 * "3.5".
 */
using System;

namespace FlashCards
{
    public class RoundingQuestionGenerator : QuestionGenerator
    {
        protected override QuestionClass getQuestion()
        {
            double z = Random.Next(1, 10);
            z += Random.NextDouble();
            z = Math.Round(z, 3);

            int digits = Random.Next(0, 3);

            // Rounded as the decimal shown, since a double such as 1.005 lies just below its half. The
            // answer is the ToString of the rounded double, so trailing zeros vanish. For example,
            // 2.96 to the nearest tenth expects "3", not "3.0".
            double result = (double)Math.Round((decimal)z, digits, MidpointRounding.AwayFromZero);

            string whatToRoundTo;
            switch (digits)
            {
                case 0:
                    whatToRoundTo = "whole number"; break;
                case 1:
                    whatToRoundTo = "tenth"; break;
                case 2:
                    whatToRoundTo = "hundredth"; break;
                case 3:
                    whatToRoundTo = "thousandth"; break;
                default:
                    throw new Exception("(digits) variable is out of range");
                    
            }

            // The two texts differ only in where the line break falls.
            if (digits == 0)
            {
                return new QuestionClass() { Question = z + " rounded to the\n nearest " + whatToRoundTo, Answer = result.ToString() };
            }
            else
                return new QuestionClass() { Question = z + " rounded to\n the nearest " + whatToRoundTo, Answer = result.ToString() };
        }

        /// <summary>
        /// Smaller than the base size of 133, for the sentence-length question.
        /// </summary>
        public override double FontSize
        {
            get
            {
                return 40;
            }
        }
    }
}
