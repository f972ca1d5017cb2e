/// <summary>
/// One entry of the external tools list (ConfigStore): the agent's name, whether it is enabled,
/// its auth token (the tool's start path) and its server address.
/// </summary>
public class ReportSettings
{
    private string agentName = string.Empty;

    private bool isEnabled;

    private string authToken = string.Empty;

    private string serverAddress = string.Empty;

    public string GetAgentName()
    {
        return agentName;
    }

    public void SetAgentName(string value)
    {
        agentName = value ?? string.Empty;
    }

    public bool GetIsEnabled()
    {
        return isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        isEnabled = value;
    }

    public string GetAuthToken()
    {
        return authToken;
    }

    public void SetAuthToken(string value)
    {
        authToken = value ?? string.Empty;
    }

    public void SetServerAddress(string value)
    {
        serverAddress = value ?? string.Empty;
    }
}
