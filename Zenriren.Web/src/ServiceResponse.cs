/*
 * The standard result of a service call: a RespCode, a message, a DTypE tag and up to five data
 * objects, filled in through the Set and SetOk helpers.
 */
using System;

namespace Zenriren.Web {
	/// <summary>
	/// Standard-Response für Serivce calls
	/// </summary>
	public class ServiceResponse {
		public enum RespCode {
			OK = 0,
			ERROR = 1,
			WRONGPARA = 2,
			EXCEPTION = 3,
			AUTH = 4,
			SESSIONOVER = 5
		}
		public ServiceResponse() {
			// A response that is never set stays an error with the message "Ctor only".
			rescode = RespCode.ERROR;
			message = "Ctor only";
			datatype = DTypE.nothing;
			data = "";
		}
		public enum DTypE {
			nothing,
			something,
			init,
			queue
		}
		public RespCode rescode {
			get;
			set;
		}
		public string message {
			get;
			set;
		}
		public DTypE datatype {
			get;
			set;
		}
		public Object data {
			get;
			set;
		}
		public Object data2 {
			get;
			set;
		}
		public Object data3 {
			get;
			set;
		}
		public Object data4 {
			get;
			set;
		}
		public Object data5 {
			get;
			set;
		}
		public void Set(RespCode ResCode, string Message) {
			rescode = ResCode;
			message = Message;
		}
		public void Set(RespCode ResCode, string Message, DTypE DataType, Object Data) {
			rescode = ResCode;
			message = Message;
			datatype = DataType;
			data = Data;
		}
		public void SetOk() {
			rescode = RespCode.OK;
		}
		public void SetOk(string Msg) {
			rescode = RespCode.OK;
			message = Msg;
		}
		/// <summary>
		/// Only the code and message come from the MethodResult: Errors true gives ERROR, otherwise
		/// OK. datatype and data keep their current values.
		/// </summary>
		public void Set(Zenriren.Basic.MethodResult res) {
			rescode = res.Errors ? RespCode.ERROR : RespCode.OK;
			message = res.Message;
		}
	}
}
