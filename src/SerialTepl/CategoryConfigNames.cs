/*
 * Declares an empty public class CategoryConfigNames with no members.
 */
namespace SerialTepl
{
    public class CategoryConfigNames
    {
    }
}
