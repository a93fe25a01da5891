/*
 * Wraps one existing file path for an import step so callers can move it into an archive directory
 * or delete it once processed; construction fails unless the path is non-empty and names an
 * existing file.
 */
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary;
using SupportLibrary.Exceptions;
using System;
using System.IO;

namespace Calmeria.Service.Integration.Import
{
    public abstract class FileImporterBase
    {

        protected string Filename;

        protected FileImporterBase(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("FileName must contain a path to a file, but it is null or empty.", "filename");
            }

            Filename = filename;

            if (!File.Exists(filename))
            {
                throw new ValidationException("The specified file (" + filename + ") Does not exist or cannot be accessed.");
            }
        }

        public void Archive(string archiveDirectoryPath, string extension = "")
        {
            // The extension goes after the file name, so "in\data.csv" archived to "arch" with
            // ".done" becomes "arch\data.csv.done".
            string archivePath = Path.Combine(archiveDirectoryPath, Path.GetFileName(Filename)) + extension;

            if (File.Exists(archivePath))
            {
                // Clears attributes such as read-only so the delete succeeds; File.Move throws if
                // the destination already exists.
                File.SetAttributes(archivePath, FileAttributes.Normal);
                File.Delete(archivePath);
            }

            File.Move(Filename, archivePath);
        }

        public void Delete()
        {
            File.Delete(Filename);
        }
    }
}
