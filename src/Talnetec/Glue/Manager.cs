using System.Collections.Generic;

namespace Talnetec.Glue
{
	/// <summary>
	/// Registry of shared resources by name, one per resource type.
	/// </summary>
	public class Manager<T>
	{
		protected static Dictionary<string, T> data = new Dictionary<string, T>();

		public static bool ContainsKey(string name)
		{
			return data.ContainsKey(name);
		}

		public static T Get(string name)
		{
			if(!data.ContainsKey(name)) throw new Error("unknown " + typeof(T).Name + " : " + name);
			return data[name];
		}

		/// <summary>
		/// Stores the value under the name, replacing what was there.
		/// </summary>
		public static void Set(string name, T value)
		{
			data[name] = value;
		}

		/// <summary>
		/// Stores the value under the name, as Set does.
		/// </summary>
		public static void Add(string name, T value)
		{
			Set(name, value);
		}
	}
}
