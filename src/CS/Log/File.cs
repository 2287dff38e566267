using System;
using System.IO;

namespace CS.Log
{
	public class File:Logger
	{
		StreamWriter sr;
		string filename;
		public File(string filename)
		{
			this.filename=filename;
		}

		public override void WriteLine(string text)
		{
			// The file is opened in append mode and closed on every line, so no handle is held
			// between calls; one line is written at a time, each through its own writer.
			lock(this)
			using(StreamWriter sr=new StreamWriter(new FileStream(filename,FileMode.Append,FileAccess.Write)))
			{
				if (LogPid)
					sr.Write(System.Threading.Thread.CurrentThread.ManagedThreadId+"\t");
				if (LogTime)
					sr.Write(DateTime.Now+"\t");
				sr.WriteLine(text);
				sr.Flush();
				sr.Close();
			}
		}
	}
}
