using System;

internal sealed class CallbackForwarder : IMessageHandler
{
    protected Action<string>? Callback;

    public CallbackForwarder(Action<string> callback)
    {
        Callback = callback;
    }

    void IMessageHandler.HandleMessage(string message)
    {
        // A message arriving while no callback is set is dropped.
        if (Callback != null)
            Callback(message);
    }
}
