/*
 * Resolves a host string to one IP address and pings it a given number of times. It returns the
 * median round-trip time in milliseconds of the successful replies, or 5000.0 for blank input, a
 * non-positive count, failed resolution, no successful reply, or any exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;

/// <summary>
/// Shared utility for DNS resolution + ICMP ping (median RTT).
/// </summary>
public static class NetworkLatency
{
    public static double MeasureLatency(string address, int count)
    {
        if (string.IsNullOrWhiteSpace(address) || count <= 0)
            return 5000.0;

        try
        {
            IPAddress? hostIp = null;
            if (IPAddress.TryParse(address, out var parsed))
            {
                hostIp = parsed;
            }
            else
            {
                var entry = Dns.GetHostEntry(address);
                // Uses the first IPv4 address and falls back to the first IPv6 one; it is null
                // when the lookup returns neither.
                hostIp = entry.AddressList.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                      ?? entry.AddressList.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);
            }

            if (hostIp is null)
                return 5000.0;

            using var ping = new Ping();
            var samples = new List<long>();

            for (int i = 0; i < count; i++)
            {
                try
                {
                    // Each send waits at most 1000 ms; timeouts and other non-success statuses are
                    // left out of the samples.
                    var reply = ping.Send(hostIp, 1000);
                    if (reply is not null && reply.Status == IPStatus.Success)
                        samples.Add(reply.RoundtripTime);
                }
                catch { /* skip failed pings */ }
            }

            if (samples.Count == 0) return 5000.0;

            samples.Sort();
            // Example: samples 10,20,30,40 give mid 2 and (20+30)/2 = 25.0; samples 10,20,30 give
            // 20.0.
            int mid = samples.Count / 2;
            return samples.Count % 2 == 0
                ? (samples[mid - 1] + samples[mid]) / 2.0
                : (double)samples[mid];
        }
        catch
        {
            return 5000.0;
        }
    }
}
