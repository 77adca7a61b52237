using System;
using System.Net.Sockets;
using Zenriren.Basic;

namespace Zenriren.Web {
	/// <summary>
	///ServiceReponse - Basis-Klasse für Einschub einer beliebigen Klasse 
	///Verwendung für generische Funktions-aufrufe
	/// </summary>
	public class ServiceReponse_DataLess {
		/// <summary>
		/// This has the same fields as ServiceResponse but no data, plus an mcid.
		/// </summary>
		public ServiceReponse_DataLess() {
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
	}
}
