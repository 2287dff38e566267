/*
 * Contracts for a disposable audio output that pulls short samples through a PullAudio callback,
 * with volume, pause and channel settings, plus a generic data source.
 */
using System;

namespace Talnetec.Glue {
	public delegate void PullAudio(short[] buffer);

	public interface IMusicOutput : IDisposable {
        int Volume {get;set;}
        bool Pause {get;set;}
		PullAudio PullAudio {
			get;
			set;
		}
		int Channels {
			get;
			set;
		}
	}

	interface IOutput<T> {
		T GetData(T unused);
	}
}
