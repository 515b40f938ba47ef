/*
 * Declares two enums, a three-level precedence ranking and ten token kinds, each member given an
 * explicit integer so its number survives any reordering.
 */
namespace Mustachio
{
    public enum Precedence
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }

    public enum TokenType
    {
        EscapedSingleValue = 0,
        UnescapedSingleValue = 1,
        InvertedElementOpen = 2,
        ElementOpen = 3,
        ElementClose = 4,
        Comment = 5,
        Content = 6,
        CollectionOpen = 7,
        CollectionClose = 8,
        Custom = 9,
    }
}
