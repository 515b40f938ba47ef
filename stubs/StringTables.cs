// Stand-in for the obfuscator's string-table classes (StringTable, StringResolver, ResourceText,
// StringLookup). The original tables are not part of the program's logic and are not decoded:
// every lookup returns its own id as text, and the call sites stay as they are.
using System.Globalization;

internal static class StringTable
{
    public static string GetString(int id) { return id.ToString(CultureInfo.InvariantCulture); }
    public static string bw(int id) { return id.ToString(CultureInfo.InvariantCulture); }
}

internal static class StringResolver
{
    public static string Resolve(int id) { return id.ToString(CultureInfo.InvariantCulture); }
}

internal static class ResourceText
{
    public static string bw(int id) { return id.ToString(CultureInfo.InvariantCulture); }
}

internal static class StringLookup
{
    public static string cq(int id) { return id.ToString(CultureInfo.InvariantCulture); }
}
