/*
 * Builds file paths from a directory and a file-name template. The template's {DateTime} and
 * {FileNumber} tags are filled from the properties of the same names. ToString gives the path for
 * the current FileNumber, and ListFileNames gives one path for each number in a run. Each path
 * builder passes FileDirectory and FileName through GetRequiredPathPart, so a null part throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Integration
{
    [Serializable]
    public class FilePathCargo
    {
        /// <summary>
        /// Starts at 1. ToString puts this value into {FileNumber}, and ListFileNames uses it as
        /// the bound of the numbers it lists.
        /// </summary>
        public int FileNumber { get; set; } = 1;

        public FilePathCargo(int setUpId, string fileDirectory, string fileName)
        {
            SetUpId = setUpId;
            FileDirectory = fileDirectory;
            FileName = fileName;
        }

        public int SetUpId
        {
            get;
            set;
        }

        public string FileDirectory
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string DateTime
        {
            get;
            set;
        }

        public void SetDateTime()
        {
            // Writes year, month, day, hour and minute as 12 digits with no separators. Until this
            // runs, DateTime is null, and String.Replace then removes the {DateTime} tag instead
            // of filling it.
            DateTime = SupportLibrary.Helpers.TimeProvider.CurrentTime.Now().ToString("yyyyMMddHHmm");
        }

        public override string ToString()
        {
            string fileDirectory = GetRequiredPathPart(FileDirectory, nameof(FileDirectory));

            string fileName = GetRequiredPathPart(FileName, nameof(FileName))
            .Replace("{DateTime}", DateTime)
            .Replace("{FileNumber}", FileNumber.ToString());

            // Trimming runs after the tags are replaced, so spaces around the directory or the
            // finished name never reach the path.
            return Path.Combine(fileDirectory.Trim(), fileName.Trim());
        }

        public bool HasFileNumberTag()
        {
            // The search ignores case. A null FileName throws instead of returning false.
            return GetRequiredPathPart(FileName, nameof(FileName)).IndexOf("{FileNumber}", StringComparison.OrdinalIgnoreCase) > -1;
        }

        public IEnumerable<string> ListFileNames()
        {
            // When FileNumber is 1, one path numbered 1 is yielded. Otherwise the numbers run from
            // 1 to FileNumber - 1, so 4 yields paths 1, 2 and 3, and 0 or less yields nothing.
            if (FileNumber == 1)
            {
                yield return GetFileNameForSpecificNumber(1); 
            }
            else
            {
                for (int i = 0; i < FileNumber - 1; i++)
                {
                    yield return GetFileNameForSpecificNumber(i + 1);
                }
            }
        }

        private string GetFileNameForSpecificNumber(int fileNumber)
        {
            string fileDirectory = GetRequiredPathPart(FileDirectory, nameof(FileDirectory));

            string fileName = GetRequiredPathPart(FileName, nameof(FileName))
            .Replace("{DateTime}", DateTime)
            .Replace("{FileNumber}", fileNumber.ToString());

            return Path.Combine(fileDirectory.Trim(), fileName.Trim());
        }

        private static string GetRequiredPathPart(string value, string fieldName)
        {
            // Only null is rejected. An empty or blank part passes and is trimmed later.
            if (value == null)
            {
                throw new InvalidOperationException($"FilePathCargo: {fieldName} is null. Cannot build a file path without all components.");
            }

            return value;
        }
    }
}
