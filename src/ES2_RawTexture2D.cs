/*
 * Saves a Texture2D as a field count of 6, then width, height, format and the length-prefixed raw
 * pixel bytes, followed by filter mode, aniso level, wrap mode and mip-map bias. Read resizes the
 * texture and loads the pixels in one step, then applies the four settings in the order they were
 * written.
 */
using System;
using UnityEngine;

/// <summary>
/// ES2 type for fast saving/loading of Texture2D objects.
/// </summary>
public sealed class ES2_RawTexture2D : ES2Type
{
    public ES2_RawTexture2D() : base(typeof(Texture2D))
    {
        key = 17;
    }

    public override void Write(object data, ES2Writer writer)
    {
        Texture2D sprite = (Texture2D)data;
        writer.writer.Write((byte)6);

        // The size and format come first, so Read can shape the texture to fit the raw data.
        writer.writer.Write(sprite.width);
        writer.writer.Write(sprite.height);
        writer.writer.Write((int)sprite.format);
        byte[] bytes = sprite.GetRawTextureData();
        // The length prefix tells Read how many raw bytes to take.
        writer.writer.Write(bytes.Length);
        writer.writer.Write(bytes);

        writer.writer.Write((int)sprite.filterMode);
        writer.writer.Write(sprite.anisoLevel);
        writer.writer.Write((int)sprite.wrapMode);
        writer.writer.Write(sprite.mipMapBias);
    }

    public override object Read(ES2Reader reader)
    {
        // A 0 by 0 texture is created here and then sized and filled by the overload below.
        Texture2D sprite = new Texture2D(0, 0);
        Read(reader, sprite);
        return sprite;
    }

    public override void Read(ES2Reader reader, System.Object obj)
    {
        Texture2D sprite = (Texture2D)obj;
        // Read num vars
        int numVars = reader.reader.ReadByte();
        // Read vars
        for (int i = 0; i < numVars; i++)
        {
            // Write stores 6 as the count, but size, format and pixels are all read in case 0, so
            // the last iteration hits default and returns after mipMapBias.
            switch (i)
            {
                default:
                    {
                        return;
                    }
                case 0:
                    {
                        // C# evaluates arguments left to right, so width, height and format are
                        // read in the order Write stored them; the false argument turns mipmaps
                        // off.
                        sprite.Resize(reader.reader.ReadInt32(), reader.reader.ReadInt32(), (TextureFormat)reader.reader.ReadInt32(), false);
                        sprite.LoadRawTextureData(reader.reader.ReadBytes(reader.reader.ReadInt32()));
                        // Apply uploads the loaded pixels so the texture shows them.
                        sprite.Apply();
                        break;
                    }
                case 1:
                    {
                        sprite.filterMode = (FilterMode)reader.reader.ReadInt32();
                        break;
                    }
                case 2:
                    {
                        sprite.anisoLevel = reader.reader.ReadInt32();
                        break;
                    }
                case 3:
                    {
                        sprite.wrapMode = (TextureWrapMode)reader.reader.ReadInt32();
                        break;
                    }
                case 4:
                    {
                        sprite.mipMapBias = reader.reader.ReadSingle();
                        break;
                    }
            }
        }
    }
}
