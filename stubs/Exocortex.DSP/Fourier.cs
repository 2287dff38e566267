// Stand-in for the Exocortex.DSP library (no registry serves it): the complex type and the
// in-place FFT that Music and the Fft effect call, handed to MathNet.Numerics.
using MathNet.Numerics.IntegralTransforms;

namespace Exocortex.DSP
{
	public struct Complex
	{
		public float Re;
		public float Im;
	}

	public enum FourierDirection
	{
		Forward = 1,
		Backward = -1
	}

	public static class Fourier
	{
		/// <summary>
		/// Transforms the first length values of data in place, unscaled.
		/// </summary>
		public static void FFT(Complex[] data, int length, FourierDirection direction)
		{
			System.Numerics.Complex[] work = new System.Numerics.Complex[length];
			for(int i = 0; i < length; i++) work[i] = new System.Numerics.Complex(data[i].Re, data[i].Im);

			if(direction == FourierDirection.Forward) MathNet.Numerics.IntegralTransforms.Fourier.Forward(work, FourierOptions.NoScaling);
			else                                      MathNet.Numerics.IntegralTransforms.Fourier.Inverse(work, FourierOptions.NoScaling);

			for(int i = 0; i < length; i++)
			{
				data[i].Re = (float)work[i].Real;
				data[i].Im = (float)work[i].Imaginary;
			}
		}
	}
}
