using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Hides a text in the lowest bit of each colour channel (R, G, B; alpha is left alone so RGB
/// covers work) of an image. The first 32 bits hold the byte length of the UTF-8 text, most
/// significant bit first, then the text's bits follow in pixel order.
/// </summary>
public static class Steganography
{
    private const int c_HeaderBits = 32;

    public static Texture2D Encode(Texture2D cover, string text)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        Color32[] pixels = cover.GetPixels32();

        int bitCount = c_HeaderBits + data.Length * 8;
        if (bitCount > pixels.Length * 3)
            throw new ArgumentException("The text does not fit into a " + cover.width + "x" + cover.height + " image.");

        for (int bit = 0; bit < bitCount; bit++)
        {
            int value;
            if (bit < c_HeaderBits)
                value = (data.Length >> (c_HeaderBits - 1 - bit)) & 1;
            else
            {
                int dataBit = bit - c_HeaderBits;
                value = (data[dataBit / 8] >> (7 - dataBit % 8)) & 1;
            }
            setBit(ref pixels[bit / 3], bit % 3, value);
        }

        var result = new Texture2D(cover.width, cover.height, TextureFormat.ARGB32, false, true);
        result.SetPixels32(pixels);
        result.Apply();
        return result;
    }

    public static string Decode(Texture2D image)
    {
        Color32[] pixels = image.GetPixels32();

        int length = 0;
        for (int bit = 0; bit < c_HeaderBits; bit++)
            length = (length << 1) | getBit(pixels[bit / 3], bit % 3);

        if (length < 0 || c_HeaderBits + (long)length * 8 > pixels.Length * 3L)
            throw new FormatException("The image holds no level data.");

        byte[] data = new byte[length];
        for (int i = 0; i < length * 8; i++)
        {
            int bit = c_HeaderBits + i;
            data[i / 8] = (byte)((data[i / 8] << 1) | getBit(pixels[bit / 3], bit % 3));
        }
        return Encoding.UTF8.GetString(data);
    }

    private static int getBit(Color32 pixel, int channel)
    {
        switch (channel)
        {
            case 0: return pixel.r & 1;
            case 1: return pixel.g & 1;
            default: return pixel.b & 1;
        }
    }

    private static void setBit(ref Color32 pixel, int channel, int value)
    {
        switch (channel)
        {
            case 0: pixel.r = (byte)((pixel.r & 0xFE) | value); break;
            case 1: pixel.g = (byte)((pixel.g & 0xFE) | value); break;
            default: pixel.b = (byte)((pixel.b & 0xFE) | value); break;
        }
    }
}
