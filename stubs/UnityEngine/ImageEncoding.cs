// Stand-in for UnityEngine.ImageConversion's Texture2D.EncodeToPNG/EncodeToJPG: the texture's pixels written through StbImageWriteSharp.
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
	public partial class Texture2D
	{
		public byte[] EncodeToPNG()
		{
			bool hasAlpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
			return Encode(hasAlpha ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue,
				(writer, data, components, stream) => writer.WritePng(data, m_Width, m_Height, components, stream));
		}

		// Unity's default JPG quality is 75.

		public byte[] EncodeToJPG(int quality)
		{
			return Encode(ColorComponents.RedGreenBlue,
				(writer, data, components, stream) => writer.WriteJpg(data, m_Width, m_Height, components, stream, Mathf.Clamp(quality, 1, 100)));
		}

		// Texture rows run bottom-up, image files top-down: the rows are flipped on the way out.
		byte[] Encode(ColorComponents components, System.Action<ImageWriter, byte[], ColorComponents, Stream> write)
		{
			int channels = components == ColorComponents.RedGreenBlueAlpha ? 4 : 3;
			var data = new byte[m_Width * m_Height * channels];
			int i = 0;
			for (int y = m_Height - 1; y >= 0; y--)
			{
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					data[i++] = c.r;
					data[i++] = c.g;
					data[i++] = c.b;
					if (channels == 4)
						data[i++] = c.a;
				}
			}
			using (var stream = new MemoryStream())
			{
				write(new ImageWriter(), data, components, stream);
				return stream.ToArray();
			}
		}
	}
}
