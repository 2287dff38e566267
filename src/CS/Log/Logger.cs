/*
 * Defines the shared base for loggers: the LogPid and LogTime flags, process name and id helpers,
 * and WriteLine methods that throw unless a subclass overrides them.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace CS.Log
{
	public class Logger
	{
		public enum SeverityType{Emergency,Alert,Critical,Error,Warning,Notice,Informational,Debug};
		protected string processName{get{return Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);}}
		protected int pid{get{return System.Diagnostics.Process.GetCurrentProcess().Id;}}
		/// <summary>
		/// Every call builds a fresh SysLog, so callers always get the UDP logger.
		/// </summary>
		public static Logger GetLogger()
		{
			return new SysLog();
		}

        public bool LogPid=true;
		
		public bool LogTime=true;

		public virtual void WriteLine(string body)
		{
			
			throw new Exception("writeline is not implemented");
		}
		public virtual void WriteLine(SeverityType severity, string body)
		{
			throw new Exception("writeline is not implemented");
		}
	}
}
