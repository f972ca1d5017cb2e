/*
 * Process-wide handler set: Register adds a handler once even if repeated, and NotifyAll passes
 * each message to every registered handler.
 */
using System.Collections.Generic;

internal static class ListenerHub
{
    private static HashSet<IMessageHandler> handlers = new HashSet<IMessageHandler>();

    public static void Register(IMessageHandler handler)
    {
        handlers.Add(handler);
    }

    public static void NotifyAll(string message)
    {
        foreach (var handler in handlers)
        {
            handler.HandleMessage(message);
        }
    }
}
