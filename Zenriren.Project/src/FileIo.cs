using System;
using System.IO;
using Zenriren.Basic;

namespace Zenriren.Project
{
    public static class FileIo
    {
        /// <summary>
        /// Tests that a file can be written to the folder; with create the folder is made first
        /// when it is missing.
        /// </summary>
        public static MethodResult PathWritable(string path, bool create)
        {
            MethodResult mr = new MethodResult(false);
            try
            {
                if (!Directory.Exists(path))
                {
                    if (!create)
                    {
                        mr.MessageError = "Ordner existiert nicht: " + path;
                        return mr;
                    }
                    Directory.CreateDirectory(path);
                }
                string testFile = Path.Combine(path, "~dokman-" + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(testFile, "test");
                File.Delete(testFile);
                mr.MessageInfo = "Ordner beschreibbar: " + path;
            }
            catch (Exception ex)
            {
                mr.MessageError = ex.Message;
            }
            return mr;
        }
    }
}
