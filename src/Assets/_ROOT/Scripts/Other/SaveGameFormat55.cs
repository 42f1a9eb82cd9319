using System.Collections;
using System.Text;

// The first save format: the values as one JSON object (the old PlayerPrefs.txt files).
public class SaveGameFormat55 : SaveGame
{
	public static void Setup()
	{
		Register(new SaveGameFormat55());
	}

	public override int version { get { return 55; } }

	protected override bool Owns(byte[] pData)
	{
		return pData.Length > 0 && pData[0] == (byte)'{';
	}

	protected override byte[] Write(Hashtable oData)
	{
		return Encoding.UTF8.GetBytes(ZMiniJSON.Encode(oData, false));
	}

	protected override Hashtable Read(byte[] pData)
	{
		Hashtable oJSON = ZMiniJSON.Decode(Encoding.UTF8.GetString(pData), ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as Hashtable;
		if (oJSON == null)
		{
			return null;
		}

		// JSON numbers come back as doubles: whole ones were ints, the rest floats
		Hashtable oData = new Hashtable();
		foreach (DictionaryEntry oEntry in oJSON)
		{
			object oValue = oEntry.Value;
			if (oValue is double)
			{
				double dValue = (double)oValue;
				oValue = (dValue == System.Math.Floor(dValue)) ? (object)(int)dValue : (object)(float)dValue;
			}
			oData[oEntry.Key] = oValue;
		}
		return oData;
	}
}
