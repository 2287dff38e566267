using System;

using Talnetec.Glue.Widgets;

namespace Talnetec.Glue
{
	/// <summary>
	/// An input can be connected to exactly one output or have a set constant value (overrides connection), although
	/// an output can be connected to many inputs.
	/// </summary>
	class Input<T>
	{
		IOutput<T> source;
		T constant;

		public T Value
		{
			get
			{
				// connection overrides constant value
				if(source != null) return source.GetData(default(T));
				else               return constant;
			}
			set { constant = value; }
		}

		public bool Connected
		{
			get { return source != null; }
		}

		public void Connect(object node)
		{
			// Anything that does not implement IOutput<T> is refused with an exception, which
			// leaves the input unconnected.
			source = node as IOutput<T>;

			if(source == null) throw new CanNotConnectException("Can not connect " + node + " to " + this);
		}

		public void Disconnect()
		{
			source = null;
		}
	}

	class CanNotConnectException : Exception
	{
	    public CanNotConnectException(string msg) : base(msg) {}
	}
}
