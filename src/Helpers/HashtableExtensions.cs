using System;
using System.Collections;
using System.Globalization;

// Reads typed values out of decoded JSON tables (Hashtable, Dictionary): numbers come as double, int or string.
public static class HashtableExtensions
{
	public static TValue ExtractValue<TValue>(this IDictionary oTable, object oKey, TValue oDefault)
	{
		TValue oValue;
		return TryExtractValue(oTable, oKey, out oValue) ? oValue : oDefault;
	}

	public static TValue ExtractValue<TCollection, TValue>(this TCollection oTable, object oKey, TValue oDefault) where TCollection : IDictionary
	{
		TValue oValue;
		return TryExtractValue(oTable, oKey, out oValue) ? oValue : oDefault;
	}

	public static bool TryExtractValue<TCollection, TValue>(this TCollection oTable, object oKey, out TValue oValue) where TCollection : IDictionary
	{
		oValue = default(TValue);
		object o = (oTable != null && oTable.Contains(oKey)) ? oTable[oKey] : null;
		if (o is TValue)
		{
			oValue = (TValue)o;
			return true;
		}

		if (o is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
		{
			try
			{
				oValue = (TValue)Convert.ChangeType(o, typeof(TValue), CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
			}
		}
		return false;
	}
}
