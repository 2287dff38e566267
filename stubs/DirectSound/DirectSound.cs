// Stand-in for Managed DirectX's DirectSound (no registry serves it, and it needs Windows): a
// sound device that plays nothing. A secondary buffer keeps what is written to it, and while it
// plays its play position moves through the buffer at the format's byte rate, so the program
// pulls its music as fast as a real device would.
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel { Normal = 1, Priority = 2 }
	public enum WaveFormatTag { Pcm = 1 }
	public enum LockFlag { None = 0 }
	public enum BufferPlayFlags { Default = 0, Looping = 1 }

	public class WaveFormat
	{
		public WaveFormatTag FormatTag;
		public int SamplesPerSecond;
		public short BitsPerSample;
		public short Channels;
		public short BlockAlign;
		public int AverageBytesPerSecond;
	}

	public class BufferDescription
	{
		public WaveFormat Format;
		public int BufferBytes;
		public bool ControlPositionNotify;
		public bool ControlVolume;
		public bool GlobalFocus;

		public BufferDescription(WaveFormat format)
		{
			Format = format;
		}
	}

	public struct BufferPositionNotify
	{
		public int Offset;
		public IntPtr EventNotifyHandle;
	}

	public class Device : IDisposable
	{
		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
		}

		public void Dispose()
		{
		}
	}

	public class SecondaryBuffer : IDisposable
	{
		private readonly BufferDescription description;
		private readonly byte[] data;
		private readonly Stopwatch playing = new Stopwatch();

		/// <summary>
		/// Attenuation in hundredths of a decibel, -10000 to 0.
		/// </summary>
		public int Volume;

		public SecondaryBuffer(BufferDescription description, Device device)
		{
			this.description = description;
			data = new byte[description.BufferBytes];
		}

		/// <summary>
		/// The byte offset being played: it moves on at the format's byte rate and wraps round.
		/// </summary>
		public int PlayPosition
		{
			get
			{
				WaveFormat format = description.Format;
				long played = (long)(playing.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
				played -= played % format.BlockAlign;
				return (int)(played % data.Length);
			}
		}

		public void Write(int offset, short[] samples, LockFlag flags)
		{
			for(int i = 0; i < samples.Length; i++)
			{
				int at = (offset + i * 2) % data.Length;
				data[at]     = (byte)samples[i];
				data[at + 1] = (byte)(samples[i] >> 8);
			}
		}

		public void Play(int priority, BufferPlayFlags flags)
		{
			playing.Start();
		}

		public void Dispose()
		{
			playing.Reset();
		}
	}

	/// <summary>
	/// The stand-in signals no notification positions, so its user has to poll.
	/// </summary>
	public class Notify
	{
		public Notify(SecondaryBuffer buffer)
		{
		}

		public void SetNotificationPositions(BufferPositionNotify[] positions)
		{
		}
	}
}
