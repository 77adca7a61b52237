using System;
using System.IO;

namespace Zenriren.Project
{
    public static class MyPath
    {
        public static string PathCombine(params string[] partsOfPath)
        {
            string r = "";
            foreach (string part in partsOfPath)
            {
                if (r.Length > 0)
                    r = r + Path.DirectorySeparatorChar;
                else if (Path.DirectorySeparatorChar == '/' && part.StartsWith("/"))
                    r = "/"; // rooted on Unix

                r = r + PathClean(part);
            }
            return r;
        }

        public static string PathClean(string pathPart)
        {
            char sep = Path.DirectorySeparatorChar;
            string r = pathPart.Replace('/', sep).Replace('\\', sep);
            r = r.Replace(new string(sep, 2), sep.ToString());
            if (r.Length > 0 && r[0] == sep)
                r = r.Substring(1);
            if (r.Length > 0 && r[r.Length - 1] == sep)
                r = r.Substring(0, r.Length - 1);

            return r;
        }

        /// <summary>
        /// Berechnet den relativen Pfad eines Dokumentes, basierend auf einem PMittels Path.
        /// </summary>
        /// <param name="fullFileName">Voller Name des Docs mit Pfad z.B. DokWeb/Dokumente/Test.pdf</param>
        /// <param name="basePath">Pfad, von dem Relativ, z.B. DokWeb</param>
        /// <returns>z.B. Dokumente/Test.pdf</returns>
        public static string GetRelativePath(string fullFileName, string basePath)
        {
            if (basePath.Length > fullFileName.Length)
                throw new Exception("Basepath länger als Filename");

            return MyPath.PathClean(fullFileName.Substring(basePath.Length));
        }
    }
}
