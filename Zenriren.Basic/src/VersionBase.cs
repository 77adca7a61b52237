using System;
using System.IO;
using System.Reflection;

namespace Zenriren.Basic
{
    /// <summary>
    /// Version and build date of the assembly that holds the given type.
    /// </summary>
    public class VersionBase
    {
        public string Version { get; set; }
        public string CompilationDateString { get; set; }

        public VersionBase(Type t)
        {
            Assembly asm = t.Assembly;
            Version = asm.GetName().Version.ToString();
            CompilationDateString = File.GetLastWriteTime(asm.Location).ToString("dd.MM.yyyy HH:mm");
        }
    }
}
