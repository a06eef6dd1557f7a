using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 of a string's UTF-8 bytes, as lower-case hex.
/// </summary>
public static class MD5Hash
{
	public static string Hash(string input)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
