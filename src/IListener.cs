/// <summary>
/// Receives the messages that ListenerRegistry broadcasts.
/// </summary>
internal interface IListener
{
    void OnMessage(string message);
}
