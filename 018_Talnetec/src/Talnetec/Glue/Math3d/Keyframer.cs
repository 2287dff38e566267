using System;
using System.Collections.Generic;

namespace Talnetec.Glue.Math3d
{
	/// <summary>
	/// A set of animation channels, one per animated value, each a Channel of keyframes.
	/// </summary>
	[Serializable]
	public class Keyframer
	{
		public enum ChannelType
		{
			Pos_x, Pos_y, Pos_z,
			Look_x, Look_y, Look_z,
			Roll
		}

		private Dictionary<ChannelType, Channel> channels = new Dictionary<ChannelType, Channel>();

		/// <summary>
		/// The channel of that type; an empty one is made on first use.
		/// </summary>
		public Channel this[ChannelType type]
		{
			get
			{
				if(!channels.ContainsKey(type)) channels[type] = new Channel();
				return channels[type];
			}
		}

		/// <summary>
		/// Catmull-Rom spline through p1 (t = 0) and p2 (t = 1), shaped by p0 and p3.
		/// </summary>
		public static float CatmullRomSpline(float p0, float p1, float p2, float p3, float t)
		{
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * ((2 * p1) + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (3 * p1 - p0 - 3 * p2 + p3) * t3);
		}
	}
}
