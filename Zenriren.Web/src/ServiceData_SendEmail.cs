/*
 * Carries a recipient, a body and a URL for a mail request. ToServiceRequest packs the whole
 * object as JSON, produced by Func.ToJson, under the command "sendmail".
 */
using Zenriren.Basic;

namespace Zenriren.Web {
	public class ServiceData_SendEmail {
		public ServiceData_SendEmail() {
		}
		public ServiceData_SendEmail(string _to, string _body, string _mocUrl) {
			to = _to;
			body = _body;
			mocUrl = _mocUrl;
		}
		public string to {
			get;
			set;
		}
		public string body {
			get;
			set;
		}
		public string mocUrl {
			get;
			set;
		}
		public ServiceRequest ToServiceRequest() {
			return new ServiceRequest() {
				cmd = "sendmail",
				data = Func.ToJson(this)
			};
		}
	}
}
