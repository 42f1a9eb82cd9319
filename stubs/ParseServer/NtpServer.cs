// Stands in for the time server (NTP) that NetworkTime asks: a loopback UDP responder on port 123 that answers
// each 48-byte request with this machine's clock as the transmit time. The port is shared (every responder tells the same time).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public static class NtpServer
{
	static UdpClient ms_oSocket;

	// starts the responder (if it isn't running) and returns its address, for NTP_SERVER
	public static string Start()
	{
		IPAddress oAddress = IPAddress.Loopback;
		if (ms_oSocket != null)
		{
			return oAddress.ToString();
		}
		ms_oSocket = new UdpClient();
		ms_oSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		try
		{
			ms_oSocket.Client.Bind(new IPEndPoint(oAddress, 123));
		}
		catch (SocketException)
		{
			// the port is the system's only: no time server here, as when offline
			return oAddress.ToString();
		}
		UdpClient oSocket = ms_oSocket;
		Task.Run(async () =>
		{
			while (true)
			{
				UdpReceiveResult oRequest;
				try
				{
					oRequest = await oSocket.ReceiveAsync();
				}
				catch (Exception)
				{
					return;
				}
				byte[] aAnswer = new byte[48];
				aAnswer[0] = 0x1C;
				double dSeconds = (DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
				ulong nInt = (ulong)dSeconds, nFract = (ulong)((dSeconds - nInt) * 0x100000000L);
				for (int i = 0; i < 4; i++)
				{
					aAnswer[43 - i] = (byte)(nInt >> (8 * i));
					aAnswer[47 - i] = (byte)(nFract >> (8 * i));
				}
				await oSocket.SendAsync(aAnswer, aAnswer.Length, oRequest.RemoteEndPoint);
			}
		});
		return oAddress.ToString();
	}
}
