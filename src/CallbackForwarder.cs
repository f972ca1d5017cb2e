/*
 * Forwards each IListener message to the callback given at construction; a null callback drops
 * messages.
 */
using System;

internal sealed class CallbackForwarder : IListener
{
    protected Action<string> handler;

    public CallbackForwarder(Action<string> onEvent)
    {
        handler = onEvent;
    }

    void IListener.OnMessage(string msg)
    {
        if (handler != null)
        {
            handler(msg);
        }
    }
}
