using System;
using System.Threading;

namespace Talnetec.Glue
{
	/// <summary>
	/// Silent output: after the first unpause, a worker thread pulls and drops one buffer about
	/// every 185 ms; volume is fixed at 0.
	/// </summary>
	public class Null : IMusicOutput, IDisposable
	{
		private Thread thread;
		private bool halted;
		private bool running;
		private PullAudio pullAudio;
		private int channels;
		public PullAudio PullAudio { get { return pullAudio; } set { pullAudio = value; } }
		public int Channels { get { return channels; } set { channels = value; } }

		public Null()
		{
			thread = new Thread(SoundPlayback);
			thread.Priority = ThreadPriority.Highest;
		}

		public int Volume { get { return 0; } set { } }
		private bool pause = true;
		public bool Pause
		{
			get { return pause; }
			set
			{
				pause = value;
				if (value)
				{
					if (running)
					{
						halted = true;
					}
				}
				else
				{
					halted = false;
					if (!running)
					{
						running = true;
						// The worker only starts on the first unpause; construction alone never
						// runs it.
						thread.Start();
					}
					else
					{
						lock (thread)
							Monitor.Pulse(thread);
					}
				}

			}
		}

		private void SoundPlayback()
		{
			if (!running)
				return;
			// Sized before the loop, so Channels must be set before the first unpause; 2 channels
			// gives 16384 samples.
			int bufferLength = 8192 * channels;
			short[] buffer = new short[bufferLength];
			while (running)
			{
				if (halted)
				{
					// Waits until Pause is cleared or the output is disposed.
					lock (thread)
						while (halted && running)
							Monitor.Wait(thread);
				}
				
				Thread.Sleep(185);
				pullAudio(buffer);
			}
		}

		public void SetVolume(int vol)
		{
			
		}
		public void Dispose()
		{
			lock (thread)
			{
				running = false;
				Monitor.Pulse(thread);
			}
			// Blocks until the worker leaves its loop after its current sleep; a worker that was
			// never started has nothing to join.
			if (thread.ThreadState != ThreadState.Unstarted)
				thread.Join();
		}

	}
}
