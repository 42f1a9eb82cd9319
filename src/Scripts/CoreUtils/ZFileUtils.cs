using System;
using System.IO;

// File operations that answer null on success and the error text on failure.
public static class ZFileUtils
{
	public static string CreatePath(string sDirectory)
	{
		return Try(() => Directory.CreateDirectory(sDirectory));
	}

	public static string SaveFile(string sFileName, byte[] aData)
	{
		return Try(() => File.WriteAllBytes(sFileName, aData));
	}

	public static string ReadFileBytes(string sFileName, out byte[] aData)
	{
		byte[] aRead = null;
		string sError = Try(() => aRead = File.ReadAllBytes(sFileName));
		aData = aRead;
		return sError;
	}

	public static string DeleteFile(string sFileName)
	{
		return Try(() => File.Delete(sFileName));
	}

	public static string RenameFile(string sFrom, string sTo)
	{
		return Try(() => File.Move(sFrom, sTo));
	}

	public static string GetLastWriteTime(string sFileName, out DateTime oTime)
	{
		oTime = DateTime.MinValue;
		if (!File.Exists(sFileName))
		{
			return "File not found: " + sFileName;
		}
		oTime = File.GetLastWriteTimeUtc(sFileName);
		return null;
	}

	// deletes everything inside the folder, keeps the folder
	public static string ClearFolder(string sDirectory)
	{
		return Try(() =>
		{
			DirectoryInfo oDir = new DirectoryInfo(sDirectory);
			foreach (FileInfo oFile in oDir.GetFiles())
			{
				oFile.Delete();
			}
			foreach (DirectoryInfo oSub in oDir.GetDirectories())
			{
				oSub.Delete(true);
			}
		});
	}

	public static bool IsDiskFull(string sError)
	{
		return sError != null && (sError.Contains("No space left on device") || sError.Contains("not enough space on the disk"));
	}

	static string Try(Action fnAction)
	{
		try
		{
			fnAction();
			return null;
		}
		catch (Exception e)
		{
			return e.Message;
		}
	}
}
