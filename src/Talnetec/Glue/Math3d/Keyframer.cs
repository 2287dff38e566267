using System;
using System.Collections.Generic;

namespace Talnetec.Glue.Math3d
{
	/// <summary>
	/// A set of animation channels, one per animated value, each a Channel of keyframes. Position,
	/// look-at point, scale and rotation keys are split into a channel per component.
	/// </summary>
	[Serializable]
	public class Keyframer
	{
		/// <summary>
		/// POSITION and LOOK name the whole position and look-at tracks when keys are added.
		/// </summary>
		public enum ChannelType
		{
			Pos_x, Pos_y, Pos_z,
			Look_x, Look_y, Look_z,
			Roll,
			Scale_x, Scale_y, Scale_z,
			Rot_x, Rot_y, Rot_z, Rot_w,
			POSITION, LOOK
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

		public bool Has(ChannelType type)
		{
			return channels.ContainsKey(type);
		}

		private void add(float time, ChannelType x, ChannelType y, ChannelType z, Vec3 v)
		{
			this[x].SetKeyframe(new Channel.Keyframe(time, v.X));
			this[y].SetKeyframe(new Channel.Keyframe(time, v.Y));
			this[z].SetKeyframe(new Channel.Keyframe(time, v.Z));
		}

		public void AddPosition(float time, Vec3 position)
		{
			add(time, ChannelType.Pos_x, ChannelType.Pos_y, ChannelType.Pos_z, position);
		}

		public void AddLookat(float time, Vec3 point)
		{
			add(time, ChannelType.Look_x, ChannelType.Look_y, ChannelType.Look_z, point);
		}

		public void AddScale(float time, Vec3 scale)
		{
			add(time, ChannelType.Scale_x, ChannelType.Scale_y, ChannelType.Scale_z, scale);
		}

		public void AddRotation(float time, Quaternion rotation)
		{
			add(time, ChannelType.Rot_x, ChannelType.Rot_y, ChannelType.Rot_z, new Vec3(rotation.X, rotation.Y, rotation.Z));
			this[ChannelType.Rot_w].SetKeyframe(new Channel.Keyframe(time, rotation.W));
		}

		public void AddRoll(float time, float roll)
		{
			this[ChannelType.Roll].SetKeyframe(new Channel.Keyframe(time, roll));
		}

		/// <summary>
		/// The three channels' values at offset 0..1 of their keys, as Camera reads them.
		/// </summary>
		public Vec3 Get(float offset, ChannelType x, ChannelType y, ChannelType z)
		{
			return new Vec3(this[x].GetInterpolatedKeyframeNormalized(offset), this[y].GetInterpolatedKeyframeNormalized(offset), this[z].GetInterpolatedKeyframeNormalized(offset));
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
