/*
 * Formats exceptions, elapsed times, HTTP requests and sockets as short log text, and adds ordinal
 * string splitting, a single-character replace, UTF-8 file reading and an XML round trip. PpString
 * passes the exception on to Func.GetExceptionText, which walks the inner-exception chain.
 * ToXml_UTF8 serializes with the object's runtime type, and FromXml_UTF8 reads the text back into
 * the requested type.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;

namespace Zenriren.Basic
{
    /// <summary>
    /// Extension methods on framework types: exception and timing text for the log, short log
    /// prefixes of a request or socket, string parts, files and XML.
    /// </summary>
    public static class NetBaseObjects
    {
        public static string PpString(this Exception ex)
        {
            return PpString(ex, false);
        }

        public static string PpString(this Exception ex, bool withStack)
        {
            return ex.GetExceptionText(withStack);
        }

        public static TimeSpan PpElapsed(DateTime start)
        {
            // Uses local DateTime.Now, so a clock or daylight-saving change after start shifts the
            // result.
            return DateTime.Now - start;
        }

        public static string PpElapsedString(this DateTime start)
        {
            return PpElapsed(start).TotalSeconds.ToString("0.000") + " s";
        }

        public static string PpToShort(this HttpListenerContext ctx)
        {
            if (ctx == null) return "[-]";
            return "[" + ctx.Request.RemoteEndPoint + " " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + "]";
        }

        public static string PpToShort(this Socket s)
        {
            if (s == null) return "[-]";
            // RemoteEndPoint can throw once the socket is closed or disposed, so that case prints
            // "[closed]" and does not break the log line.
            try
            {
                return "[" + s.RemoteEndPoint + "]";
            }
            catch (Exception)
            {
                return "[closed]";
            }
        }

        /// <summary>
        /// The part before the first sep, or the whole string when it has none.
        /// </summary>
        public static string LeftOf(this string s, string sep)
        {
            int i = s.IndexOf(sep, StringComparison.Ordinal);
            return i < 0 ? s : s.Substring(0, i);
        }

        /// <summary>
        /// The part after the first sep, or "" when it has none.
        /// </summary>
        public static string RightOf(this string s, string sep)
        {
            int i = s.IndexOf(sep, StringComparison.Ordinal);
            // Ordinal search; for example "a=b=c".RightOf("=") gives "b=c", and LeftOf gives "a".
            return i < 0 ? "" : s.Substring(i + sep.Length);
        }

        public static string ReplaceAt(this string s, int index, char c)
        {
            StringBuilder sb = new StringBuilder(s);
            // An index outside the string throws.
            sb[index] = c;
            return sb.ToString();
        }

        public static string File2String(this string fileName)
        {
            return File.ReadAllText(fileName, Encoding.UTF8);
        }

        public static string ToXml_UTF8(this object o)
        {
            using (MemoryStream ms = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(ms, new UTF8Encoding(false)))
            {
                new XmlSerializer(o.GetType()).Serialize(writer, o);
                // The writer buffers, so it must be flushed before ToArray, or the XML could come
                // back cut short.
                writer.Flush();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T FromXml_UTF8<T>(this string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
