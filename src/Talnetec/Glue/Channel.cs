using System;
using System.Collections.Generic;
using GlueMath = Talnetec.Glue.Math3d;

namespace Talnetec.Glue
{
	/// <summary>
	/// This class models a discrete sequence of data vs time, for
	/// updating of object parameters in time.
	/// This is similiar to building an animation in the 3D-animation
	/// where a object is imagined as following a motion path.
	/// The function can be editeted in by setting the start and end keys.
	/// </summary>
	[Serializable]
	public sealed class Channel
	{
		[Serializable]
		public class Keyframe
		{
			public float Time;
			public float Value;

			public Keyframe(float time, float v)
			{
				Value = v;
				Time  = time;
			}
		}

		public enum InterpolationType
		{
			Linear,
			Sawtooth,
			CatmullRomSpline,
			Bezier,
			Block
		}

		public InterpolationType Type;
		/// <summary>
		/// Keyed by time, so setting a key at a time that is already used replaces the old one.
		/// </summary>
		private SortedList<float, Keyframe> keyframes; // first float is of course the key

		public Channel()
		{
			keyframes = new SortedList<float, Keyframe>();
			Type = InterpolationType.CatmullRomSpline;
		}

		public float LastKeyframeTime
		{
			get
			{
				if(keyframes.Count == 0) return 0.0f;
				// The index is past the end, and getKeyByIndex clamps it to the last key.
				return getKeyByIndex(keyframes.Count).Time;
			}
		}

		/// <summary>
		/// Returns the index of the key floor, where floor is defined
		/// keyfloor(x) = key[y]  where y satisfies : key[y] <= x <  key[y + 1]
		/// </summary>
		/// <param name="time">x, see above</param>
		/// <returns>y, see above</returns>
		private int GetFloorKeyIndex(float time)
		{
			int ret = 0;

			foreach(KeyValuePair<float, Keyframe> kf in keyframes)
			{
				if(kf.Value.Time > time)
				{
					// Returns -1 when the time is before the first key; callers clamp it to 0.
					return ret - 1;
				}

				ret++;
			}

			return ret - 1;
		}

		// returns last key if i > size
		private Keyframe getKeyByIndex(int i)
		{
			// Any index is clamped into 0..Count-1, so neighbour lookups at either end repeat the
			// end key.
			if(i >= keyframes.Count - 1) i = keyframes.Count - 1;
			if(i < 0)                    i = 0;

			return keyframes.Values[i];
		}

		public void SetKeyframe(Keyframe k)
		{
			keyframes[k.Time] = k;
		}

		public float GetInterpolatedKeyframeNormalized(float offset)
		{
			// offset 0..1 covers 0..last key time, e.g. 0.5 with the last key at 8 looks up time
			// 4.
			return GetInterpolatedKeyframe(offset * LastKeyframeTime);
		}

		public float GetInterpolatedKeyframe(float time)
		{
			if(keyframes.Count == 0) return 0.0f;
			if(keyframes.Count == 1) return getKeyByIndex(0).Value;

			// index
			int kf  = GetFloorKeyIndex(time);
			int kf1 = kf + 1;

			float t;
			// At either end both indices clamp onto the same key, and t=0 avoids a division by
			// zero.
			if(getKeyByIndex(kf1).Time == getKeyByIndex(kf).Time)
			{
				t = 0.0f;
			}
			else
			{
				t = (time - getKeyByIndex(kf).Time) / (getKeyByIndex(kf1).Time - getKeyByIndex(kf).Time);
			}

			float ret = 0.0f;
			switch(Type)
			{
				case InterpolationType.Block:            ret = getKeyByIndex(kf).Value; break;
				// Ramps from 0 up to the key value over each gap, ignoring the next key's value.
				case InterpolationType.Sawtooth:         ret = getKeyByIndex(kf).Value * t; break;
				case InterpolationType.Linear:           ret = getKeyByIndex(kf).Value * (1.0f - t) + getKeyByIndex(kf + 1).Value * t; break;
				// Uses four keys around the gap; at the ends the outer ones repeat the end keys.
				case InterpolationType.CatmullRomSpline: ret = GlueMath.Keyframer.CatmullRomSpline(getKeyByIndex(kf - 1).Value, getKeyByIndex(kf).Value, getKeyByIndex(kf + 1).Value, getKeyByIndex(kf + 2).Value, t); break;
				// Bezier is declared but reaches this throw.
				default:			  		  throw new Error("type " + Type + " not implemented");
			}

			return ret;
		}
	}
}
