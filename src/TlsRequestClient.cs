/*
 * Sends a request body to a server over a raw TLS socket and returns part of the reply.
 * SendRequest chooses the host from shared AppContext state, an explicit argument or a custom
 * server. SendOverTls connects on port 443, authenticates, writes a templated request and uses
 * ReadResponse to collect the reply up to an end marker. The text between two markers is kept, and
 * SendRequest then passes it through FileUtilities.TrimFromLastOccurrence.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

internal sealed class TlsRequestClient
{
	private readonly int port = 443;

	private readonly int headerNumber = 13000;

	private string serverHost = string.Empty;

	public string SendRequest(string body, bool alternateMode, string host, string endpoint)
	{
		string text = string.Empty;
		if (AppContext.AppContext == null)
		{
			serverHost = StringTable.GetString(-489463915);
		}
		else
		{
			serverHost = AppContext.AppContext.ServerHost ?? StringTable.GetString(-489463915);
		}
		// An explicit host overrides the AppContext value. A non-blank custom server overrides
		// both, except in alternate mode or for one specific endpoint.
		if (!string.IsNullOrEmpty(host))
		{
			serverHost = host;
		}
		if (AppContext.AppContext != null && !alternateMode && endpoint != StringTable.GetString(-489464204) && !string.IsNullOrWhiteSpace(AppContext.AppContext.GetCustomServer()))
		{
			serverHost = AppContext.AppContext.GetCustomServer().Trim();
		}
		ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		// When every source left the host empty, it is resolved and stored back on AppContext so
		// later calls reuse it.
		if (string.IsNullOrEmpty(serverHost))
		{
			FileLogger.Log(StringTable.GetString(-489464198));
			AppContext.AppContext.ServerHost = AppContext.AppContext.ResolveServerHost();
			serverHost = AppContext.AppContext.ServerHost;
		}
		text = SendOverTls(serverHost, port, body, serverHost, headerNumber, alternateMode, endpoint);
		if (!string.IsNullOrEmpty(text))
		{
			text = FileUtilities.TrimFromLastOccurrence(text, StringTable.GetString(-489471341));
		}
		return text;
	}

	private string SendOverTls(string host, int hostPort, string body, string hostHeader, int headerValue, bool alternateMode, string endpoint)
	{
		TcpClient tcpClient = default(TcpClient);
		SslStream sslStream = default(SslStream);
		try
		{
			tcpClient = new TcpClient(host, hostPort);
			tcpClient.GetStream().ReadTimeout = 600000;
			NetworkStream stream = tcpClient.GetStream();
			// The validation callback is created once and cached in the holder's static field, so
			// all connections share one delegate. It accepts a certificate only when there are no
			// policy errors.
			sslStream = new SslStream(stream, leaveInnerStreamOpen: false, CertificateCallbackHolder.ValidationCallback ?? (CertificateCallbackHolder.ValidationCallback = AcceptAnyCertificate), null);
			sslStream.WriteTimeout = 10000;
			sslStream.ReadTimeout = 600000;
			try
			{
				sslStream.AuthenticateAsClient(serverHost);
			}
			catch (AuthenticationException ex)
			{
				FileLogger.Log(StringTable.GetString(-489464229) + ex.Message);
				if (ex.InnerException != null)
				{
					FileLogger.Log(StringTable.GetString(-489464281) + ex.InnerException.Message);
				}
				FileLogger.Log(StringTable.GetString(-489464293));
				tcpClient.Close();
				return StringTable.GetString(-489464122);
			}
			// The template is filled with the host header, the fixed 13000 value, the body's
			// character count and the body, in that order.
			string text = string.Format(StringTable.GetString(-489464116), hostHeader, headerValue, body.Length, body);
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			sslStream.Write(bytes, 0, bytes.Length);
			sslStream.Flush();
			string text2 = ReadResponse(sslStream);
			tcpClient.Close();
			string result = StringTable.GetString(-489467561);
			if (alternateMode)
			{
				result = StringTable.GetString(-489467577);
			}
			// Keeps the text after the first mode-specific start marker and before the first end
			// marker. If the start marker is absent, the index 1 access throws and the catch below
			// returns null.
			return text2.Split(new string[1] { result }, StringSplitOptions.None)[1].Split(new string[1] { StringTable.GetString(-489467597) }, StringSplitOptions.None)[0];
		}
		catch (Exception ex4)
		{
			FileLogger.LogMessage(StringTable.GetString(-489467609) + endpoint, AppContext.AppContext?.IsDetailedLogging() == true, false);
			FileLogger.Log(StringTable.GetString(-489467641) + endpoint + StringTable.GetString(-489467396) + ex4.Message);
			FileLogger.LogMessage(StringTable.GetString(-489467422) + ex4, AppContext.AppContext?.IsDetailedLogging() == true, false);
			FileLogger.LogMessage(StringTable.GetString(-489467429) + ex4.StackTrace, AppContext.AppContext?.IsDetailedLogging() == true, false);
			return null;
		}
	}

	public static bool AcceptAnyCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		if (sslPolicyErrors == SslPolicyErrors.None)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads in 16 KB chunks and stops once the accumulated text contains the end marker or a read
	/// returns zero. Read errors are logged, and whatever arrived so far is returned.
	/// </summary>
	private static string ReadResponse(SslStream stream)
	{
		byte[] buffer = new byte[16384];
		StringBuilder stringBuilder = new StringBuilder();
		int num = 0;
		try
		{
			while (true)
			{
				num = stream.Read(buffer, 0, buffer.Length);
				stringBuilder.Append(Encoding.UTF8.GetString(buffer, 0, num));
				if (stringBuilder.ToString().Contains(StringTable.GetString(-489467597)) || num <= 0)
				{
					break;
				}
			}
		}
		catch (IOException ex)
		{
			FileLogger.Log(StringTable.GetString(-489467459) + ex.Message);
		}
		catch (Exception ex2)
		{
			FileLogger.Log(StringTable.GetString(-489467520) + ex2.Message);
		}
		return stringBuilder.ToString();
	}

	private static class CertificateCallbackHolder
	{
		public static RemoteCertificateValidationCallback ValidationCallback;
	}
}
