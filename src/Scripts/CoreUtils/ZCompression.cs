using System.IO;
using System.IO.Compression;

public static class ZCompression
{
	// gzip or zlib data -> the bytes it holds; null if it is neither
	public static byte[] Decompress(byte[] aData, int nLength)
	{
		try
		{
			using (MemoryStream oInput = new MemoryStream(aData, 0, nLength))
			using (Stream oUnzip = (nLength > 1 && aData[0] == 0x1f && aData[1] == 0x8b) ? new GZipStream(oInput, CompressionMode.Decompress) : new ZLibStream(oInput, CompressionMode.Decompress))
			using (MemoryStream oOutput = new MemoryStream())
			{
				oUnzip.CopyTo(oOutput);
				return oOutput.ToArray();
			}
		}
		catch (InvalidDataException)
		{
			return null;
		}
	}
}
