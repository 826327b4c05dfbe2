/*
 * Selects whether a TimeSpan pattern is for formatting or for parsing.
 */
namespace System.Globalization
{
    public enum TimeSpanPatternType
    {
        Formatting = 0,
        Parsing = 1
    }
}
