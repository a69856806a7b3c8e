using UnityEngine;
using System.ComponentModel;

/// <summary>  
/// This class inherits the ES2Type class to enable serializing Unity's AudioClip class.  
/// </summary>  
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class ES2_AudioClip : ES2Type
{
	public ES2_AudioClip() : base(typeof(AudioClip)) 
	{
		key = 25;      
	}
	/// <summary>
	/// Layout: a property count of 5, then name, samples, channels, frequency and the sample array.
	/// Read takes the fields back by position, so both methods must change together.
	/// </summary>
	public override void Write(object data, ES2Writer writer)
	{	
		AudioClip audioClip = (AudioClip)data;

		// Write total property count
		writer.writer.Write((byte)5);

		// GetData fills interleaved samples for every channel, so the buffer needs samples times
		// channels floats; 44100 stereo samples take 88200.
		float[] d = new float[audioClip.samples * audioClip.channels];
    	audioClip.GetData(d, 0);

		// Write properties
		// name
		writer.writer.Write(audioClip.name);
		// samples
		writer.writer.Write(audioClip.samples);
		// channels
		writer.writer.Write(audioClip.channels);
		// frequency
		writer.writer.Write(audioClip.frequency);
		// data
		writer.Write<float>(d);
	}
	/// <summary>
	/// Fields are read by position up to the stored count. A count below 5 returns null because the
	/// clip is only built at the data field. A count above 5 stops at the sixth field and leaves it
	/// unread.
	/// </summary>
	public override object Read(ES2Reader reader)
	{   
		AudioClip val = null;
		// Create variables to hold object properties.
		string name = string.Empty;
		int samples = 0;
		int channels = 0;
		int frequency = 0;

		// Get total property count
		int totalPropertyCount = reader.reader.ReadByte();
	    
		// Read properties
		for(int i=0; i<totalPropertyCount; ++i)
		{
			switch(i)
			{
				// name
				case 0:
					name = reader.reader.ReadString();
					break;
				// samples
				case 1:
					samples = reader.reader.ReadInt32();
					break;
				// channels
				case 2:
					channels = reader.reader.ReadInt32();
					break;
				// frequency
				case 3:
					frequency = reader.reader.ReadInt32();
					break;
				// data
				case 4:
					// Create needs the values from cases 0 to 3, so the data field must come after
					// them in the stream.
					val = AudioClip.Create(name, samples, channels, frequency, false);
					float[] data = reader.ReadArray<float>(new ES2_float());
					val.SetData(data, 0);
					break;
				default:
					return val;
			}
		}
		return val;
	}
}
