using System;
using Facebook.Unity;

/// <summary>
/// Facebook helpers: the date format the user data keeps dates in, picture URLs and result checks.
/// The Graph address is a setting (FACEBOOK_GRAPH_URL), on this machine unless set.
/// </summary>
public static class FBUtil
{
	public static string GetDateFormat()
	{
		return "yyyy'-'MM'-'dd'T'HH':'mm':'ss";
	}

	public static string GetGraphURL()
	{
		return (System.Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_URL") ?? "http://127.0.0.1/").TrimEnd('/') + "/";
	}

	public static string GetPictureURL(string sFacebookID, int nWidth, int nHeight, string sType, bool bRedirect)
	{
		string sGraphURL = System.Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_URL") ?? "http://127.0.0.1/";

		string sURL = sGraphURL.TrimEnd('/') + "/" + sFacebookID + "/picture?width=" + nWidth + "&height=" + nHeight;
		if (sType != null)
		{
			sURL += "&type=" + sType;
		}
		if (!bRedirect)
		{
			sURL += "&redirect=false";
		}
		return sURL;
	}

	public static bool isError(IResult result)
	{
		return result == null || !string.IsNullOrEmpty(result.Error);
	}

	public static string getDisplayString(IResult result)
	{
		if (result == null)
		{
			return "No result";
		}
		return isError(result) ? result.Error : result.RawResult;
	}
}
