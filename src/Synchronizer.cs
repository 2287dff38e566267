/*
 * Reads keyframe times per channel from an XML file into a fixed 255-slot array indexed by channel
 * id. SetTime then samples every loaded channel at one time and writes each result into the shared
 * Samples table, keyed by slot index. Load must run before SetTime produces anything, because
 * slots without a channel stay null and are skipped.
 */
using System.Xml;
using System.Collections;
using Talnetec.Glue;
public sealed class Synchronizer {
	public const int ChannelCount = 255;

	private Channel[] TimeMatrix;

	public Hashtable Samples;

	public Synchronizer() {
		TimeMatrix = new Channel[Synchronizer.ChannelCount];
		Samples = new Hashtable();
	}
	
	public void Load(string filename) {
		XmlDocument doc = new XmlDocument();		
		doc.XmlResolver = null;
		doc.Load(filename);
		
        foreach(XmlNode e in doc.SelectNodes("//Synchronizer/Channel")) {
			Channel channel = new Channel();
			int channelId = System.Convert.ToInt32(e.Attributes.GetNamedItem("id").InnerText);

			// The id attribute indexes the array directly, so it must lie in 0..254, and a
			// repeated id replaces the earlier channel.
			TimeMatrix[channelId] = channel; 
			channel.Type = (Channel.InterpolationType)
            System.Enum.Parse(typeof(Channel.InterpolationType),e.Attributes.GetNamedItem("type").InnerText);
		    
            foreach(XmlNode childNode in e.ChildNodes){

					// Every keyframe gets the value 1.0, and only the time attribute varies
					// between keyframes.
					float value = 1.0f;
					float time     = System.Convert.ToSingle(
                        childNode.Attributes.GetNamedItem("time").InnerText);
					string label    = childNode.Attributes.GetNamedItem(
                        "label").InnerText;
			
					Channel.Keyframe keyframe = new Channel.Keyframe(time, value);
					TimeMatrix[channelId].SetKeyframe(keyframe);
            }
        }
	
	}
	
    public void SetTime(float time) {

        for(int i=0;i<TimeMatrix.Length;i++){
            if(TimeMatrix[i]==null)
                continue;
            Samples[i] = TimeMatrix[i].GetInterpolatedKeyframe(time);

		}
    }


}
