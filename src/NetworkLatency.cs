/*
 * Estimates the round-trip latency to a host, in milliseconds, as the median of the successful
 * ping replies. An empty host, a non-positive count, an unresolvable host, zero successful replies
 * or an exception outside the ping loop each give 5000 as a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public static class NetworkLatency
{
    public static double MeasureLatency(string host, int count)
    {
        double result;
        IPAddress target;
        if (string.IsNullOrWhiteSpace(host) || (count <= 0))
        {
            return 5000;
        }
        try
        {
            List<long> times;
            Ping ping;
            int attempt;
            PingReply reply;
            int middle;
            IPAddress parsed;
            IPAddress resolved;
            if (!IPAddress.TryParse(host, out parsed))
            {
                // Host names resolve with IPv4 preferred. IPv6 is tried only when no IPv4 address
                // exists, and that repeats the DNS lookup.
                resolved = Dns.GetHostEntry(host).AddressList.FirstOrDefault<IPAddress>(address => address.AddressFamily == AddressFamily.InterNetwork);
                if (resolved == null)
                {
                    resolved = Dns.GetHostEntry(host).AddressList.FirstOrDefault<IPAddress>(address => address.AddressFamily == AddressFamily.InterNetworkV6);
                }
            }
            else
            {
                resolved = parsed;
            }
            target = resolved;
            if (target == null)
            {
                result = 5000;
                return result;
            }
            ping = new Ping();
            try
            {
                times = new List<long>();
                for (attempt = 0; attempt < count; attempt++)
                {
                    try
                    {
                        // Each attempt waits up to 1000 ms. Failed replies and exceptions are
                        // skipped, so the remaining attempts still run.
                        reply = ping.Send(target, 1000);
                        if ((reply != null) && (reply.Status == IPStatus.Success))
                        {
                            times.Add(reply.RoundtripTime);
                        }
                    }
                    catch
                    {
                    }
                }
                if (times.Count == 0)
                {
                    result = 5000;
                }
                else
                {
                    times.Sort();
                    middle = times.Count / 2;
                    // The median is taken from the sorted times. For 10, 20, 30, 40 the middle
                    // index is 2, giving (20+30)/2 = 25. For 10, 20, 30 the middle index is 1,
                    // giving 20.
                    result = (times.Count % 2) == 0 ? (times[middle - 1] + times[middle]) / 2d : times[middle];
                }
            }
            finally
            {
                if (ping != null)
                {
                    ping.Dispose();
                }
            }
        }
        catch
        {
            result = 5000;
        }
        return result;
    }
}
