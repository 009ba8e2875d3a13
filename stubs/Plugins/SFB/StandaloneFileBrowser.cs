// Stand-in for the StandaloneFileBrowser (SFB) Unity plug-in (native OS file dialogs, not available here).
// No dialog exists: each call takes the next answer from a queue that the player's `file PATH` command fills
// (QueueAnswer). An empty queue, or an empty queued answer, answers as the plug-in does on cancel:
// an empty array from OpenFilePanel and an empty string from SaveFilePanel.
using System.Collections.Generic;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        private static readonly object Gate = new object();
        private static readonly Queue<string> Answers = new Queue<string>();

        // The answer that the next file dialog gives (a path; "" means the user cancels).
        public static void QueueAnswer(string path)
        {
            lock (Gate) { Answers.Enqueue(path ?? ""); }
        }

        // Drops the answers no dialog took (a new scene starts with none).
        public static void ClearAnswers()
        {
            lock (Gate) { Answers.Clear(); }
        }

        // Number of answers not yet taken by a dialog.
        public static int QueuedAnswerCount
        {
            get { lock (Gate) { return Answers.Count; } }
        }

        private static string NextAnswer()
        {
            lock (Gate) { return Answers.Count > 0 ? Answers.Dequeue() : ""; }
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            ExtensionFilter[] filters = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
            return OpenFilePanel(title, directory, filters, multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string answer = NextAnswer();
            if (answer.Length == 0) return new string[0];
            return new[] { answer };
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            ExtensionFilter[] filters = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
            return SaveFilePanel(title, directory, defaultName, filters);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return NextAnswer();
        }
    }
}
