using System;
using System.Net.Sockets;
using System.Net.Security;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace SPCommon
{
	/// <summary>
	/// Client side of a TLS text exchange. Server, port and timeout come from settings unless a
	/// constructor overrides them.
	/// </summary>
	class SSLSession : IWebSession
	{
        private const int _default_port = 443;
        private const int _default_timeout = 10000; // 10 seconds timeout
        private const int _buffer_size = 2048;

        private string _server;
        private int _port;
        private int _timeout;

        private SslStream _sslStream;
        private TcpClient _tcpClient;

		public SSLSession()
		{
            initData();
		}
        public SSLSession(string server)
        {
            // Settings are loaded first so the arguments below take precedence over them.
            initData();
            _server = server;
        }

        public SSLSession(string server, int port)
        {
            initData();
            _server = server;
            _port = port;
        }

        ~SSLSession()
        {
            Disconnect();
        }

        public string LocalIP
        {
            get
            {
                // Empty string when no socket is open; otherwise the address of the local endpoint.
                if (_tcpClient != null && _tcpClient.Connected)
                {
                    var localEndPoint = (System.Net.IPEndPoint)_tcpClient.Client.LocalEndPoint;
                    return localEndPoint.Address.ToString();
                }
                else return "";
            }

        }

        public bool Connected
        {
            get
            {
                // A session counts as open only once Connect has built the TLS stream over a live
                // socket.
                if (_tcpClient != null && _tcpClient.Connected && _sslStream != null) return true;
                else return false;
            }
        }

        private void initData()
        {
            string s1 = Utility.GetSettingString("MideRel", "set", "s1", "");
            // An empty s1 setting falls back to the built-in host name.
            if (s1 != "")
                _server = s1;
            else _server = "www.server.example";
            _port = Utility.GetLMSettingInt("MideRel", "set", "Port", _default_port);
            _timeout = Utility.GetLMSettingInt("MideRel", "set", "SocketReadWriteTimeout", _default_timeout);
        }

        public bool Connect()
        {
            // Calling again while open keeps the existing session rather than opening a second
            // one.
            if (Connected) return true;
            try
            {
                _tcpClient = new TcpClient(_server, _port);
                _sslStream = new SslStream(_tcpClient.GetStream(), false,
                                           new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                // The certificate name is checked against this server name.
                _sslStream.AuthenticateAsClient(_server);
                // Timeouts are in milliseconds and are set after the handshake, so they govern
                // Read and Write. Zero or negative leaves both blocking.
                if (_sslStream.CanTimeout && _timeout > 0)
                {
                    _sslStream.WriteTimeout = _timeout;
                    _sslStream.ReadTimeout = _timeout;
                }
                else
                {
                    Logger.Log(Logger.Level.Info, "SSL Stream doesn't support timeout. Read/Write will be blocked");
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Normal, "Failed to create SSL Stream for "+_server+":"+_port.ToString()+" due to: " + ex.Message);
                // Releases whatever was opened before the failure so Connected reports false.
                Disconnect();
                return false;
            }
        }

        public void Disconnect()
        {
            if (_sslStream != null)
            {
                _sslStream.Close();
                _sslStream.Dispose();
                _sslStream = null;
            }
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }
        }

        public static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            // A name mismatch, chain error or missing certificate rejects the connection.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public bool Write(string i_message)
        {
            // Null or empty messages are refused before the connection is checked.
            if (String.IsNullOrEmpty(i_message))
            {
                Logger.Log(Logger.Level.Normal, "Message to send is empty");
                return false;
            }
            if (!Connected)
            {
                Logger.Log(Logger.Level.Normal, "SSL Sessioin is not established");
                return false;
            }

            try
            {
                byte[] messagetoserver = System.Text.Encoding.GetEncoding("KOI8-R").GetBytes(i_message);
                _sslStream.Write(messagetoserver);
                _sslStream.Flush();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Normal, "Writing failed due to exception: " + ex.Message);
                return false;
            }
        }

        public bool Read(out string o_message)
        {
            // The out value stays empty on every failure path.
            o_message = "";
            if (!Connected)
            {
                Logger.Log(Logger.Level.Normal, "SSL Sessioin is not established");
                return false;
            }
            try
            {
                byte[] data = new byte[_buffer_size];
                // Read
                StringBuilder messageData = new StringBuilder();
                int bytes = -1;
                do
                {
                    bytes = _sslStream.Read(data, 0, data.Length);
                    System.Text.Decoder decoder = System.Text.Encoding.GetEncoding(21866).GetDecoder();
                    char[] chars = new char[decoder.GetCharCount(data, 0, bytes)];
                    decoder.GetChars(data, 0, bytes, chars, 0);
                    messageData.Append(chars);
                } while (messageData.ToString().IndexOf("<EOF>") == -1 && bytes != 0);
                o_message = messageData.ToString();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Normal, "Reading failed due to exception: " + ex.Message);
                o_message = "";
                return false;
            }
        }

        public bool IsConnected()
        {
            return Connected;
        }

        public string GetLocalIP()
        {
            return LocalIP;
        }
    }
}
