using System.Security.Cryptography;
using System.Text;

public static class StringUtils
{
	// the first nMaxLength characters (null stays null)
	public static string Truncate(string s, int nMaxLength)
	{
		return (s == null || s.Length <= nMaxLength) ? s : s.Substring(0, nMaxLength);
	}

	// lower-case hex MD5 of the UTF-8 text
	public static string Md5Sum(string s)
	{
		byte[] aHash = MD5.HashData(Encoding.UTF8.GetBytes(s ?? string.Empty));
		StringBuilder sb = new StringBuilder(aHash.Length * 2);
		foreach (byte b in aHash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	// appends s escaped for use inside a JSON string
	public static StringBuilder JSONCleanAppend(StringBuilder sb, string s)
	{
		foreach (char c in s)
		{
			switch (c)
			{
				case '"':	sb.Append("\\\""); break;
				case '\\':	sb.Append("\\\\"); break;
				case '\n':	sb.Append("\\n"); break;
				case '\r':	sb.Append("\\r"); break;
				case '\t':	sb.Append("\\t"); break;
				default:
					if (c < ' ')
					{
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					}
					else
					{
						sb.Append(c);
					}
					break;
			}
		}
		return sb;
	}
}
