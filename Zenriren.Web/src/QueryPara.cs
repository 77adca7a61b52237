/*
 * Holds URL query parameters in a string dictionary. One constructor parses a query string into
 * Para, and the Add overloads and the indexer set values, with later writes replacing earlier
 * ones. ToString writes the pairs back as key=value joined by '&', and Clone round-trips through
 * that text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenriren.Basic;
using Zenriren.FrData;

namespace Zenriren.Web {
	public class QueryPara {
		public Dictionary<string, string> Para {
			get;
			set;
		}
		public QueryPara() {
			Para = new Dictionary<string, string>();
		}
		public QueryPara(string QueryString) {
			Para = new Dictionary<string, string>();
			// Everything up to and including the first '?' is dropped, so both a full URL and a
			// bare query work. For example, "p.aspx?id=5&q=a%20b" yields id "5" and q "a b".
			int p = QueryString.IndexOf('?');
			if(p > -1) {
				QueryString = QueryString.Substring(p + 1);
			}
			foreach(string k in QueryString.Split('&')) {
				string[] kp = k.Split('=');
				// Empty keys are skipped and a key without '=' gets an empty value. A repeated key
				// keeps its last value, and only values are URL-decoded.
				if((kp.Length > 0) && (kp[0].Length > 0)) {
					Para[kp[0]] = "";
					if(kp.Length > 1) {
						Para[kp[0]] =  System.Web.HttpUtility.UrlDecode(kp[1]);
					}
				}
			}
		}
		public QueryPara(string key, string val) {
			Para = new Dictionary<string, string>();
			Add(key, val);
		}
		public string this[string key] {
			// A missing key reads as an empty string instead of throwing.
			get { if (Contains(key)) return Para[key]; return ""; }
			set { Para[key] = value; }
		}
		public bool Contains(string key) {
			return Para.ContainsKey(key);
		}
		public void Remove(string key) {
			if(Para.ContainsKey(key)) { Para.Remove(key); }
		}
		public string[] Keys() {
			return Para.Keys.ToArray();
		}
		public void Add(string key) {
			Para[key] = "";
		}
		public void Add(string key, string value) {
			Para[key] = value;
		}
		public void Add(string key, Object value) {
			Para[key] = value.ToString();
		}
		/// <summary>
		/// Ergänzt die key-values, überschreibt vorhandene
		/// </summary>
		/// <param name="other"></param>
		public void Add(QueryPara other) {
			foreach(string k in other.Keys()) {
				Add(k, other[k]);
			}
		}
		/// <summary>
		/// A missing key reaches FrVal as an empty string.
		/// </summary>
		public T Get<T>(string key) {
			return (T)new FrVal(this[key]).Get(typeof(T));
		}
		#region ToString - toQueryString
		public override string ToString() {
			StringAdd sb = "";
			// Values are URL-encoded, keys are written as they are, and empty keys are left out.
			// Pair order follows the dictionary.
			foreach(string k in Para.Keys) {
				if(!String.IsNullOrEmpty(k)) {
					if(sb.sb.Length > 0) { sb += "&"; }
					sb += k + "=";
					sb += System.Web.HttpUtility.UrlEncode(Para[k]);
				}
			}
			return sb;
		}
		public string ToQueryString() {
			return ToString();
		}
		public string ToStringReadable() {
			StringAdd sb = "";
			foreach(string k in Para.Keys) {
				if(sb.sb.Length > 0) { sb += "\r\n"; }
				sb += "'" + k + "' = '";
				sb += Para[k];
				sb += "'";
			}
			return sb;
		}
		#endregion
		/// <summary>
		/// Appends with '&amp;' when the URL already has a '?', and with '?' otherwise: "p.aspx"
		/// plus id=5 gives "p.aspx?id=5".
		/// </summary>
		public string AddToUrl(string url) {
			if(url.IndexOf("?") > -1) { url += '&'; } else { url += '?'; }
			url += ToString();
			return url;
		}
		public QueryPara Clone() {
			return new QueryPara(ToQueryString());
		}
	}
}
