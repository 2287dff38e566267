using System;

namespace Talnetec.Glue
{
	/// <summary>
	/// The engine's own exception: a script, configuration or resource that can not be used.
	/// </summary>
	public class Error : Exception
	{
		public Error(string message) : base(message)
		{
		}
	}
}
