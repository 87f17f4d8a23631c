// Stand-in for the driver's hidden string table. The strings behind these numbers are hidden from
// a reader and are not decoded here, so this class holds no text: every number gives an empty
// string. Whatever needs those strings (log lines, file names, formats) does not work here.
namespace LANNONIX
{
    internal static class ResourceStrings
    {
        internal static class Lookup
        {
            internal static string GetString(int id)
            {
                return string.Empty;
            }
        }
    }
}
