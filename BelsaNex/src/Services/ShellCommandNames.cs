/*
 * Holds the shell command names as public static string fields, each set to the same text as its
 * own name.
 */
namespace BelsaNex.Services
{
    public class ShellCommandNames
    {
        public ShellCommandNames()
        {
        }

        public static string File = "File";
        public static string New = "New";
        public static string Open = "Open";
        public static string Save = "Save";
        public static string SaveAs = "SaveAs";
        public static string Close = "Close";
    }
}
