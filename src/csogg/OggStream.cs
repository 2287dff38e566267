using System;
using NVorbis;
using Talnetec.Glue;

namespace csogg
{
	/// <summary>
	/// The program's music input: decodes an Ogg Vorbis file (through NVorbis) into 16-bit stereo
	/// for the output, and keeps the newest decoded samples in Buffer for the FFT.
	/// </summary>
	public class OggStream : IMusicInput
	{
		private VorbisReader reader;
		private float[] buffer = new float[2048];
		private int bufferPos;
		private bool eos;
		private float[] decoded = new float[0];

		public bool Mono { get; set; }
		public float Frequency { get; set; }
		public bool Paused { get; set; }

		/// <summary>
		/// The newest decoded samples (mono mix, -1..1) as a ring; BufferPos is the newest one.
		/// </summary>
		public float[] Buffer { get { return buffer; } }
		public int BufferPos { get { return bufferPos; } }

		public bool EndOfStream { get { return eos; } }
		public bool Eos { get { return eos; } }

		/// <summary>
		/// Seconds decoded so far; setting it seeks (before the start means the start).
		/// </summary>
		public float Position
		{
			get { lock(this) { return reader == null ? 0 : (float)reader.TimePosition.TotalSeconds; } }
			set
			{
				lock(this)
				{
					if(reader == null) return;
					// Seeking to or past the end ends the stream.
					eos = value >= reader.TotalTime.TotalSeconds;
					if(!eos) reader.TimePosition = TimeSpan.FromSeconds(Math.Max(0.0, value));
				}
			}
		}

		public void Load(string fileName)
		{
			lock(this)
			{
				if(!System.IO.File.Exists(fileName)) throw new Error("File [" + fileName + "] does not exist!");
				reader = new VorbisReader(fileName);
				Mono = reader.Channels == 1;
				Frequency = reader.SampleRate;
				eos = false;
			}
		}

		/// <summary>
		/// Fills the buffer with interleaved stereo frames; past the end, or while paused, with
		/// silence.
		/// </summary>
		public void Read(short[] output)
		{
			lock(this)
			{
				Array.Clear(output, 0, output.Length);
				if(reader == null || Paused || eos) return;

				int frames = output.Length / 2;
				int channels = reader.Channels;
				if(decoded.Length < frames * channels) decoded = new float[frames * channels];

				int read = reader.ReadSamples(decoded, 0, frames * channels) / channels;
				if(read < frames) eos = true;

				for(int i = 0; i < read; i++)
				{
					float left  = decoded[i * channels];
					float right = channels > 1 ? decoded[i * channels + 1] : left;
					output[i * 2]     = toShort(left);
					output[i * 2 + 1] = toShort(right);

					bufferPos = (bufferPos + 1) % buffer.Length;
					buffer[bufferPos] = (left + right) / 2;
				}
			}
		}

		private static short toShort(float sample)
		{
			return (short)(Math.Max(-1.0f, Math.Min(1.0f, sample)) * short.MaxValue);
		}
	}
}
