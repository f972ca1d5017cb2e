using System;

internal sealed class CallbackForwarder : IListener
{
    protected Action<string> handler;

    public CallbackForwarder(Action<string> onEvent)
    {
        handler = onEvent;
    }

    /// <summary>
    /// With a null handler, incoming events are dropped.
    /// </summary>
    void IListener.__n7696cb7dae78e3e7e62b5af4(string msg)
    {
        if (handler != null)
        {
            handler(msg);
        }
    }
}
