/*
 * Maps lowercase file extensions to a MIME type and a binary flag, so that a file can be sent to a
 * browser. The static table is built on the first access to Dct. Get_Extention turns a file name
 * into the lookup key, and the Get_ methods read the table. Any key that is not in the table falls
 * back to the plain-text entry. Instances compare, hash and test equality by FileExtention alone.
 */
using System;
using System.Collections.Generic;

namespace Zenriren.Web {
	/// <summary>
	/// Liefert den Mime (Endung => ContentType) für eine Datei-Endung, um sie an den Browser zu senden
	/// </summary>
	public class HttpMime : IComparable<HttpMime>, IEquatable<HttpMime> {
		/// <summary>
		/// Each name equals a key in Dct, so Get_Mime(Typ) finds its entry through the enum name.
		/// </summary>
		public enum Typ {
			jpg,
			ico,
			png,
			gif,
			bmp,
			htm,
			html,
			txt,
			js,
			json,
			xml,
			csv,
			pdf,
		}
		public HttpMime() { }
		public HttpMime(string _fileExtention, string _mimeType, bool _isBinary) {
			FileExtention = _fileExtention;
			MimeType = _mimeType;
			IsBinary = _isBinary;
		}
		public HttpMime(string _fileExtention, string _mimeType) : this(_fileExtention, _mimeType, false) { }
		public string FileExtention {
			get;
			set;
		}
		public string MimeType {
			get;
			set;
		}
		public bool IsBinary {
			get;
			set;
		}
		/// <summary>
		/// Hashing, ordering and equality use only FileExtention, so two entries with different
		/// MimeType values count as equal when their extensions match.
		/// </summary>
		public override int GetHashCode() {
			return FileExtention.GetHashCode();
		}
		public int CompareTo(HttpMime other) {
			return FileExtention.CompareTo(other.FileExtention);
		}
		public bool Equals(HttpMime other) {
			return FileExtention.Equals(other.FileExtention);
		}
		public override string ToString() {
			return MimeType;
		}
		static Dictionary<string, HttpMime> _dct {
			get;
			set;
		}
		/// <summary>
		/// The table is created on the first read and then reused. Keys are compared
		/// case-sensitively, so lookups need the lowercase form.
		/// </summary>
		public static Dictionary<string, HttpMime> Dct {
			get {
				if(_dct == null) {
					_dct = new Dictionary<string, HttpMime>() {
						{ "jpg", new HttpMime("jpg", "image/jpeg", true) },
						{ "ico", new HttpMime("ico", "image/ico", true) },
						{ "png", new HttpMime("png", "image/png", true) },
						{ "gif", new HttpMime("gif", "image/gif", true) },
						{ "bmp", new HttpMime("bmp", "image/bmp", true) },
						{ "htm", new HttpMime("htm", "text/html", false) },
						{ "html", new HttpMime("html", "text/html", false) },
						{ "txt", new HttpMime("txt", "text/plain", false) },
						{ "css", new HttpMime("txt", "text/css", false) },
						{ "js", new HttpMime("js", "text/javascript", false) },
						{ "json", new HttpMime("json", "application/json", false) },
						{ "xml", new HttpMime("xml", "application/xml", false) },
						{ "csv", new HttpMime("csv", "text/comma-separated-values", false) },
						{ "pdf", new HttpMime("pdf", "application/pdf", true) },
						{ "woff", new HttpMime("woff", "application/font-woff", true) },
						{ "woff2", new HttpMime("woff", "application/font-woff2", true) },
						{ "ttf", new HttpMime("ttf", "application/x-font-ttf", true) },
						{ "aspx", new HttpMime("aspx", "proc", false) },
						{ "proc", new HttpMime("proc", "proc", false) }
					};
				}
				return _dct;
			}
		}
		/// <summary>
		/// A missing or differently cased key yields the txt entry instead of throwing. For
		/// example, "JPG" gives text/plain, not image/jpeg.
		/// </summary>
		public static HttpMime Get_Mime(string fileExtentionLower) {
			HttpMime ret;
			if(!Dct.TryGetValue(fileExtentionLower, out ret)) { ret = Dct["txt"]; }
			return ret;
		}
		public static HttpMime Get_Mime(Typ typ) {
			return Get_Mime(typ.ToString());
		}
		public static string Get_TypeString(string fileExtentionLower) {
			return Get_Mime(fileExtentionLower).MimeType;
		}
		public static bool Get_IsBinary(string fileExtentionLower) {
			return Get_Mime(fileExtentionLower).IsBinary;
		}
		/// <summary>
		/// Takes the text after the last dot and lowercases it: "Photo.JPG" gives "jpg" and
		/// "a.tar.gz" gives "gz". A name without a dot gives "", which then falls back to
		/// text/plain.
		/// </summary>
		public static string Get_Extention(string fileName) {
			int idx = fileName.LastIndexOf(".");
			return (idx > -1 ? fileName.Substring(idx + 1) : "").ToLower();
		}
	}
}
