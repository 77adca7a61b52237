/*
 * A response shape with the same code, id, message and type fields as ServiceResponse, but whose
 * data is a list of strings.
 */
using System;
using System.Net.Sockets;
using Zenriren.Basic;
using System.Collections.Generic;


namespace Zenriren.Web {
	public class ServiceReponse_QAsSTring {
		public ServiceReponse_QAsSTring() {
		}
		public ServiceResponse.RespCode rescode {
			get;
			set;
		}
		public Guid mcid {
			get;
			set;
		}
		public string message {
			get;
			set;
		}
		public ServiceResponse.DTypE datatype {
			get;
			set;
		}
		public List<string> data {
			get;
			set;
		}
	}
}
