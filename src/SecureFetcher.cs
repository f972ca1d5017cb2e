using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

internal sealed class SecureFetcher
{
    private const int MailPort = 443;

    /// <summary>
    /// Sent inside the request text, not used as a socket timeout; those are set in Send.
    /// </summary>
    private const int MailTimeout = 13000;

    private string? mailServer = string.Empty;

    public SecureFetcher()
    {
    }

    public string? Fetch(string to, bool messageIsJson, string? customMailServerSetting, string? mailSubject)
    {
        var returnValue = string.Empty;
        // The server comes from settings, else the resource default; a non-empty
        // customMailServerSetting replaces either.
        this.mailServer = AppContext.Current2 == null
            ? ResourceStrings.GetString(-489463915)
            : AppContext.Current2.MailServer ?? ResourceStrings.GetString(-489463915);

        if (!string.IsNullOrEmpty(customMailServerSetting)) // If a custom mail server value is passed in, always use that value.
        {
            this.mailServer = customMailServerSetting;
        }

        // For non-JSON messages with any other subject, the send-through address overrides even
        // customMailServerSetting.
        if (AppContext.Current2 != null)
        {
            if (messageIsJson == false &&
                mailSubject != ResourceStrings.GetString(-489464204) &&
                !string.IsNullOrWhiteSpace(AppContext.Current2.GetExtraFilter()))
            {
                this.mailServer = AppContext.Current2.GetExtraFilter().Trim();
            }
        }

        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        /* Send Encrypted Mail */
        if (string.IsNullOrEmpty(this.mailServer))

        {
            Logger.Log("mailServer empty, so using Default");
            AppContext.Current2.MailServer = AppContext.Current2.GetDefaultMailServer();
            this.mailServer = AppContext.Current2.MailServer;
        }

        // The server name is both the connection host and the TLS target name used for certificate
        // name checks.
        returnValue = Send(this.mailServer, MailPort, to, this.mailServer,
            MailTimeout, messageIsJson, mailSubject);
        if (!string.IsNullOrEmpty(returnValue))
        {
            returnValue = FileUtilities.RemoveSuffix(returnValue, ResourceStrings.GetString(-489471341));
        }

        return returnValue;
    }

    private string? Send(string host, int port, string to, string from, int timeOut, bool messageIsJson,
        string? mailSubject)

    {
        TcpClient? client = null;
        SslStream? sslStream = null;

        string? result;

        try
        {
            client = new TcpClient(host, port);
            client.GetStream().ReadTimeout = 600000;
            var networkStream = client.GetStream();
#pragma warning disable CA1416
            sslStream = new SslStream(networkStream, false,
                new RemoteCertificateValidationCallback(AcceptAnyCertificate), null);

            // Reads may block up to 600000 ms (10 minutes); writes give up after 10 s.
            sslStream.WriteTimeout = 10000;
            sslStream.ReadTimeout = 600000;

            try
            {
                sslStream.AuthenticateAsClient(from);
            }
            catch (AuthenticationException e)
            {
                Logger.Log("AuthenticationException: " + e.Message);
                if (e.InnerException != null)
                    Logger.Log("Inner exception: " + e.InnerException.Message);

                Logger.Log("Authentication failed - closing the connection.");
                client.Close();
                // Returns a resource string rather than null, so a handshake failure still reaches
                // Fetch as a non-empty reply.
                return ResourceStrings.GetString(-489464122);
            }

            var message = string.Format(
                ResourceStrings.GetString(-489464116),
                from, timeOut, to.Length, to);

            var messageBytes = Encoding.UTF8.GetBytes(message);

            sslStream.Write(messageBytes, 0, messageBytes.Length);
            sslStream.Flush();

            var serverMessage = ReadMessage(sslStream);
#pragma warning restore CA1416
            client.Close();

            var modifier = "<<BODY>>";
            if (messageIsJson)
            {
                modifier = "{";
            }

            // Takes the text between the marker and "<</BODY>>"; if the marker is missing, index 1
            // throws and the catch returns null.
            result = serverMessage.Split(new[] { modifier }, StringSplitOptions.None)[1].Split(new[] { "<</BODY>>" }, StringSplitOptions.None)[0];
        }
        catch (Exception e)
        {
            Logger.Log("There was an error when sending the mail message " + mailSubject);
            Logger.Log(ResourceStrings.GetString(-489467641) + mailSubject + ResourceStrings.GetString(-489467396) + e.Message);
            Logger.Log(ResourceStrings.GetString(-489467422) + e);
            Logger.Log("Stack trace: " + e.StackTrace);
            result = null;
        }

        return result;
    }

    public static bool AcceptAnyCertificate(object sender, X509Certificate certificate, X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        // Accepts only when no policy errors were reported; any chain or name error makes the
        // handshake throw AuthenticationException.
        if (sslPolicyErrors == SslPolicyErrors.None)
            return true; // No errors, trust the certificate.

        // Reject all other errors.
        return false;
    }


    /// <summary>
    /// Reads until "&lt;&lt;/BODY&gt;&gt;" appears in the text so far or the stream ends; read
    /// errors are logged and the partial text is returned.
    /// </summary>
    private static string ReadMessage(SslStream sslStream)
    {
        var buffer = new byte[16384];
        var returnValue = new StringBuilder();
        var bytes = 0;
        try
        {
            do
            {
                bytes = sslStream.Read(buffer, 0, buffer.Length);
                returnValue.Append(Encoding.UTF8.GetString(buffer, 0, bytes));
                // Check for EOF or an empty message.
                if (returnValue.ToString().Contains("<</BODY>>")) break;
            } while (bytes > 0);
        }
        catch (IOException e)
        {
            Logger.Log(ResourceStrings.GetString(-489467459) + e.Message);
        }
        catch (Exception e)
        {
            Logger.Log("MailClient.ReadMessage general exception: " + e.Message);
        }


        return returnValue.ToString();
    }
}
