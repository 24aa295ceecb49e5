// Stand-in for the StandaloneFileBrowser package (SFB): file dialogs as a console prompt that reads one path line.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        // Like the native dialogs, a chosen path comes back absolute (a relative line is taken from the working folder).
        static string Ask(string prompt)
        {
            Console.WriteLine(prompt);
            string line = Console.In.ReadLine();
            return line == null || line.Trim() == "" ? "" : System.IO.Path.GetFullPath(line.Trim());
        }

        // An empty line or the end of input cancels with an empty array.
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string path = Ask(title + " (*." + extension + "):");
            return path == "" ? new string[0] : new[] { path };
        }

        // An empty line or the end of input cancels with ""; "." + extension is added when the path lacks it.
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            string path = Ask(title + " [" + defaultName + "." + extension + "]:");
            if (path != "" && extension != "" && !path.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
                path += "." + extension;
            return path;
        }
    }
}
