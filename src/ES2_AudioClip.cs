/*
 * Saves an AudioClip for ES2 as a byte field count of 5, then its name, sample count, channel
 * count, frequency and sample array. Read takes the fields back in that order by position and
 * creates the clip only when it reaches the fifth, filling it from the stored array.
 */
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// Supports save/load for Unity AudioClips.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class ES2_AudioClip : ES2Type
{
    public ES2_AudioClip() : base(typeof(AudioClip))
    {
        key = 25;
    }

    public override void Write(object data, ES2Writer writer)
    {
        AudioClip clip = (AudioClip)data;
        writer.writer.Write((byte)5); // The number of variables we save

        // GetData fills samples for every channel interleaved, so the buffer needs samples *
        // channels floats.
        float[] buffer = new float[clip.samples * clip.channels];
        clip.GetData(buffer, 0);
        writer.writer.Write(clip.name);
        writer.writer.Write(clip.samples);
        writer.writer.Write(clip.channels);
        writer.writer.Write(clip.frequency);
        writer.Write<float>(buffer);
    }

    public override object Read(ES2Reader reader)
    {
        AudioClip clip = null;
        string name = "";
        int samples = 0;
        int channels = 0;
        int frequency = 0;
        // Read num vars
        int numVars = reader.reader.ReadByte();
        // Read vars
        for (int i = 0; i < numVars; i++)
        {
            // Fields are matched by position: a count below 5 returns null because the clip is
            // only created at the fifth, and a higher count hits default and returns early.
            switch (i)
            {
                default:
                    return clip;
                case 0:
                    name = reader.reader.ReadString();
                    break;
                case 1:
                    samples = reader.reader.ReadInt32();
                    break;
                case 2:
                    channels = reader.reader.ReadInt32();
                    break;
                case 3:
                    frequency = reader.reader.ReadInt32();
                    break;
                case 4:
                    // The last argument false creates a clip that is not streamed, which SetData
                    // then fills from the stored array.
                    clip = AudioClip.Create(name, samples, channels, frequency, false);
                    clip.SetData(reader.ReadArray<float>(new ES2_float()), 0);
                    break;
            }
        }
        return clip;
    }
}
