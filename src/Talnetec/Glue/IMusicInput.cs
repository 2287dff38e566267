/*
 * Contract for a music source: a file is loaded, then samples are read into a short array, while
 * mono, frequency, pause, position and end-of-stream state are exposed.
 */
using System;

namespace Talnetec.Glue {
	public interface IMusicInput {
		bool Mono {
			get;
			set;
		}

		float Frequency {
			get;
			set;
		}

		float[] Buffer {
		get;
	}

		int BufferPos {
		get;
	}

		bool EndOfStream {
		get;
		}

		bool Paused {
		get;
		set;
	}

		float Position {
		get;
		set;
		}

		void Load(string fileName);
		void Read(short[] buffer);
	}
}
