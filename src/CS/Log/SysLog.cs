/*
 * Sends each log line as one UDP datagram in a syslog-style text form to the host in
 * SysLogReceiver, under the Local0 facility. The single-argument WriteLine uses Informational
 * severity. A new UdpClient is opened and closed for every message, so no socket is kept between
 * calls.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace CS.Log
{
	public class SysLog:Logger
	{
		public enum Facility
		{
			Kern,User,Mail,Daemon,Auth,Syslog,
			LPR,News,UUCP,Cron,AuthPriv,FTP,NTP,Audit,Audit2,CRON2,
			Local0,Local1,Local2,Local3,Local4,Local5,Local6,Local7
		};

		ASCIIEncoding ascii = new ASCIIEncoding();
		string machine = System.Net.Dns.GetHostName() + " ";
		public string SysLogReceiver = "203.0.113.10";
		Facility facilityId=Facility.Local0;

        public SysLog()
        {

        }

        public override void WriteLine(string body)
		{
			writeLine(SeverityType.Informational,System.DateTime.Now,  body);

		}

		public override void WriteLine(SeverityType severity, string body)
		{
			writeLine(severity,System.DateTime.Now,body);
		}

		void writeLine(SeverityType severity , DateTime time, string body )
		{

			// create a syslog message
			UdpClient udpc = new UdpClient( SysLogReceiver, 514 );
			// Facility and severity are packed as facility*8+severity, so enum order matters:
			// Local0 (value 16) with Informational (value 6) gives 134, sent as <134>.
			int priority = ((int)(facilityId) * 8) + (int) severity;
			string formatString ="<{0}>{1} {2} {3}[{4}]: {5}";

			// The host name already ends in a space, so the host and process name are separated by
			// two spaces.
			string msgbody = string.Format( formatString, 
				priority.ToString(), 
				time.ToString("MMM dd HH:mm:ss"), 
				machine,
				processName,pid,
				body ); 
			
			byte[] sendbuf = ascii.GetBytes( msgbody );
			try
			{
				udpc.Send(sendbuf,sendbuf.Length);
			}
			finally
			{
				// Closing in finally releases the socket even when Send throws.
				udpc.Close();
			}
		}
	}
}
