using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Zenriren.Web {
	public class NethShHttp {
		public int Port {
			get;
			set;
		}
		public string User {
			get;
			set;
		}
		/// <summary>
		/// http://stackoverflow.com/questions/96257/how-can-i-check-if-a-tcp-port-is-reserved-by-windows-client-or-server
		/// </summary>
		public static bool IsReservedPort(int port) {
			// Ports below 80, ports from 90 through 264, and the listed single values count as
			// reserved. For example, 8080 returns false and 443 returns true.
			if(port < 80) { return true; }
			if(port >= 90 && port <= 264) { return true; }
			if(new int[] { 389, 427, 443, 444, 445, 464, 465, 514, 515, 520, 525, 545, 547, 23399, 33434 }.Contains(port)) { return true; }
			return false;
		}
		/// <param name="_user">without domain-prefix, then the local is used, use "Jeder" or "Everyone" for all users</param>
		public NethShHttp(int _port, string _user) {
			Port = _port;
			User = _user;
			// A name without a backslash gets one in front, so "bob" becomes "\bob". A name that
			// already has a domain part stays as given.
			if(User.IndexOf("\\") == -1) {
				User = "\\" + User;
			}
			// For Everyone or Jeder in any letter case, the world SID is translated to the account
			// name used by the running system.
			if(User.ToLower().Equals("\\jeder") || User.ToLower().Equals("\\everyone")) {
				SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				NTAccount acct = (NTAccount)everyone.Translate(typeof(NTAccount));
				User = "\\" + acct.Value;
			}
		}
		public NethShHttp(int _port) :
			this(_port, "Jeder") {
		}
		string portCode(int port) {
			return "http://+:" + port.ToString() + "/";
		}
		/// <summary>
		/// Versucht interaktiv dieses Konfiguriert
		/// </summary>
		public bool PortAdd() {
			//netsh http add urlacl url = http://+:11010/ user=DOMAIN\user
			string param = "http add urlacl url=\"" + portCode(Port) + "\" user=\"" + User.Replace("\"", "") + "\"";
			Basic.ExecProcess exec = new Basic.ExecProcess("netsh", param, true);
			exec.useCmd = true;
			exec.StartAndWaitForExit();
			if(exec.ExitCode != 0) { return false; }
			return true;
		}
		/// <summary>
		/// Versucht interaktiv zu löschen
		/// </summary>
		public bool PortDel() {
			//netsh http delete urlacl url = http://+:11010/ 
			string param = "http delete urlacl url=\"" + portCode(Port) + "\"";
			Basic.ExecProcess exec = new Basic.ExecProcess("netsh", param, true);
			exec.useCmd = true;
			exec.StartAndWaitForExit();
			if(exec.ExitCode != 0) { return false; }
			return true;
		}
		public bool PortExists() {
			log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			Basic.ExecProcess exec = new Basic.ExecProcess("netsh", "http show urlacl", false);
			string result = exec.StartAndWaitForExit();
			
			List<string> found = new List<string>();
			string filter = portCode(Port);
			int captureAfter = 0;
			// A line matches when its text after the first colon equals the port URL. That line
			// and the four lines after it are collected, and the loop ends once captureAfter
			// passes 4.
			foreach(string ln in result.Split(new string[] { "\r\n" }, StringSplitOptions.None)) {
				if(ln.IndexOf(filter) > -1) {
					string[] para = ln.Split(new char[] { ':' }, 2);
					if(para.Length > 1) {
						if(para[1].Trim().Equals(filter, StringComparison.CurrentCultureIgnoreCase)) {
							found.Add(ln.Trim());
							captureAfter++;
						}
					}
				} else {
					if(captureAfter > 0) {
						if(captureAfter > 4) { break; }
						found.Add(ln.Trim());
						captureAfter++;
					}
				}
			}
			// found[1] is the line right after the URL line. For the reservation to count, its
			// text after the first colon must equal User, compared ignoring case.
			if(found.Count > 1) {
				logger.Debug("Result:\r\n" + String.Join("\r\n", found));
				string[] para2 = found[1].Split(new char[] { ':' }, 2);
				if(para2.Length > 1 && para2[1].Trim().Equals(User, StringComparison.InvariantCultureIgnoreCase)) {
					return true;
				}
				logger.Debug("User '" + User + "' doesnt match: '" + para2[1] + "'");
				return false;
			}
			logger.Debug("Not found: " + filter);
			return false;
		}
		public bool PortFree() {
			log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			Basic.ExecProcess exec = new Basic.ExecProcess("netsh", "http show urlacl", false);
			string result = exec.StartAndWaitForExit();
			List<string> found = new List<string>();
			string filter = ":" + Port + "/";
			foreach(string ln in result.Split(new string[] { "\r\n" }, StringSplitOptions.None)) {
				if(ln.IndexOf(filter) > -1) {
					return false;
				}
			}
			return true;
		}
		public string FireName() {
			return "DokMan_TcpPort_" + Port;
		}
		/// <summary>
		/// Runs the same urlacl listing and the same URL and User matching as PortExists.
		/// </summary>
		public bool FireExists() {
			log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			Basic.ExecProcess exec = new Basic.ExecProcess("netsh", "http show urlacl", false);
			string result = exec.StartAndWaitForExit();
			List<string> found = new List<string>();
			string filter = portCode(Port);
			int captureAfter = 0;
			foreach(string ln in result.Split(new string[] { "\r\n" }, StringSplitOptions.None)) {
				if(ln.IndexOf(filter) > -1) {
					string[] para = ln.Split(new char[] { ':' }, 2);
					if(para.Length > 1) {
						if(para[1].Trim().Equals(filter, StringComparison.CurrentCultureIgnoreCase)) {
							found.Add(ln.Trim());
							captureAfter++;
						}
					}
				} else {
					if(captureAfter > 0) {
						if(captureAfter > 4) { break; }
						found.Add(ln.Trim());
						captureAfter++;
					}
				}
			}
			if(found.Count > 1) {
				logger.Debug("Result:\r\n" + String.Join("\r\n", found));
				string[] para2 = found[1].Split(new char[] { ':' }, 2);
				if(para2.Length > 1 && para2[1].Trim().Equals(User, StringComparison.InvariantCultureIgnoreCase)) {
					return true;
				}
				logger.Debug("User '" + User + "' doesnt match: '" + para2[1] + "'");
				return false;
			}
			logger.Debug("Not found: " + filter);
			return false;
		}
	}
}
