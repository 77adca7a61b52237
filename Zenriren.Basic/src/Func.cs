using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace Zenriren.Basic
{
    /// <summary>
    /// General helpers: log4net setup, exception text, JSON, reflection copies, string cleaning,
    /// files. The ones that read well on their first argument are extension methods too.
    /// </summary>
    public static class Func
    {
        /// <summary>
        /// Configures log4net from the named file in the program folder.
        /// </summary>
        public static void Log4_TakeMyConfig(string configFileName)
        {
            string fn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFileName);
            log4net.Config.XmlConfigurator.Configure(new FileInfo(fn));
        }

        /// <summary>
        /// Type and message of the exception and of each inner exception, each with its stack
        /// trace when withStack is set.
        /// </summary>
        public static string GetExceptionText(this Exception ex, bool withStack)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (sb.Length > 0) sb.Append("\r\n--- Inner: ");
                sb.Append(e.GetType().Name + ": " + e.Message);
                if (withStack && e.StackTrace != null) sb.Append("\r\n" + e.StackTrace);
            }
            return sb.ToString();
        }

        public static string GetExceptionText(Exception ex)
        {
            return GetExceptionText(ex, true);
        }

        public static string ToJson(this object o)
        {
            return JsonConvert.SerializeObject(o, new Newtonsoft.Json.Converters.StringEnumConverter());
        }

        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Copies every public property of source to the writable property of the same name and
        /// a fitting type in target.
        /// </summary>
        public static void ObjectCopyProperties(object source, object target)
        {
            foreach (PropertyInfo ps in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!ps.CanRead || ps.GetIndexParameters().Length > 0) continue;
                PropertyInfo pt = target.GetType().GetProperty(ps.Name, BindingFlags.Public | BindingFlags.Instance);
                if (pt == null || !pt.CanWrite || pt.GetIndexParameters().Length > 0) continue;
                if (!pt.PropertyType.IsAssignableFrom(ps.PropertyType)) continue;
                pt.SetValue(target, ps.GetValue(source, null), null);
            }
        }

        /// <summary>
        /// True when b is of the same type as a and every public property has an equal value.
        /// </summary>
        public static bool ObjectEqualProperties(object a, object b)
        {
            if (a == null || b == null || a.GetType() != b.GetType()) return false;
            foreach (PropertyInfo p in a.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0) continue;
                if (!object.Equals(p.GetValue(a, null), p.GetValue(b, null))) return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps letters, digits and "_-." of a name; everything else is dropped.
        /// </summary>
        public static string StrClean(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.') sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Character filter: a character inside one of the inclusive code ranges plainRanges
        /// (from, to) or in allowedSingle stays, one in replace becomes its replacement, every
        /// other becomes replDefault.
        /// </summary>
        public static string StrClean(string s, Dictionary<int, int> plainRanges, HashSet<int> allowedSingle, Dictionary<int, int> replace, string replDefault)
        {
            if (string.IsNullOrEmpty(s)) return s;
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                int code = c;
                bool plain = allowedSingle.Contains(code);
                foreach (KeyValuePair<int, int> range in plainRanges)
                {
                    if (code >= range.Key && code <= range.Value) plain = true;
                }
                if (plain) sb.Append(c);
                else if (replace.ContainsKey(code)) sb.Append((char)replace[code]);
                else sb.Append(replDefault);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drops the characters a file name may not hold; folder separators stay.
        /// </summary>
        public static string StrCleanFn(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return fileName;
            StringBuilder sb = new StringBuilder();
            foreach (char c in fileName)
            {
                if (c == '\\' || c == '/' || (Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0 && "\"<>|:*?".IndexOf(c) < 0))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A byte count as text, e.g. 1536 gives "1,5 KB" in German.
        /// </summary>
        public static string HumanReadable(this long bytes)
        {
            string[] units = { "Byte", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (System.Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.#") + " " + units[unit];
        }

        public static void String2File(this string fileName, string content)
        {
            File.WriteAllText(fileName, content, Encoding.UTF8);
        }

        /// <summary>
        /// Converts an HTML file to PDF with wkhtmltopdf; true when the PDF was written (wkhtmltopdf
        /// also ends with 1 when a linked file of the page could not be loaded).
        /// </summary>
        public static bool Html2Pdf(string wkhtmltopdfPath, string fnHtml, string fnPdf)
        {
            ExecProcess exec = new ExecProcess(wkhtmltopdfPath, "\"" + fnHtml + "\" \"" + fnPdf + "\"", false);
            string output = exec.StartAndWaitForExit();
            if (exec.ExitCode != 0)
            {
                log4net.LogManager.GetLogger(typeof(Func)).Warn("Html2Pdf ExitCode " + exec.ExitCode + ": " + output);
            }
            return File.Exists(fnPdf);
        }

        /// <summary>
        /// HTML-encodes the text and turns its line breaks into &lt;br/&gt;; runs of spaces, such as an
        /// indentation, stay visible.
        /// </summary>
        public static string Text2Html(this string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return WebUtility.HtmlEncode(text).Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("  ", "&nbsp; ");
        }
    }
}
