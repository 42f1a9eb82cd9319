// Stands in for the Nanigans attribution server (mobile.php): a loopback HTTP listener that records each
// event URL it is sent and answers OK.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

public static class NanigansServer
{
	static HttpListener ms_oListener;
	static string ms_sUrl;
	static readonly List<string> ms_oEvents = new List<string>();

	/// <summary>The event requests received (path and query), in order.</summary>
	public static List<string> Events
	{
		get { lock (ms_oEvents) { return new List<string>(ms_oEvents); } }
	}

	/// <summary>Starts the listener on 127.0.0.1 at a free port (if it isn't running) and returns its URL.</summary>
	public static string Start()
	{
		if (ms_oListener == null)
		{
			TcpListener oProbe = new TcpListener(IPAddress.Loopback, 0);
			oProbe.Start();
			ms_sUrl = "http://127.0.0.1:" + ((IPEndPoint)oProbe.LocalEndpoint).Port + "/";
			oProbe.Stop();
			ms_oListener = ParseServer.Listen(ms_sUrl, OnContext);
		}
		return ms_sUrl;
	}

	static void OnContext(HttpListenerContext oContext)
	{
		lock (ms_oEvents)
		{
			ms_oEvents.Add(oContext.Request.Url.PathAndQuery);
		}
		Console.WriteLine("nanigans: " + oContext.Request.Url.PathAndQuery);
		oContext.Response.StatusCode = 200;
		oContext.Response.Close(new byte[] { (byte)'O', (byte)'K' }, false);
	}
}
