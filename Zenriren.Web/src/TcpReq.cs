/*
 * Wraps one accepted socket. The constructor records the start time and reads the whole request at
 * once, storing it as ASCII text together with the remote endpoint. The ResponseSend overloads
 * then write bytes or UTF-8 text back and log how long the request took since construction. The
 * socket is not closed here.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using log4net;
using Zenriren.Basic;

namespace Zenriren.Web {
	public class TcpReq {
		protected TcpReq() {}
		/// <summary>
		/// Construction blocks until the request has been read. Any exception from receiving leaves
		/// the constructor, so no object is returned for a failed read.
		/// </summary>
		public TcpReq(Socket _socket) {
			ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			logger.Debug(socket.PpToShort() + " TcpRequest Ctor ----------- ");
			socket = _socket;
			Request_Start = DateTime.Now;
			Request_Recieve();
		}
		public Socket socket {
			get;
			set;
		}
		public string Request_RawString {
			get;
			set;
		}
		public string Request_RemoteEndpoint {
			get;
			set;
		}
		public string Request_RemoteIp {
			get { return Request_RemoteEndpoint.Split(':')[0]; }
		}
		public DateTime Request_Start {
			get;
			set;
		}
		public void Request_Recieve() {
			ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			logger.Debug(socket.PpToShort() + " Start Receive... ");
			// Reads in 1024-byte steps for as long as more data follows within 100 ms, so a long
			// request or one in several segments arrives whole; a timeout on the first read
			// throws out of the constructor.
			Byte[] bytes = new Byte[1024];
			socket.ReceiveTimeout = 500;
			int anz = 0;
			System.IO.MemoryStream received = new System.IO.MemoryStream();
			do {
				anz = socket.Receive(bytes, bytes.Length, SocketFlags.None);
				received.Write(bytes, 0, anz);
			} while(anz > 0 && socket.Poll(100000, SelectMode.SelectRead));
			string anfrage = Encoding.ASCII.GetString(received.ToArray());
			// Only the received bytes are decoded; a NUL in the data still ends the text.
			int nullPos = anfrage.IndexOf('\0');
			Request_RawString = nullPos > -1 ? anfrage.Substring(0, nullPos) : anfrage;
			logger.Debug(socket.PpToShort() + " Request-Length: " + Request_RawString.Length);
			Request_RemoteEndpoint = socket.RemoteEndPoint.ToString();
		}
		public void ResponseSend(Byte[] data) {
			ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			logger.Debug(socket.PpToShort() + " Response, Byte[]-Length:" + data.Length);
			try {
				// A closed connection only logs an error, and send errors are logged instead of
				// thrown, so callers see no failure here. The runtime is logged in every case
				// except this early return.
				if(!socket.Connected) { logger.Error(socket.PpToShort() + " Connection ended, no response"); return; }
				socket.Send(data, data.Length, SocketFlags.None);
			} catch(Exception ex) {
				logger.Error(socket.PpToShort() + " " + ex.PpString());
			}
			TimeSpan runTime = DateTime.Now - Request_Start;
			// Runs longer than 2 seconds are logged as warnings, and the rest at debug level.
			if(runTime > new TimeSpan(0, 0, 2)) {
				logger.Warn(socket.PpToShort() + " LONG Request Runtime:" + runTime.TotalSeconds.ToString("N4"));
			} else {
				logger.Debug(socket.PpToShort() + " Request Runtime:" + runTime.TotalSeconds.ToString("N4"));
			}
		}
		public virtual void ResponseSend(string text) {
			Byte[] data = Encoding.UTF8.GetBytes(text);
			ResponseSend(data);
		}
	}
}
