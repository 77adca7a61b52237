using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Zenriren.Basic;

namespace Zenriren.Web {
	/// <summary>
	/// Make a single- or multi-threaded tcp/ip server
	/// </summary>
	public class TcpSrv {
		ThreadedObjectProcessor threadedProcessor {
			get;
			set;
		}
		Task serverTask {
			get;
			set;
		}
		private TcpListener listener {
			get;
			set;
		}
		private bool started;
		public Action<TcpReq> ProcessRequest {
			get;
			set;
		}
		/// <summary>
		/// TCP-Port to listen on
		/// </summary>
		public int port {
			get;
			set;
		}
		/// <summary>
		/// IP-Adress to listen on
		/// </summary>
		public IPAddress ipaddress {
			get;
			set;
		}
		public int maxThreads = 15;
		public TcpSrv() {
		}
		public TcpSrv(Action<TcpReq> processRequest, int _Port) {
			ProcessRequest = processRequest;
			port = _Port;
			ipaddress = IPAddress.Any;
		}
		/// <summary>
		/// Start Webserver and wait for connections
		/// </summary>
		public void Start() {
			log4net.ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			// Calling Start a second time only logs a warning; Stop resets the flag.
			if(started) { logger.Warn("TCPSRV Server allready running !"); return; }
			logger.Debug("TCPSRV Webserver starting ....");
			// At most maxThreads sockets are handled at the same time by StartRequest.
			threadedProcessor = new ThreadedObjectProcessor(this.StartRequest, maxThreads);
			listener = new TcpListener(ipaddress, port);
			listener.Start();
			// AcceptSocket blocks in the loop; listener.Stop makes it throw, and the empty catch
			// is what ends the task.
			serverTask = new Task(() => {
				try {
					while(true) {
						Socket sock = listener.AcceptSocket();
						this.threadedProcessor.AddObject(sock);
					}
				} catch {
				}
			});
			serverTask.Start();
			started = true;
		}
		public void Stop() {
			log4net.ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			logger.Debug("TCPSRV Webserver stopping....");
			// The listener must stop first so no new sockets are queued while the code waits for
			// running ones.
			listener.Stop();
			logger.Debug("TCPSRV Wait for Threads");
			threadedProcessor.WaitUntilDone();
			threadedProcessor = null;
			started = false;
			logger.Debug("TCPSRV Stopped!");
		}
		/// <summary>
		/// Start the request in a new thread
		/// </summary>
		/// <param name="reqSocket"></param>
		public virtual void StartRequest(Object reqSocket) {
			log4net.ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			Socket sock = (Socket)reqSocket;
			TcpReq req;
			try {
				req = new TcpReq(sock);
			} catch(Exception ex) {
				// Nothing received in time, or the client is gone: the request is logged and dropped.
				logger.Error(sock.PpToShort() + " " + ex.PpString());
				sock.Close();
				return;
			}
			logger.Debug(sock.PpToShort() + " Got Request from: " + req.Request_RemoteEndpoint);
			if(ProcessRequest != null) {
				ProcessRequest(req);
				return;
			}
			logger.Error(sock.PpToShort() + " No request handler.");
			req.ResponseSend("No request handler");
			sock.Close();
		}
	}
}
