/*
 * Converts degrees to radians in single precision; for example, 180 gives π.
 */
using System;


namespace Lorvinix.Flashcards
{
    public static class MathUtility
    {
        public static float DegreesToRadians(float angle)
        {
            return (float)System.Math.PI * angle / 180.0f;
        }
    }
}
