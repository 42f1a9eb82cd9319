using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

// The save file's formats. Each SaveGameFormatNN registers itself at startup; the newest one writes
// the file, and a file is read by the format that owns it (55 is text, later ones start with their number).
public abstract class SaveGame
{
    private static List<SaveGame> ms_oFormats = new List<SaveGame>();
    private static List<string[]> ms_oErrors = new List<string[]>();

    private enum EValueType : byte
    {
        String,
        Int,
        Float,
        Bool,
        Bytes,
    }

    public abstract int version { get; }

    protected abstract byte[] Write(Hashtable oData);

    // the file's values, or null when the file is damaged
    protected abstract Hashtable Read(byte[] pData);

    protected virtual bool Owns(byte[] pData)
    {
        return pData.Length >= 4 && ReadVersion(pData) == version;
    }

    protected static void Register(SaveGame oFormat)
    {
        lock (ms_oFormats)
        {
            ms_oFormats.RemoveAll(oOld => oOld.version == oFormat.version);
            ms_oFormats.Add(oFormat);
            ms_oFormats.Sort((a, b) => a.version.CompareTo(b.version));
        }
    }

    public static byte[] Serialize(Hashtable oData)
    {
        lock (ms_oFormats)
        {
            return ms_oFormats[ms_oFormats.Count - 1].Write(oData);
        }
    }

    // fills oData from the file; returns the error, or null
    public static string Deserialize(Hashtable oData, byte[] pData)
    {
        lock (ms_oFormats)
        {
            foreach (SaveGame oFormat in ms_oFormats)
            {
                if (oFormat.Owns(pData))
                {
                    Hashtable oRead = oFormat.Read(pData);
                    if (oRead == null)
                    {
                        return "Damaged save file, format " + oFormat.version;
                    }

                    foreach (DictionaryEntry oEntry in oRead)
                    {
                        oData[oEntry.Key] = oEntry.Value;
                    }
                    return null;
                }
            }
        }
        return "Unknown save file format";
    }

    // called from the save thread too: the errors are sent from the main thread by Process
    public static void AnaltyicsError(string sAction, string sError)
    {
        lock (ms_oErrors)
        {
            ms_oErrors.Add(new string[] { sAction, sError ?? string.Empty });
        }
    }

    public static void Process()
    {
        lock (ms_oErrors)
        {
            foreach (string[] aError in ms_oErrors)
            {
                Analytics.SysOps("SaveGame", aError[0], "Error", new SOList { { "error", aError[1] } });
            }
            ms_oErrors.Clear();
        }
    }

    #region Binary table (formats 57 and later)
    protected static byte[] WriteVersion(int nVersion, byte[] pBody)
    {
        byte[] pVersion = BitConverter.GetBytes(nVersion);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(pVersion);
        }

        byte[] pData = new byte[pVersion.Length + pBody.Length];
        Array.Copy(pVersion, pData, pVersion.Length);
        Array.Copy(pBody, 0, pData, pVersion.Length, pBody.Length);
        return pData;
    }

    protected static int ReadVersion(byte[] pData)
    {
        return (pData[0] << 24) | (pData[1] << 16) | (pData[2] << 8) | pData[3];
    }

    protected static byte[] WriteTable(Hashtable oData)
    {
        MemoryStream oStream = new MemoryStream();
        BinaryWriter oWriter = new BinaryWriter(oStream, Encoding.UTF8);
        oWriter.Write(oData.Count);
        foreach (DictionaryEntry oEntry in oData)
        {
            oWriter.Write((string)oEntry.Key);
            object oValue = oEntry.Value;
            if (oValue is int)
            {
                oWriter.Write((byte)EValueType.Int);
                oWriter.Write((int)oValue);
            }
            else if (oValue is float)
            {
                oWriter.Write((byte)EValueType.Float);
                oWriter.Write((float)oValue);
            }
            else if (oValue is bool)
            {
                oWriter.Write((byte)EValueType.Bool);
                oWriter.Write((bool)oValue);
            }
            else if (oValue is byte[])
            {
                oWriter.Write((byte)EValueType.Bytes);
                oWriter.Write(((byte[])oValue).Length);
                oWriter.Write((byte[])oValue);
            }
            else
            {
                oWriter.Write((byte)EValueType.String);
                oWriter.Write(oValue == null ? string.Empty : oValue.ToString());
            }
        }
        oWriter.Flush();
        return oStream.ToArray();
    }

    protected static Hashtable ReadTable(byte[] pData, int nOffset, int nCount)
    {
        try
        {
            BinaryReader oReader = new BinaryReader(new MemoryStream(pData, nOffset, nCount), Encoding.UTF8);
            Hashtable oData = new Hashtable();
            int nEntries = oReader.ReadInt32();
            for (int i = 0; i < nEntries; ++i)
            {
                string sKey = oReader.ReadString();
                switch ((EValueType)oReader.ReadByte())
                {
                    case EValueType.Int:    oData[sKey] = oReader.ReadInt32(); break;
                    case EValueType.Float:  oData[sKey] = oReader.ReadSingle(); break;
                    case EValueType.Bool:   oData[sKey] = oReader.ReadBoolean(); break;
                    case EValueType.Bytes:  oData[sKey] = oReader.ReadBytes(oReader.ReadInt32()); break;
                    case EValueType.String: oData[sKey] = oReader.ReadString(); break;
                    default: return null;
                }
            }
            return oData;
        }
        catch (Exception)
        {
            return null;
        }
    }
    #endregion
}
