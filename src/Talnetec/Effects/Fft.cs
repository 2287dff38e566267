/*
 * Draws an audio visualizer overlay with OpenGL when toggled on by the 'f' key. Each Draw unrolls
 * the music input ring buffer into a complex array and plots it as an oscilloscope in the top half
 * of the screen. It then runs a forward FFT in place on that same array and draws 32 log-scaled
 * band bars with slowly falling peak markers, plus the raw spectrum line, in the bottom half.
 */
using System;
using System.Drawing.Imaging;
using Tao.OpenGl;
using Exocortex.DSP;
using Talnetec.Video;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Fft : Effect
	{
		/* public members */

		[Parameter]
		public Parser lengthX = new Parser("1");
		
		[Parameter]
		public Parser lengthY = new Parser("1");

		[Parameter]
		public Texture texture;

		[Parameter]
		public float timer;

		/* private member */

		float[] spectrum     = new float[1024];
		/// <summary>
		/// Per-bin held maxima; each one sinks by 0.0005 per frame unless a new value beats it.
		/// </summary>
		float[] spectrumPeak = new float[1024];

		private bool enable;

		Complex[] data = new Complex[Music.Input.Buffer.Length];
		
		int[] xscale256 = new int[] {0, 1, 2, 3, 5, 7, 10, 14,  20,  28,  40,  54,  74,   101,   137,   187,   255};
		/// <summary>
		/// These 33 edges define 32 bands; Draw doubles each edge, so band 6 covers spectrum bins
		/// 12 to 15 and the last band covers bins 884 to 1021.
		/// </summary>
		int[] xscale512 = new int[] {0, 1, 2, 3, 4, 5, 6,  8, 10, 12, 14, 17, 20, 24, 28, 34, 40, 48, 56, 68, 80, 94, 108, 120, 148, 175, 201, 236, 274, 324, 374, 442, 511};

		float[] band = new float[32];
		float[] bandmax = new float[32];


		/* Overridden member functions */

		public override void Initialize()
		{
			// enable starts false, so nothing is drawn until 'f' is pressed.
			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler(this.KeyEventHandler);
		}

		public void KeyEventHandler(object sender, KeyBoard.KeyEventArgs e)
		{
			switch(e.Key)
			{
				case 'f' : enable = !enable; break;
			}
		}

		public override object Draw()
		{
			if (!enable) return null;

			Gl.glDisable(Gl.GL_BLEND);

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// The y range is flipped, so y=0 is the top and y=1 the bottom, with a 0.1 margin on
			// every side.
			Gl.glOrtho(-(20) / 200.0f, 1 + (20) / 200.0f, 1 + (20) / 200.0f, -(20) / 200.0f, -1, 1);

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();

			Gl.glBegin (Gl.GL_LINE_STRIP);
			Gl.glColor3f (1f, 1f, 1f);

			Gl.glVertex2d (0    , 0.49);
			Gl.glVertex2d (0    , 0);
			Gl.glVertex2d (1    , 0);
			Gl.glVertex2d (1    , 0.49);
			
			Gl.glVertex2d (0    , 0.49);
			Gl.glVertex2d (0    , 0.51);

			Gl.glVertex2d (1    , 0.51);
			Gl.glVertex2d (1    , 1);			
			
			Gl.glVertex2d (0    , 1);			
			Gl.glVertex2d (0    , 0.51);
			
			Gl.glEnd ();

			for	(int j = 0; j < Music.Input.Buffer.Length; j++)
			{
				// Starting one past BufferPos and wrapping with modulo lays the ring buffer out as
				// one continuous run.
				data[j].Re = Music.Input.Buffer[(Music.Input.BufferPos + j + 1) % Music.Input.Buffer.Length];
				data[j].Im = 0;
			}
			
			// oscilloscope 
			Gl.glBegin (Gl.GL_LINE_STRIP);
			Gl.glColor3f (0f, 1f, 0);
			for	(int j = 0; j < data.Length; j++)
			{
				// This centers the trace at y=0.25, so samples in -1..1 fill the 0..0.5 top box.
				Gl.glVertex2d ((double)j / data.Length, 0.25 + data[j].Re * 0.25);
			}

			Gl.glEnd ();

			// spectrum analyzer
			Fourier.FFT (data, data.Length, FourierDirection.Forward);
			// Reads data[0..1023], so the input buffer must hold at least 1024 samples.
			for	(int j = 0;j < spectrum.Length; j++)
			{ 
				spectrum[j] = (float)(data[j].Im * data[j].Im + data[j].Re * data[j].Re);					
				spectrum[j]=(float)Math.Sqrt(spectrum[j]);

				// Magnitudes up to 1 become 0; otherwise ln/4, so a magnitude of about 54.6 (e^4)
				// gives 1.0.
				if (spectrum[j] > 1f) spectrum[j] = (float)(Math.Log(spectrum[j])/4);
				else spectrum[j] = 0;
				if (spectrum[j] > spectrumPeak[j]) spectrumPeak[j] = spectrum[j];
				else spectrumPeak[j]-=0.0005f;
			}

			for (int i= 0; i < band.Length; i++)
			{
				float max = 0.0f;
				for (int x= xscale512[i] << 1; x < xscale512[i + 1] << 1; x++)
					max = Math.Max(max, spectrum[x]);

				band[i] = max;
					
				if (band[i] > bandmax[i])
					bandmax[i] = band[i];
				else
					bandmax[i] -= 0.001f;
			}
			Gl.glBegin (Gl.GL_QUADS);

			for (int i = 0; i < band.Length; i++)
			{
				 Gl.glColor3f (0.5f, 0.0f, 0.5f);
				 double x = (double)i / band.Length;
				 // A band value of 1.0 raises the bar a quarter of the screen above the bottom
				 // edge.
				 double height = (1.0 - (band[i] * 0.25));
				 // 0.02 is narrower than the 1/32 step, which leaves gaps between bars.
				 double bandsize = 0.02;

				 Gl.glVertex2d (x, 1.0);
				 Gl.glVertex2d (x + bandsize, 1.0);
				 Gl.glVertex2d (x + bandsize, height);
			     Gl.glVertex2d (x, height);
				 
				 Gl.glColor3f (0.5f, 0.5f, 0.5f);
				 height = (1.0 - (bandmax[i] * 0.25));
				 double sep = 0.005;
				 Gl.glVertex2d (x, height + sep);
				 Gl.glVertex2d (x + bandsize, height + sep);
				 Gl.glVertex2d (x + bandsize, height);
			     Gl.glVertex2d (x, height);
			}
			
			Gl.glEnd ();

			Gl.glBegin (Gl.GL_LINE_STRIP);
			Gl.glColor3f (0.0f, 0.0f, 1.0f);

			for (int i = 0; i < spectrum.Length; i++)
			{
				 Gl.glVertex2d ((double)i / spectrum.Length, (1.0 - spectrum[i] * 0.25));
			}
			
			Gl.glEnd ();


			// The pops must match the earlier pushes, or each frame would leave an extra matrix on
			// both stacks.
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);

			return 0;
		}
	}
}
