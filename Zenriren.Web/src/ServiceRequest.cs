/*
 * Holds a command name plus a data string, which can be sent either as POST form fields or as a
 * query string.
 */
using System;

namespace Zenriren.Web {
	public class ServiceRequest {
		public ServiceRequest() {
		}
		public string cmd {
			get;
			set;
		}
		public string data {
			get;
			set;
		}
		public Basic.HttpPost.Data ToPostData() {
			Basic.HttpPost.Data ret = new Basic.HttpPost.Data();
			ret.Set("cmd", cmd);
			ret.Set("data", data);
			return ret;
		}
		public string ToQueryString() {
			string ret = "?cmd=" + cmd;
			// cmd is added as it is, while data is URL-encoded and omitted when null or empty. For
			// example, cmd "x" with data "a b" gives "?cmd=x&data=a+b".
			if(!String.IsNullOrEmpty(data)) { ret += "&data=" + System.Web.HttpUtility.UrlEncode(data); }
			return ret;
		}
	}
}
