namespace SPCommon
{
	/// <summary>
	/// A text exchange with the configured server.
	/// </summary>
	public interface IWebSession
	{
		bool Connect();
		void Disconnect();
		bool Write(string i_message);
		bool Read(out string o_message);
		bool IsConnected();
		string GetLocalIP();
	}
}
