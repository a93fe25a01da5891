using System;
using System.IO;
using System.Text;

namespace Calmeria.Service
{
    /// <summary>
    /// Writes lines of text to log files, such as the day's file of received terminal input.
    /// </summary>
    public static class FileWriter
    {
        public enum FileAppenderType
        {
            /// <summary>
            /// The line is added at the end of the file, which is created when missing.
            /// </summary>
            Add
        }

        /// <summary>
        /// Writes the line to the file in the folder (created when missing). An empty folder means
        /// the current directory.
        /// </summary>
        public static void SkrivTilFil(string linje, string filnavn, string filbane, FileAppenderType type)
        {
            var folder = string.IsNullOrEmpty(filbane) ? Environment.CurrentDirectory : filbane;
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, filnavn);
            switch (type)
            {
                case FileAppenderType.Add:
                    File.AppendAllText(path, linje + Environment.NewLine, Encoding.UTF8);
                    break;
            }
        }
    }
}
