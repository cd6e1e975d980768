/*
 * Stand-in for Wintellect.PowerCollections: the one algorithm that the app calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
    public static class Algorithms
    {
        /// <summary>Returns the items in random order (a Fisher-Yates shuffle of a copy).</summary>
        public static T[] RandomShuffle<T>(IEnumerable<T> collection, Random randomGenerator)
        {
            var items = collection.ToArray();
            for (int i = items.Length - 1; i > 0; i--)
            {
                int j = randomGenerator.Next(i + 1);
                (items[i], items[j]) = (items[j], items[i]);
            }
            return items;
        }
    }
}
