/*
 * Passes text lines to subscribers of the static GeneralWroteEvent, each prefixed with the calling
 * source file, method and line number read from the stack. All Logger instances share one handler
 * list, and a line is dropped when nobody has subscribed. Warning also prints the line to the
 * console, and Error prints it and then throws.
 */
using System;
using System.Runtime.CompilerServices;

namespace Talnetec.Glue.Log
{
	public class WroteEventArgs
	{
		public string wrote;
		public WroteEventArgs(string output)
		{
			wrote=output;
		}
	}


public sealed class Logger
{
	static int Count;
	string name;
	static WroteEventHandler generalWroteHandlers;

	public Logger()
	{
		Count++;
		name = "console #"+Count;
	}
	public Logger(string name)
	{
		this.name=name;
	}
	~Logger()
	{
		Count--;
	}
public delegate void WroteEventHandler(object sender, WroteEventArgs e);
static public event WroteEventHandler GeneralWroteEvent
{
[MethodImpl(MethodImplOptions.Synchronized)]
add
{
   generalWroteHandlers+=value;
}
[MethodImpl(MethodImplOptions.Synchronized)]
remove
{
   generalWroteHandlers-=value;
}
}





	public void Write(string s)
	{		
		// Frame 1 is the method that called Write. File name and line number come from debug
		// symbols and are missing without them.
		System.Diagnostics.StackFrame sf=new System.Diagnostics.StackFrame(1,true);
		
		System.Reflection.MethodBase mb = sf.GetMethod();
		string method = mb.ToString();
		string fname	= sf.GetFileName();
		int linenumber	= sf.GetFileLineNumber();
		wrote( System.IO.Path.GetFileName(fname)	+":"+method	+":"+ linenumber	+":\t" +	s	);
	}
	string prefix(string s)
	{
		// Frame 2 skips prefix and the public method that called it, so the location is the caller
		// of WriteLine, Warning or Error.
		System.Diagnostics.StackFrame sf=new System.Diagnostics.StackFrame(2,true);
		
		System.Reflection.MethodBase mb = sf.GetMethod();
		string method = mb.ToString();
		string fname	= sf.GetFileName();
		int linenumber	= sf.GetFileLineNumber();
		return System.IO.Path.GetFileName(fname)	+":"+method	+":"+ linenumber	+":" +	s;

	}
	public static Logger GetLogger(string name)
	{
		return new Logger(name);
	}
	public void WriteLine(string s)
	{
		wrote (prefix(s));
	}
	public void WriteLine(string format, params object[] args)
	{
		wrote (prefix(string.Format(format, args)));
	}
	public void Warning(string s)
	{
		string w=prefix(s);
		wrote(w);
		System.Console.WriteLine(w);
	}
	public void Error(string s)
	{
		string w=prefix(s);
		wrote(w);
		System.Console.WriteLine(w);
		// The exception carries only the bare text, without the location prefix.
		throw new Exception(s);
	}
	
	void wrote(string s)
	{
		if(generalWroteHandlers!=null)
			generalWroteHandlers(null,new WroteEventArgs(s));
	}
}


}
