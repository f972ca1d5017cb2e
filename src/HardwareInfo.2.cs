/*
 * Reads processor, board, memory, BIOS and video details through WMI queries and checks installed
 * memory size through registry keys under HKEY_LOCAL_MACHINE. Five static searchers are built
 * once, and each getter runs its searcher's query again on every call. The string getters return
 * one property of the first object found, and GetTotalMemoryGb sums a property over all objects.
 * Getters catch any exception, log the message with a prefix and return an empty string, so
 * callers never see a failure. HasSufficientMemory needs no searcher and swallows errors per
 * registry entry instead of logging them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;

/// <summary>
/// Reads hardware information of the machine.
/// </summary>
public static class HardwareInfo
{
    /// <summary>
    /// All five searchers pass the same first argument as the scope, and only their query strings
    /// differ; they are created when the class is first used.
    /// </summary>
    private static readonly ManagementObjectSearcher ProcessorSearcher =
        new ManagementObjectSearcher(StringTable.GetString(-489509178), StringTable.GetString(-489509193));

    private static readonly ManagementObjectSearcher BoardSearcher =
        new ManagementObjectSearcher(StringTable.GetString(-489509178), StringTable.GetString(-489509229));

    private static readonly ManagementObjectSearcher MemorySearcher =
        new ManagementObjectSearcher(StringTable.GetString(-489509178), StringTable.GetString(-489512577));

    private static readonly ManagementObjectSearcher BiosSearcher =
        new ManagementObjectSearcher(StringTable.GetString(-489509178), StringTable.GetString(-489512636));

    private static readonly ManagementObjectSearcher VideoSearcher =
        new ManagementObjectSearcher(StringTable.GetString(-489509178), StringTable.GetString(-489512662));

    /// <summary>
    /// Retrieves the processor name.
    /// </summary>
    /// <returns>The processor name, or an empty string.</returns>
    public static string GetCpuName()
    {
        try
        {
            // Get() runs the query each time; only the first result is read, because the loop
            // returns on its first pass.
            foreach (ManagementObject item in ProcessorSearcher.Get())
            {
                // A missing or null property makes ToString throw, and the catch below turns that
                // into an empty string.
                string result = item[StringTable.GetString(-489512464)].ToString();
                return result;
            }

            // Reached only when the query returns no objects.
            return string.Empty;
        }
        catch (Exception e)
        {
            // The message prefix differs per getter, so the log shows which lookup failed.
            FileLogger.Log(StringTable.GetString(-489512465) + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the processor manufacturer.
    /// </summary>
    /// <returns>The processor manufacturer, or an empty string.</returns>
    public static string GetCpuManufacturer()
    {
        try
        {
            foreach (ManagementObject item in ProcessorSearcher.Get())
            {
                string result = item[StringTable.GetString(-489512504)].ToString();
                return result;
            }

            return string.Empty;
        }
        catch (Exception e)
        {
            FileLogger.Log(StringTable.GetString(-489512518) + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the board product.
    /// </summary>
    /// <returns>The board product, or an empty string.</returns>
    public static string GetBoardProduct()
    {
        try
        {
            foreach (ManagementObject item in BoardSearcher.Get())
            {
                // The same property key is read here and in GetVideoName.
                string result = item[StringTable.GetString(-489472200)].ToString();
                return result;
            }

            return string.Empty;
        }
        catch (Exception e)
        {
            FileLogger.Log(StringTable.GetString(-489512548) + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the total memory in gigabytes.
    /// </summary>
    /// <returns>The total memory as text, or an empty string.</returns>
    public static string GetTotalMemoryGb()
    {
        try
        {
            // Accumulates across every object the query returns, unlike the other getters, which
            // stop at the first.
            ulong num = 0uL;

            foreach (ManagementObject item in MemorySearcher.Get())
            {
                // The unboxing cast succeeds only if the property value is a boxed ulong; any
                // other type throws and is logged as a failure.
                num += (ulong)item[StringTable.GetString(-489512834)];
            }

            // Integer division truncates: two objects of 8589934592 give 17179869184, which
            // becomes 16, while 8589934591 gives 7. With no objects the sum stays 0, and the
            // result is "0" plus the suffix.
            var result = $"{num / 1024 / 1024 / 1024}{StringTable.GetString(-489512863)}";
            return result;
        }
        catch (Exception e)
        {
            FileLogger.Log(StringTable.GetString(-489512874) + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the BIOS version.
    /// </summary>
    /// <returns>The BIOS version, or an empty string.</returns>
    public static string GetBiosVersion()
    {
        try
        {
            foreach (ManagementObject item in BiosSearcher.Get())
            {
                string result = item[StringTable.GetString(-489479982)].ToString();
                return result;
            }

            return string.Empty;
        }
        catch (Exception e)
        {
            FileLogger.Log(StringTable.GetString(-489512888) + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the video controller name.
    /// </summary>
    /// <returns>The video controller name, or an empty string.</returns>
    public static string GetVideoName()
    {
        try
        {
            foreach (ManagementObject item in VideoSearcher.Get())
            {
                string result = item[StringTable.GetString(-489472200)].ToString();
                return result;
            }

            return string.Empty;
        }
        catch (Exception e)
        {
            FileLogger.Log(StringTable.GetString(-489512934) + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks the memory sizes read from the registry.
    /// </summary>
    /// <returns>True if no size was found or the largest size rounds to at least 16 GB.</returns>
    public static bool HasSufficientMemory()
    {
        // Both the key path and the architecture string to match come from the string table.
        string registryPath = StringTable.GetString(-489512708);
        string processorArchitecture = StringTable.GetString(-489512763);
        var memorySizes = new List<double>();
        using (var topSubKey = Registry.LocalMachine.OpenSubKey(registryPath))
        {
            // A missing top key leaves the list empty, which makes the method return true.
            if (topSubKey != null)
            {
                var subKeyNames = topSubKey.GetSubKeyNames();

                foreach (var subKeyName in subKeyNames)
                {
                    using (var subKey = topSubKey.OpenSubKey(subKeyName))
                    {
                        if (subKey != null)
                        {
                            var architectureValue = subKey.GetValue(StringTable.GetString(-489512777));
                            // Only subkeys whose architecture value equals the expected string
                            // have their children scanned.
                            if (architectureValue != null && architectureValue.ToString() == processorArchitecture)
                            {
                                var subSubKeyNames = subKey.GetSubKeyNames();
                                foreach (var subSubKeyName in subSubKeyNames)
                                {
                                    try
                                    {
                                        // Reaching the subkey with this name stops the scan of
                                        // that parent's remaining children; sizes found earlier
                                        // are kept.
                                        if (subSubKeyName == StringTable.GetString(-489512773))
                                        {
                                            break;
                                        }

                                        using (var subSubKey = subKey.OpenSubKey(subSubKeyName))
                                        {
                                            if (subSubKey != null)
                                            {
                                                subSubKey.GetValue(StringTable.GetString(-489512792));
                                                var memorySizeValue = subSubKey.GetValue(StringTable.GetString(-489512080));
                                                if (memorySizeValue != null)
                                                {
                                                    // The (long) cast needs a boxed long; other value
                                                    // types throw, and the empty catch skips that entry.
                                                    // For example, 17179869184 bytes gives 16.0.
                                                    var memorySizeGB = Convert.ToInt64((long)memorySizeValue) / (1024.0 * 1024.0 * 1024.0);
                                                    memorySizes.Add(memorySizeGB);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Uses the largest single size, not a sum. Math.Round rounds halves to even, so 15.5
        // becomes 16 and passes, while 14.5 becomes 14 and fails.
        return memorySizes.Count <= 0 || Math.Round(memorySizes.Max()) >= 16;
    }
}
