using System;
using System.Collections;

// The current save format: the version, then the binary values encrypted and hashed with the game's save key.
public class SaveGameFormat58 : SaveGame
{
	private byte[] m_aKey;
	private byte[] m_aIV;

	public static void Setup(byte[] aKey, byte[] aIV)
	{
		SaveGameFormat58 oFormat = new SaveGameFormat58();
		oFormat.m_aKey = aKey;
		oFormat.m_aIV = aIV;
		Register(oFormat);
	}

	public override int version { get { return 58; } }

	protected override byte[] Write(Hashtable oData)
	{
		return WriteVersion(version, ZCrypto.EncryptAndHash(WriteTable(oData), m_aKey, m_aIV));
	}

	protected override Hashtable Read(byte[] pData)
	{
		byte[] pBody = new byte[pData.Length - 4];
		Array.Copy(pData, 4, pBody, 0, pBody.Length);
		byte[] pTable = ZCrypto.HashAndDecrypt(pBody, m_aKey, m_aIV);
		return pTable == null ? null : ReadTable(pTable, 0, pTable.Length);
	}
}
