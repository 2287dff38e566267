/*
 * Holds up to 255 keyframe channels loaded from XML. On SetTime it writes each channel's
 * interpolated value into Samples, keyed by channel index. Load must run first, and empty slots
 * stay null and are skipped.
 */
using System;
using System.Xml;
using System.Collections;

namespace Talnetec.Glue
{
	public sealed class Synchronizer
	{
		public const int ChannelCount = 255;

		public Hashtable Samples = new Hashtable();

		private Channel[] TimeMatrix;

		public Synchronizer()
		{
			TimeMatrix = new Channel[ChannelCount];
		}

		public void Load( string filename )
		{
			XmlDocument doc = new XmlDocument();
			doc.Load( filename );
			foreach( XmlNode node in doc.SelectNodes("//Synchronizer/Channel") )
			{
				Channel c = new Channel();

				// The id attribute is the slot index, so it must lie between 0 and 254.
				int Index		= System.Convert.ToInt32( node.Attributes.GetNamedItem("id").InnerText );
				TimeMatrix[ Index ] = c;

				c.Type = (Channel.InterpolationType)(Enum.Parse(typeof(Channel.InterpolationType),  node.Attributes.GetNamedItem("type").InnerText ));

				foreach( XmlNode child in node.ChildNodes )
				{
					// Every keyframe gets value 1; only its time comes from the file.
					float v = 1;
					float t = System.Convert.ToSingle( child.Attributes.GetNamedItem("time").InnerText );
					string l = child.Attributes.GetNamedItem("label").InnerText;

					Channel.Keyframe k = new Channel.Keyframe(t,v);
					TimeMatrix[Index].SetKeyframe( k );
				}
			}
		}

		public void SetTime( float time )
		{
			for( int i = 0; i < TimeMatrix.Length; i++ )
			{
				if( TimeMatrix[i] != null )
				{
					Samples[i] = TimeMatrix[i].GetInterpolatedKeyframe( time );
				}
			}
		}
	}
}
