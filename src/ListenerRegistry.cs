/*
 * Keeps a static set of listeners and forwards each broadcast message to every registered
 * listener. The set ignores duplicate registrations.
 */
using System;
using System.Collections.Generic;

internal static class ListenerRegistry {
	private static HashSet<IListener> listeners=new HashSet<IListener>();

	public static void Register(IListener listener) {
		listeners.Add(listener);
	}

	public static void Broadcast(String message) {
		foreach (IListener listener in listeners) {
			listener.OnMessage(message);
		}
	}
}
