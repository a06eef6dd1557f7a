// Stand-in for the Unity engine: Texture2D (pixels kept; LoadImage reads the size of a PNG or JPEG).
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color[] m_Pixels;
		public TextureFormat format;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			this.format = format;
			m_Pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
				return Color.clear;
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return m_Pixels[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
				m_Pixels[y * m_Width + x] = color;
		}

		/// <summary>
		/// Does nothing here, whereas Unity uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		/// <summary>
		/// Only the size is read from the data and every pixel becomes white, unlike Unity, which
		/// decodes the image's real colours.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h))
				return false;
			m_Width = w;
			m_Height = h;
			m_Pixels = new Color[w * h];
			for (int i = 0; i < m_Pixels.Length; i++)
				m_Pixels[i] = Color.white;
			return true;
		}

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24)
				return false;
			if (d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}
}
