/*
 * Drives playback of an Ogg stream through a plug-in audio output and reports the stream position
 * as a TimeSpan. UpdateSamples advances the synchronizer to that position and turns the stream's
 * current buffer into 32 smoothed spectrum bars. The sample and bar tables are the same Hashtable
 * objects as Parser.EventChannels and Parser.FftBar, so writes here are visible through Parser.
 * Play loads the stream and the synchronizer XML, unpauses the output and runs a first update.
 */
using System;
using System.Collections;
using System.Reflection;
using csogg;
namespace Talnetec.Glue
{
public class Music
{
	private Hashtable samples;
	private Hashtable fftBars;
	private Synchronizer synchronizer;
	private Talnetec.Glue.IMusicOutput output;
	private OggStream input;
	public static Talnetec.Glue.IMusicInput Input;
	
	/**
	**	FFT stuff follows.
	*/

	private Exocortex.DSP.Complex[] data;
	private float[] spectrum;
	/// <summary>
	/// These 33 edges define 32 bands. Band i covers spectrum indices xscale512[i]*2 up to, but not
	/// including, xscale512[i+1]*2; for example, band 6 covers indices 12 through 15.
	/// </summary>
	private int[] xscale512 = {0, 1, 2, 3, 4, 5, 6, 8, 10, 12, 14, 17, 20,
	24, 28, 34, 40, 48, 56, 68, 80, 94, 108, 120,148, 175, 201, 236, 274, 
	324, 374, 442, 511};
	
	public bool FinishedPlaying {
		get { return (input.Eos); }
	}
	
	private Talnetec.Glue.IMusicOutput GetMusicOutput(string file) {
		Assembly asm;
		
		try {
			asm = Assembly.LoadFrom(file);
		} catch(Exception e) {
			Console.WriteLine("dll not found : "+file);
			throw e;
		}
		Type[] types = asm.GetTypes();
		Talnetec.Glue.IMusicOutput outObj = null;
		
		// If several types implement the interface, the last one instantiated is returned. If none
		// does, the result is null.
		foreach(Type t in types) {
			if(t.GetInterface("Talnetec.Glue.IMusicOutput")!=null) {
				outObj = (Talnetec.Glue.IMusicOutput)Activator.CreateInstance(t);
			}
		}
		return outObj;
	}
	
	public Music()
	{
		
		this.spectrum = new float[1024];

		input = new OggStream();
		Input = input;
		
		// If loading the DirectSound module throws, the null output module is loaded instead.
		try {
			output = GetMusicOutput("music/output/directsound.dll");
		} catch(Exception e) {
			Console.WriteLine("Couldn't load DirectSound device, sound will be disabled. "+e.StackTrace);
			output = GetMusicOutput("music/output/null.dll");
		}
		output.Volume = Talnetec.Glue.Configuration.Volume;
		output.Channels = 2;
		output.PullAudio = new Talnetec.Glue.PullAudio(input.Read);

		synchronizer = new Synchronizer();
		samples = Talnetec.Glue.Parser.EventChannels;
		
		synchronizer.Samples = Talnetec.Glue.Parser.EventChannels;
		
		fftBars = Talnetec.Glue.Parser.FftBar;
		
		for(int i = 0; i < 32; i++) {
			fftBars[i] = 1.0f;
		}
	}

	public void UpdateSamples() {
		
		// The FFT array is allocated once, on the first call, sized to the input buffer length.
		if(data==null){ data = new Exocortex.DSP.Complex[input.Buffer.Length]; }
		synchronizer.SetTime((float)(Pos.TotalSeconds));
		// FFT ;x
		for(int i = 0; i < data.Length; i++) {
			// Samples are read starting one past BufferPos and wrapping around. For example, with
			// length 1024 and BufferPos 1023, reading starts at index 0.
			data[i].Re = input.Buffer[(input.BufferPos + i + 1) % input.Buffer.Length];
            data[i].Im = 0;
		}
		
		Exocortex.DSP.Fourier.FFT(data, data.Length, Exocortex.DSP.FourierDirection.Forward);
		for (int i = 0; i < this.spectrum.Length; i++) {
            this.spectrum[i] = (float)Math.Sqrt(data[i].Im * data[i].Im + data[i].Re * data[i].Re);
			// Magnitudes of 1 or less become 0, and larger ones are compressed as ln(m)/4. For
			// example, m ≈ 54.6 (e^4) maps to 1.0.
			if (this.spectrum[i] > 1.0) {
				this.spectrum[i] = (float)Math.Log(this.spectrum[i])/4;
            } else {
                this.spectrum[i] = 0;
            }
        }
		
		for (int i = 0; i < 32; i++) {
			float top = 0;
			for (int j = xscale512[i]*2; j < xscale512[i+1]*2; j++)
			{
				// Only bins below half the FFT length feed the bars.
				if (j < data.Length/2)
					top = Math.Max(top, spectrum[j]);
			}
			// Exponential smoothing keeps 80% of the old bar and adds 20% of the new peak. For
			// example, an old value of 1.0 with a silent frame gives 0.8.
			fftBars[i] = ((float)fftBars[i])*.8f + top*.2f;
		}
	}
	
	public void Seek(float seconds) {
		
		// The seek is relative to the current position and is clamped so it never goes below zero.
		input.Position += seconds;
		if (input.Position < 0) {
			input.Position = 0;
		}
	}
	
	public TimeSpan Pos {
		// Seconds are converted to TimeSpan ticks at 10,000,000 per second.
		get { return new TimeSpan((long)(input.Position * 10000000)); }
	}
	
	public void Play(string fileName) {
		input.Load(fileName);
		// Load config file
		synchronizer.Load(Talnetec.Glue.Configuration.DataDir + "/synchronizer.xml");
		
		output.Pause = false;
		
		UpdateSamples();
	}
	
	public void Stop() {
		((IDisposable)output).Dispose();
	}
}
}
