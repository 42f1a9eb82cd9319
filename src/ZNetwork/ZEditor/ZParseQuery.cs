using System;
using System.Collections;

/// <summary>
/// A query on one Parse class: where constraints, order and limit, run as GET classes/{name}.
/// </summary>
public class ZParseQuery
{
	private string m_sClassName;
	private Hashtable m_oWhere = new Hashtable();
	private string m_sOrder;

	public int Limit { get; set; }

	public ZParseQuery(string sClassName)
	{
		m_sClassName = sClassName;
	}

	public void WhereEqualTo(string sKey, object oValue)
	{
		m_oWhere[sKey] = EncodeValue(oValue);
	}

	public void WhereExists(string sKey, bool bExists)
	{
		GetConstraints(sKey)["$exists"] = bExists;
	}

	public void WhereGreaterThan(string sKey, object oValue)
	{
		GetConstraints(sKey)["$gt"] = EncodeValue(oValue);
	}

	public void OrderByDescending(string sKey)
	{
		m_sOrder = "-" + sKey;
	}

	public ZParseOperation RunAsync(float fTimeout = 0.0f)
	{
		ZParseOperation oOperation = new ZParseOperation();
		oOperation.Timeout = fTimeout;
		oOperation.Method = "GET";
		oOperation.PartialURL = "classes/" + m_sClassName;

		oOperation.AddParam("where", ZMiniJSON.Encode(m_oWhere, false));
		if (m_sOrder != null)
		{
			oOperation.AddParam("order", m_sOrder);
		}
		if (Limit > 0)
		{
			oOperation.AddParam("limit", Limit.ToString());
		}

		ZParse.AddOperation(oOperation);

		oOperation.Start();

		return oOperation;
	}

	private Hashtable GetConstraints(string sKey)
	{
		Hashtable oConstraints = m_oWhere[sKey] as Hashtable;
		if (oConstraints == null)
		{
			oConstraints = new Hashtable();
			m_oWhere[sKey] = oConstraints;
		}
		return oConstraints;
	}

	private static object EncodeValue(object oValue)
	{
		if (oValue is DateTime)
		{
			DateTime oDate = ((DateTime)oValue).ToUniversalTime();
			return new Hashtable { { "__type", "Date" }, { "iso", oDate.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture) } };
		}
		return oValue;
	}
}
