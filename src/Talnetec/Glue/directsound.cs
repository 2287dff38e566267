/*
 * Streams 16-bit, 44.1 kHz PCM through a looping DirectSound buffer, pulling samples from the
 * PullAudio callback on a dedicated high-priority thread. The constructor builds the device, a
 * two-half ring buffer and two position notifications. The thread starts the first time Pause is
 * set to false. The halted and running flags, together with Monitor on the thread object, let
 * Pause suspend and resume the loop, and let Dispose stop it before the DirectSound objects are
 * released.
 */
using System;
using System.Threading; 
using Microsoft.DirectX.DirectSound;
using System.Windows.Forms;

namespace Talnetec.Glue
{
  public class DirectSound: IMusicOutput, IDisposable
  {
    private Thread thread;
    private Microsoft.DirectX.DirectSound.Device soundDevice;
    private SecondaryBuffer soundBuffer;
    private bool halted;
    private bool running;
    /// <summary>
    /// A hidden control that supplies the window handle SetCooperativeLevel needs; it is disposed
    /// with the rest.
    /// </summary>
    private Control owner;
    readonly int samplesPerUpdate = 4096;
    /// <summary>
    /// DirectSound signals one of these when playback passes the end of each buffer half, and the
    /// loop wakes on either.
    /// </summary>
    private AutoResetEvent[] fillEvent = new AutoResetEvent[2];

    private PullAudio pullAudio;
    public PullAudio PullAudio { get { return pullAudio; } set { pullAudio = value; }}
    
    private int channels = 2;
    public int Channels { get { return channels; } set { channels = value; }}
    
    public DirectSound()
    {
      owner = new Control();

      soundDevice = new Device();
      soundDevice.SetCooperativeLevel(owner, CooperativeLevel.Priority);

      WaveFormat format = new WaveFormat();

      format.FormatTag = WaveFormatTag.Pcm;
      format.SamplesPerSecond = 44100;
      format.BitsPerSample = 16;
      format.Channels = (short)channels;
      format.BlockAlign = (short)(format.Channels * (format.BitsPerSample / 8));
      format.AverageBytesPerSecond = format.SamplesPerSecond * format.BlockAlign;

      BufferDescription bufferDesc = new BufferDescription(format);

      // With two channels BlockAlign is 4, so the buffer is 4096 * 4 * 2 = 32768 bytes: two halves
      // of 4096 sample frames each.
      bufferDesc.BufferBytes = samplesPerUpdate * format.BlockAlign * 2;
      bufferDesc.ControlPositionNotify = true;
      bufferDesc.ControlVolume = true;
      bufferDesc.GlobalFocus = true;

      soundBuffer = new SecondaryBuffer(bufferDesc, soundDevice);

      //Using a notify to let us know when the ring buffer needs to be refilled
      Notify soundNotify = new Notify(soundBuffer);

      fillEvent[0] = new AutoResetEvent(false);
      fillEvent[1] = new AutoResetEvent(false);

      BufferPositionNotify[] positionNotify = new BufferPositionNotify[2];
      positionNotify[0] = new BufferPositionNotify();
      // Each offset is the last byte of its half.
      positionNotify[0].Offset = bufferDesc.BufferBytes / 2 - 1;
      positionNotify[0].EventNotifyHandle = fillEvent[0].Handle;
      positionNotify[1] = new BufferPositionNotify();
      positionNotify[1].Offset = bufferDesc.BufferBytes - 1;
      positionNotify[1].EventNotifyHandle = fillEvent[1].Handle;

      soundNotify.SetNotificationPositions(positionNotify);

      thread = new Thread(new ThreadStart(SoundPlayback));
      thread.Priority = ThreadPriority.Highest;
      
      Pause = true;
    }


    private int volume = 128; 
    public int Volume 
    { 
      get 
      { 
        return volume; 
      } 
      set 
      {
        volume = value;
        const int l = -10000;
        const int h = 0;
        // Maps 0..128 linearly onto DirectSound attenuation in hundredths of a decibel, from
        // -10000 (silent) to 0 (full); for example, 64 gives -5000.
        soundBuffer.Volume = l + (h-l) * volume / 128;
      }
    }

    private bool pause = true;
    public bool Pause
    {
      get
      {
        return pause;
      }
      set
      {
        pause = value;
        // The first unpause starts the thread, and later ones wake it from Monitor.Wait; pausing
        // before the thread has started only records the flag.
        if (!value)
        {
          halted = false;
          if (!running)
          {
            running = true;
            thread.Start();
          }
          else 
          {
            lock (thread)
              Monitor.Pulse(thread); 
          }
        }
        else if (running) 
        {
          halted = true;
        }
      }
    }  

    private void SoundPlayback()
    {
      if (!running) return;

      // The length in shorts covers the whole buffer; for stereo that is 4096 * 2 * 2 = 16384
      // shorts, or 32768 bytes.
      int len = samplesPerUpdate * 2 * channels;
      short[] mixerBuffer = new short[len];
      
      pullAudio(mixerBuffer);
      soundBuffer.Write(0, mixerBuffer, LockFlag.None);

      soundBuffer.Play(0, BufferPlayFlags.Looping);

      // Write is the short index of the next sample to refill; it starts equal to the play
      // position, 0, because the whole buffer was just filled.
      int write = 0;
      
      while (running)
      {
        if (halted) 
        { 
          // Waits until Pause is cleared or the output is disposed.
          lock (thread)
            while (halted && running)
              Monitor.Wait(thread);
        }

        // Returns at a half-buffer notification or after at most 3 ms, so the play position is
        // polled often.
        WaitHandle.WaitAny(fillEvent, 3, true);

        // Halves the byte position to get a short index, the same unit as write.
        int play = soundBuffer.PlayPosition / 2;

        if (play != write)
        {
          // Sizes the refill from write up to play, wrapping around the ring; for example, write
          // 16000 and play 200 give (200 - 16000 + 16384) % 16384 = 584 shorts.
          mixerBuffer = new short[(play - write + len) % len];
          pullAudio(mixerBuffer);
          // Doubles the short index to get a byte offset.
          soundBuffer.Write(write * 2, mixerBuffer, LockFlag.None);
          write = play;
        }
      }     
    }
    
    public void Dispose()
    {
      // Pulses under the lock so a thread waiting while paused sees running as false and leaves
      // its loop.
      lock (thread)
      {
        running = false;
        Monitor.Pulse(thread);
      }

      // A thread that was never started (the output was never unpaused) has nothing to join.
      if (thread.ThreadState != ThreadState.Unstarted)
        thread.Join();
      
      // Releases the buffer and device only after the playback thread has finished, so nothing
      // writes to them afterwards.
      lock (thread)
      {
        if (soundBuffer != null)
          soundBuffer.Dispose();
      
        if (soundDevice != null)
          soundDevice.Dispose();

        owner.Dispose();
        fillEvent[0].Close();
        fillEvent[1].Close();
      }
    }
  }
}
