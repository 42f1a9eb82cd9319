// Stands in for the NTP time servers that NetworkTime asks (the pool the game names): a loopback UDP
// responder that answers each 48-byte request with this machine's clock as the transmit time.
using System;
using System.Net;
using System.Net.Sockets;

public static class NtpServer
{
	static UdpClient ms_oSocket;

	/// <summary>Starts the responder on 127.0.0.1 at a free port (if it isn't running) and returns "127.0.0.1:port".</summary>
	public static string Start()
	{
		if (ms_oSocket == null)
		{
			ms_oSocket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			ms_oSocket.BeginReceive(OnRequest, ms_oSocket);
		}
		return "127.0.0.1:" + ((IPEndPoint)ms_oSocket.Client.LocalEndPoint).Port;
	}

	static void OnRequest(IAsyncResult oAsync)
	{
		UdpClient oSocket = (UdpClient)oAsync.AsyncState;
		IPEndPoint oFrom = null;
		try
		{
			oSocket.EndReceive(oAsync, ref oFrom);
			oSocket.BeginReceive(OnRequest, oSocket);
		}
		catch (Exception)
		{
			return; // closed
		}

		byte[] aAnswer = new byte[48];
		aAnswer[0] = 0x1C; // no leap warning, version 3, server
		TimeSpan oSince1900 = DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		ulong nSeconds = (ulong)oSince1900.TotalSeconds;
		ulong nFraction = (ulong)((oSince1900.TotalSeconds - nSeconds) * 0x100000000L);
		for (int i = 0; i < 4; i++)
		{
			aAnswer[43 - i] = (byte)(nSeconds >> (8 * i));
			aAnswer[47 - i] = (byte)(nFraction >> (8 * i));
		}
		oSocket.Send(aAnswer, aAnswer.Length, oFrom);
	}
}
