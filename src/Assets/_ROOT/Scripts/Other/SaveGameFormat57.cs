using System;
using System.Collections;

// The binary save format: the version, the typed values, and a CRC of the values to catch damaged files.
public class SaveGameFormat57 : SaveGame
{
	public static void Setup()
	{
		Register(new SaveGameFormat57());
	}

	public override int version { get { return 57; } }

	protected override byte[] Write(Hashtable oData)
	{
		byte[] pTable = WriteTable(oData);
		byte[] pBody = new byte[pTable.Length + 4];
		Array.Copy(pTable, pBody, pTable.Length);
		BitConverter.GetBytes(ZCRC32.ComputeHash(pTable)).CopyTo(pBody, pTable.Length);
		return WriteVersion(version, pBody);
	}

	protected override Hashtable Read(byte[] pData)
	{
		int nTableLength = pData.Length - 8;
		if (nTableLength < 0)
		{
			return null;
		}

		byte[] pTable = new byte[nTableLength];
		Array.Copy(pData, 4, pTable, 0, nTableLength);
		if (ZCRC32.ComputeHash(pTable) != BitConverter.ToInt32(pData, 4 + nTableLength))
		{
			return null;
		}
		return ReadTable(pTable, 0, nTableLength);
	}
}
