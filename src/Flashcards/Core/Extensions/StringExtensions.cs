/*
 * Doubles single quotes for use inside SQLite string literals; null input returns null.
 */
namespace Flashcards.Core.Extensions
{
    public static class StringExtensions
    {
        public static string ToSqliteSafe(this string input)
        {
            return input?.Replace("'", "''");
        }
    }
}
