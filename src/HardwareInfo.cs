/*
 * Reads hardware details through WMI queries and the Windows registry and returns each as a string
 * or a flag. Five static searchers share one scope string and are built once, when the class is
 * first used. Most getters return one property of the first query result as text. The memory
 * getter instead sums a numeric property over all results. Every getter logs the exception message
 * and returns an empty string when anything throws. CheckGpuMemoryLimit works apart from the
 * searchers: it walks registry subkeys whose name value matches a fixed string, collects byte
 * sizes as gigabytes and compares the largest with 16.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

public static class HardwareInfo
{
    /// <summary>
    /// The searchers are static readonly, so each call reruns the same query through Get(). No
    /// method has to set them up first, and nothing here disposes them.
    /// </summary>
    private static readonly System.Management.ManagementObjectSearcher processorSearcher = new System.Management.ManagementObjectSearcher(ResourceStrings.GetString(-489509178), ResourceStrings.GetString(-489509193));
    private static readonly System.Management.ManagementObjectSearcher boardSearcher = new System.Management.ManagementObjectSearcher(ResourceStrings.GetString(-489509178), ResourceStrings.GetString(-489509229));
    private static readonly System.Management.ManagementObjectSearcher memorySearcher = new System.Management.ManagementObjectSearcher(ResourceStrings.GetString(-489509178), ResourceStrings.GetString(-489512577));
    private static readonly System.Management.ManagementObjectSearcher videoControllerSearcher = new System.Management.ManagementObjectSearcher(ResourceStrings.GetString(-489509178), ResourceStrings.GetString(-489512636));
    private static readonly System.Management.ManagementObjectSearcher biosSearcher = new System.Management.ManagementObjectSearcher(ResourceStrings.GetString(-489509178), ResourceStrings.GetString(-489512662));

    /// <summary>
    /// Retrieves the processor ID from the system.
    /// </summary>
    /// <returns>The ID of the processor.</returns>
    public static string GetProcessorId()
    {
        // Only the first query result is read, because the loop returns inside its body. An empty
        // result set falls through to string.Empty. A null property value makes ToString throw,
        // and the catch turns that into an empty string after logging.
        try
        {
            foreach (System.Management.ManagementObject managementObject in processorSearcher.Get())
            {
                string gpu = managementObject[ResourceStrings.GetString(-489512464)].ToString();
                return gpu;
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            // The log line is a fixed prefix followed by the exception message. Callers only get
            // the empty string, so they cannot tell a failure from an empty result.
            Logger.Log(ResourceStrings.GetString(-489512465) + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the name of the CPU.
    /// </summary>
    /// <returns>The name of the CPU if it is not null or empty, otherwise an empty string.</returns>
    public static string GetProcessorName()
    {
        try
        {
            // This uses the same searcher and first-result pattern as GetProcessorId, so the query
            // runs again instead of sharing that method's results.
            foreach (System.Management.ManagementObject managementObject in processorSearcher.Get())
            {
                string cpu = managementObject[ResourceStrings.GetString(-489512504)].ToString();
                return cpu;
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489512518) + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the serial number of the motherboard.
    /// </summary>
    /// <returns>The serial number of the motherboard.</returns>
    public static string GetBoardSerialNumber()
    {
        try
        {
            // This uses the first-result pattern over the board searcher, with a null value or an
            // error giving an empty string.
            foreach (System.Management.ManagementObject managementObject in boardSearcher.Get())
            {
                string motherboard = managementObject[ResourceStrings.GetString(-489472200)].ToString();
                return motherboard;
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489512548) + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the amount of RAM (Random Access Memory) installed on the system.
    /// </summary>
    /// <returns>The amount of RAM in gigabytes as a string.</returns>
    public static string GetTotalMemoryGb()
    {
        try
        {
            // Every result's value is added. For example, two results of 8589934592 bytes each sum
            // to 17179869184, and three divisions by 1024 turn that into 16, which is followed by
            // the suffix string.
            ulong ram = 0;

            foreach (System.Management.ManagementObject managementObject in memorySearcher.Get())
            {
                // The unboxing cast needs the property to arrive boxed as ulong. Any other type
                // throws InvalidCastException, and the method then returns an empty string rather
                // than a partial sum.
                ram += (ulong)managementObject[ResourceStrings.GetString(-489512834)];
            }

            // Integer division truncates, so 9126805504 bytes (8.5 GB) prints as 8. With no
            // results the sum stays 0, and the text is 0 followed by the suffix.
            return $"{ram / 1024 / 1024 / 1024}{ResourceStrings.GetString(-489512863)}";
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489512874) + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the video controller name.
    /// </summary>
    /// <returns>The video controller name, or an empty string if an exception occurs.</returns>
    public static string GetVideoControllerName()
    {
        try
        {
            // This reads the first result from the video controller searcher and ignores any later
            // ones.
            foreach (System.Management.ManagementObject managementObject in videoControllerSearcher.Get())
            {
                string hardDrive = managementObject[ResourceStrings.GetString(-489479982)].ToString();
                return hardDrive;
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489512888) + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Retrieves the serial number of the BIOS.
    /// </summary>
    /// <returns>The serial number of the BIOS, or an empty string if an exception occurs.</returns>
    public static string GetBiosSerialNumber()
    {
        try
        {
            // This reads the same property key as GetBoardSerialNumber, but from the BIOS
            // searcher's results.
            foreach (System.Management.ManagementObject managementObject in biosSearcher.Get())
            {
                string os = managementObject[ResourceStrings.GetString(-489472200)].ToString();
                return os;
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489512934) + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks the memory size that the registry reports for the matching graphics adapter.
    /// </summary>
    /// <returns>
    /// <c>true</c> if no memory size was found or the largest one is at least 16 GB; otherwise, <c>false</c>.
    /// </returns>
    public static bool CheckGpuMemoryLimit()
    {
        // Nothing is cached, so the registry is read again on every call. A missing root key
        // leaves the list empty, which makes the method return true.
        string registryPath = ResourceStrings.GetString(-489512708);
        
        // The variable named cpu holds the fixed text that a subkey's name value must equal
        // exactly. The == comparison is ordinal and case-sensitive.
        string cpu = ResourceStrings.GetString(-489512763);
        List<double> memoryCapacities = new List<double>();

        using (RegistryKey memoryKey = Registry.LocalMachine.OpenSubKey(registryPath))
        {
            if (memoryKey != null)
            {
                foreach (string singleProcessor in memoryKey.GetSubKeyNames())
                {
                    using (RegistryKey processorKey = memoryKey.OpenSubKey(singleProcessor))
                    {
                        if (processorKey != null)
                        {
                            object processorNameValue = processorKey.GetValue(ResourceStrings.GetString(-489512777));
                            // Entries whose name value is absent or different are skipped. If
                            // several entries match, all their sizes go into the same list.
                            if (processorNameValue != null && processorNameValue.ToString() == cpu)
                            {
                                string[] processorSubKeys = processorKey.GetSubKeyNames();

                                foreach (string spd in processorSubKeys)
                                {
                                    // Each subkey has its own try, so an unreadable key or a size
                                    // stored as another type skips only that subkey. The catch is
                                    // empty, so nothing is logged.
                                    try
                                    {
                                        // Meeting the subkey with this fixed name ends the scan of
                                        // this entry. Subkeys that GetSubKeyNames lists after it
                                        // are never read.
                                        if (spd == ResourceStrings.GetString(-489512773))
                                            break;

                                        using (RegistryKey ramInfoKey = processorKey.OpenSubKey(spd))
                                        {
                                            if (ramInfoKey != null)
                                            {
                                                object ramTiming = ramInfoKey.GetValue(ResourceStrings.GetString(-489512792));
                                                object ramCapacity = ramInfoKey.GetValue(ResourceStrings.GetString(-489512080));

                                                if (ramCapacity != null)
                                                {
                                                    // The cast needs the value boxed as long, as a
                                                    // registry QWORD is returned. A DWORD comes back as
                                                    // int, throws, and lands in the empty catch. For
                                                    // example, 17179869184 bytes gives 16.0.
                                                    double capacityInGB = Convert.ToInt64((long)ramCapacity) / (1024.0 * 1024.0 * 1024.0);
                                                    memoryCapacities.Add(capacityInGB);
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

        // The result is true when no size was collected. Otherwise the largest size is rounded to
        // the nearest whole number before the comparison, so 15.6 becomes 16 and passes, while
        // 15.4 becomes 15 and fails.
        return memoryCapacities.Count <= 0 || Math.Round(memoryCapacities.Max()) >= 16;
    }
}
