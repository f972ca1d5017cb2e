/// <summary>
/// Holds a connection limit, a server version and an enabled flag as plain mutable values, with no
/// validation, so the limit may be zero or negative.
/// </summary>
internal sealed class ServerInfo
{
	private int maxConnections;

	private System.Version serverVersion;

	private bool isEnabled;

	public int GetMaxConnections()
	{
		return maxConnections;
	}

	public void SetMaxConnections(int value)
	{
		maxConnections = value;
	}

	public System.Version ServerVersion
	{
		get
		{
			return serverVersion;
		}
		set
		{
			serverVersion = value;
		}
	}

	public bool GetIsEnabled()
	{
		return isEnabled;
	}

	public void SetIsEnabled(bool value)
	{
		isEnabled = value;
	}
}
