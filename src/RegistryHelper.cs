/*
 * Reads, writes, moves and deletes Windows registry data addressed by text paths. Most methods
 * resolve a path the same way. A leading HKEY_CURRENT_USER or HKEY_USERS, matched
 * case-insensitively, selects that root, and the rest, stripped of separators, becomes the subkey
 * path. A path with neither prefix is taken relative to HKEY_CURRENT_USER, though the two
 * SetRegistryValue methods reject such a path. The read, update and delete methods open keys
 * without creating them, while most writers create missing keys first, and most public methods
 * catch every exception, log it through Logger and report failure only through their return value.
 * WriteRegistryValueList sends each pair through WriteRegistryValueWithLog, and MoveRegistryKey
 * chains OpenSourceKey, CreateTargetKey, CopyKey and DeleteKeyTree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

/// <summary>
/// 注册表
/// </summary>
internal sealed class RegistryHelper
{
    /// <summary>
    /// 获取注册表值（支持自动识别 HKEY_CURRENT_USER/HKEY_USERS）
    /// 格式示例：
    /// @"HKEY_CURRENT_USER\Software\MyApp" 或 @"HKEY_USERS\.DEFAULT\Software\MyApp"
    /// </summary>
    public static string ReadRegistryString(string parentKey, string valueName)
    {
        // The argument check sits inside the try, so a blank parentKey raises
        // ArgumentNullException only to be caught below, logged and turned into a null return;
        // callers never see the exception.
        try
        {
            if (string.IsNullOrWhiteSpace(parentKey))
                throw new ArgumentNullException(nameof(parentKey));

            // Surrounding whitespace and any trailing backslashes are removed before prefix
            // matching, e.g. " HKEY_CURRENT_USER\Software\MyApp\ " becomes
            // "HKEY_CURRENT_USER\Software\MyApp".
            string fullPath = parentKey.Trim().TrimEnd('\\');
            string subPath;
            RegistryKey regKey;

            if (fullPath.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                // 17 is the length of "HKEY_CURRENT_USER"; cutting it from the example leaves
                // "\Software\MyApp", and TrimStart gives "Software\MyApp". The key is opened
                // read-only and is not created when absent.
                subPath = fullPath.Substring(17).TrimStart('\\');
                regKey = Registry.CurrentUser.OpenSubKey(subPath, false);
            }
            else if (fullPath.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                // 10 is the length of "HKEY_USERS", so "HKEY_USERS\.DEFAULT\Software\MyApp" yields
                // ".DEFAULT\Software\MyApp", opened under the HKEY_USERS root.
                subPath = fullPath.Substring(10).TrimStart('\\');
                regKey = Registry.Users.OpenSubKey(subPath, false);
            }
            else
            {
                // A path with neither prefix is used whole as a subkey of HKEY_CURRENT_USER, and
                // the attempt is logged.
                regKey = Registry.CurrentUser.OpenSubKey(fullPath, false);
                Logger.Log("尝试打开未限定路径的 CurrentUser 注册表键: " + fullPath);
            }

            // A missing key is not treated as an error: it returns null without logging, the same
            // result as a missing value or a caught exception.
            if (regKey == null) return null;

            using (regKey)
            {
                // Any value kind is converted with ToString, so a DWORD 1 comes back as "1", and a
                // missing value gives null. The using block disposes the opened subkey on every
                // exit.
                return regKey.GetValue(valueName)?.ToString();
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"读取注册表 {parentKey} 值 {valueName} 出错: {ex.Message}");
            // The full exception text is logged a second time; the second argument is false
            // whenever AppContext.Current2 is null.
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return null;
        }
    }

    /// <summary>
    /// Reads a value as a flag, resolving the path as ReadRegistryString does. A blank path returns
    /// false directly, and every failure, missing key or missing value also yields false, so false
    /// cannot tell "off" from "absent".
    /// </summary>
    public static bool ReadRegistryBool(string parentKey, string valueName)
{
    try
    {
        if (string.IsNullOrWhiteSpace(parentKey))
            return false;

        string fullPath = parentKey.Trim().TrimEnd('\\');
        string subPath;
        RegistryKey regKey;

        if (fullPath.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
        {
            subPath = fullPath.Substring(17).TrimStart('\\');
            regKey = Registry.CurrentUser.OpenSubKey(subPath, false);
        }
        else if (fullPath.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
        {
            subPath = fullPath.Substring(10).TrimStart('\\');
            regKey = Registry.Users.OpenSubKey(subPath, false);
        }
        else
        {
            regKey = Registry.CurrentUser.OpenSubKey(fullPath, false);
            Logger.Log("尝试打开未限定路径的 CurrentUser 注册表键: " + fullPath);
        }

        if (regKey == null)
            return false;

        using (regKey)
        {
            object value = regKey.GetValue(valueName);

            if (value == null)
                return false;

            // DWORD 通常返回 int
            if (value is int intValue)
                return intValue != 0;

            // REG_QWORD data arrives as long; together with the int case, any nonzero number such
            // as 2 or -1 counts as true.
            if (value is long longValue)
                return longValue != 0;

            if (value is bool boolValue)
                return boolValue;

            // 兼容 REG_SZ == "true"/"1"
            string text = value as string;
            // Strings are matched against "1" and "0" exactly first, then through bool.TryParse,
            // which accepts "true" or "false" in any letter case. So "1" gives true, "False" gives
            // false, and "yes" or "2" fall through.
            if (text != null)
            {
                if (text == "1")
                    return true;

                if (text == "0")
                    return false;

                if (bool.TryParse(text, out bool parsed))
                    return parsed;
            }

            // Any other kind, such as binary or multi-string data, and any unparsed string end
            // here as false.
            return false;
        }
    }
    catch (Exception ex)
    {
        Logger.Log($"读取注册表 {parentKey}\\{valueName} 作为 bool 出错: {ex.Message}");
        Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        return false;
    }
}
    /// <summary>
    /// 创建或打开键并写入值（支持 parentKey 为 HKEY_CURRENT_USER/HKEY_USERS 路径。若创建失败返回 null）
    /// </summary>
    public static string WriteRegistryValue(string parentKey, bool readBack, string subKeyName, string keyValue)
    {
        // Creates the parent key when it is missing, then writes keyValue as a string value;
        // subKeyName is used as a value name here, not as a key.
        try
        {
            if (string.IsNullOrWhiteSpace(parentKey))
            {
                Logger.Log(" 父键为空！");
                return null;
            }

            string fullPath = parentKey.Trim().TrimEnd('\\');
            string subPath;
            RegistryKey baseRegKey;

            // 支持完整路径格式
            if (fullPath.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                subPath = fullPath.Substring(17).TrimStart('\\'); // 去掉 HKEY_CURRENT_USER
                // A bare "HKEY_CURRENT_USER" leaves subPath empty, so the value is written
                // directly on the root key instead of under a created subkey.
                if (string.IsNullOrWhiteSpace(subPath))
                    baseRegKey = Registry.CurrentUser;
                else
                    baseRegKey = Registry.CurrentUser.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else if (fullPath.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                subPath = fullPath.Substring(10).TrimStart('\\'); // 去掉 HKEY_USERS
                baseRegKey = string.IsNullOrWhiteSpace(subPath)
                    ? Registry.Users
                    : Registry.Users.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                // 不带根路径的情况，默认当成 CurrentUser
                baseRegKey = Registry.CurrentUser.CreateSubKey(fullPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                Logger.Log("尝试创建未限定路径的 CurrentUser 注册表键: " + fullPath);
            }

            // CreateSubKey yields null when the key cannot be created or opened; that case is
            // logged and returns null, like a blank path or a caught exception.
            if (baseRegKey == null)
            {
                Logger.Log($"创建/打开父注册表键失败: {fullPath}");
                return null;
            }

            using (baseRegKey)
            {
                // The current data is read as text and compared ordinally, and the write is
                // skipped when it already matches. A DWORD 5 compared with "5" also matches, so it
                // keeps its DWORD kind. A null keyValue against an absent value counts as equal
                // and writes nothing.
                var existing = baseRegKey.GetValue(subKeyName)?.ToString();
                if (!string.Equals(existing, keyValue, StringComparison.Ordinal))
                {
                    // A null keyValue reaching this line is stored as an empty string; the data is
                    // a string, so the value is written with the string kind.
                    baseRegKey.SetValue(subKeyName, keyValue ?? string.Empty);
                }

                // With readBack set, the stored value is read again and returned as text. Without
                // it the result is null even on success, so null signals failure only when
                // readBack is true.
                if (readBack)
                {
                    return baseRegKey.GetValue(subKeyName)?.ToString();
                }

                return null;
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"无法创建或打开键: {parentKey}\\{subKeyName}\n{ex.Message}");
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return null;
        }
    }

    /// <summary>
    /// Uses the same path resolution, compare-then-write step and readBack rule as
    /// WriteRegistryValue and differs only in its logged messages; WriteRegistryValueList writes
    /// each pair through this method.
    /// </summary>
    public static string WriteRegistryValueWithLog(string parentKey, bool readBack, string subKeyName, string keyValue)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(parentKey))
            {
                Logger.Log("父键为空！");
                return null;
            }

            string fullPath = parentKey.Trim().TrimEnd('\\');
            string subPath;
            RegistryKey baseRegKey;

            if (fullPath.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                subPath = fullPath.Substring(17).TrimStart('\\');
                baseRegKey = string.IsNullOrWhiteSpace(subPath)
                    ? Registry.CurrentUser
                    : Registry.CurrentUser.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else if (fullPath.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                subPath = fullPath.Substring(10).TrimStart('\\');
                baseRegKey = string.IsNullOrWhiteSpace(subPath)
                    ? Registry.Users
                    : Registry.Users.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                baseRegKey = Registry.CurrentUser.CreateSubKey(fullPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                Logger.Log("没有HK字样，尝试创建新的注册表键: " + fullPath);
            }

            if (baseRegKey == null)
            {
                Logger.Log($"创建/打开新父键失败: {fullPath}");
                return null;
            }

            using (baseRegKey)
            {
                var existing = baseRegKey.GetValue(subKeyName)?.ToString();
                if (!string.Equals(existing, keyValue, StringComparison.Ordinal))
                {
                    baseRegKey.SetValue(subKeyName, keyValue ?? string.Empty);
                }

                if (readBack)
                {
                    return baseRegKey.GetValue(subKeyName)?.ToString();
                }

                return null;
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"无法创建或打开键: {parentKey}\\{subKeyName}\n{ex.Message}");
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return null;
        }
    }

    /// <summary>
    /// 在 LocalMachine（64位视图）中删除指定键树
    /// </summary>
    public static void DeleteMachineKeyTree(string appName, string subKeyName, string keyName)
    {
        // Opens HKEY_LOCAL_MACHINE through its 64-bit view, then two writable subkeys named by
        // resource strings. These opens sit outside the try, so an exception raised while opening
        // reaches the caller, while a null key only makes the null-conditional calls below do
        // nothing.
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        RegistryKey mainKey = baseKey.OpenSubKey(ResourceStrings.GetString(-489539584), RegistryKeyPermissionCheck.ReadWriteSubTree);
        RegistryKey mainKey2 = baseKey.OpenSubKey(ResourceStrings.GetString(-489511079), RegistryKeyPermissionCheck.ReadWriteSubTree);

        try
        {
            mainKey?.OpenSubKey(subKeyName, false);
            // The single-argument DeleteSubKeyTree throws when keyName does not exist; that or any
            // access failure is caught and logged with a fixed message.
            mainKey2?.DeleteSubKeyTree(keyName);
            Logger.Log(ResourceStrings.GetString(-489511140));
        }
        catch (Exception)
        {
            Logger.Log("写入注册表文件失败.");
        }
    }

    /// <summary>
    /// 写入/创建注册表键（兼容既有逻辑）—— 辅助方法
    /// </summary>
    public static void EnsureRegistryValue(string appName, string subKeyName, string typeName, string valueName, string keyValue)
    {
        // fullPath only feeds the final log message.
        string fullPath = $@"{appName}\{subKeyName}\{typeName}";

        // All three keys come from HKEY_LOCAL_MACHINE's 64-bit view and are disposed when the
        // block ends; hkeyLM and hkeyCU are both subkeys of it named by resource strings. There is
        // no try block, so a failure to open or create any key surfaces to the caller, and so does
        // a null from either OpenSubKey, as a NullReferenceException.
        using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (var hkeyLM = baseKey.OpenSubKey(ResourceStrings.GetString(-489539584), RegistryKeyPermissionCheck.ReadWriteSubTree))
        using (var hkeyCU = baseKey.OpenSubKey(ResourceStrings.GetString(-489511079), RegistryKeyPermissionCheck.ReadWriteSubTree))
        {
            // Ensures subKeyName exists under hkeyLM before the next step relies on it.
            if (hkeyLM.OpenSubKey(subKeyName, false) == null)
            {
                hkeyLM.CreateSubKey(subKeyName);
                Logger.Log($"HKEY_LOCAL_MACHINE\\{subKeyName}\\{appName}");
            }

            // When typeName is missing under hkeyCU, it is created beneath hkeyLM\subKeyName,
            // which the previous step guarantees exists.
            if (hkeyCU.OpenSubKey(typeName, false) == null)
            {
                hkeyLM.OpenSubKey(subKeyName, true).CreateSubKey(typeName);
                Logger.Log($"HKEY_CURRENT_USER\\{subKeyName}\\{typeName}");
            }

            // The value is finally written through hkeyCU's typeName key, opened writable, with
            // SetValue inferring a string kind.
            hkeyCU.OpenSubKey(typeName, true).SetValue(valueName, keyValue);
            Logger.Log($"HKEY_CURRENT_USER\\{fullPath}\\{valueName}");
        }
    }

    /// <summary>
    /// 批量写入注册表值（每项格式为 "名称,值"），返回回读到的值
    /// </summary>
    public static List<string> WriteRegistryValueList(List<string> items, string appName, bool readBack, string baseName)
    {
        // Collects the read-back text of each written pair. Only non-null results are added, so
        // with readBack false the list stays empty even when every write succeeds.
        List<string> results = new List<string>();

        try
        {
            // A blank appName is logged and returns the empty list.
            if (string.IsNullOrWhiteSpace(appName))
            {
                Logger.Log(ResourceStrings.GetString(-489506332));
                return results;
            }

            string path = appName.Trim().TrimEnd('\\');
            // baseName is optional; trimming every backslash turns " \Settings\ " into "Settings",
            // and a blank baseName leaves the values directly under the resolved key.
            string subName = string.IsNullOrWhiteSpace(baseName) ? string.Empty : baseName.Trim().Trim('\\');
            string keyPath;
            RegistryKey hkeyLM;

            if (path.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                keyPath = path.Substring(17).TrimStart('\\');
                if (string.IsNullOrWhiteSpace(keyPath))
                    hkeyLM = Registry.CurrentUser;
                else
                    hkeyLM = Registry.CurrentUser.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else if (path.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                keyPath = path.Substring(10).TrimStart('\\');
                hkeyLM = string.IsNullOrWhiteSpace(keyPath)
                    ? Registry.Users
                    : Registry.Users.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                hkeyLM = Registry.CurrentUser.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                Logger.Log($"注册表创建完整路径工具: {path}");
            }

            if (hkeyLM == null)
            {
                Logger.Log($"✗ 无法创建或访问注册表: {path}");
                return results;
            }

            // This block only makes sure the base key and the optional subkey exist. Both handles
            // are released before the loop, which reopens the path once per item through
            // WriteRegistryValueWithLog.
            using (hkeyLM)
            {
                Logger.Log($"注册表打开成功: {path}");

                if (!string.IsNullOrWhiteSpace(subName))
                {
                    using (RegistryKey subKey = hkeyLM.CreateSubKey(subName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (subKey != null)
                        {
                            Logger.Log($"子键已创建/打开：{path}\\{subName}");
                        }
                    }
                }
            }

            // A null items list throws here and is caught below, so the method returns whatever
            // has been collected so far.
            foreach (string item in items)
            {
                if (string.IsNullOrWhiteSpace(item))
                    continue;

                // Each item must split into exactly two trimmed, comma-separated parts. "Volume,
                // 80" writes value Volume as "80", while "a,b,c", "a", or a value that itself
                // contains a comma is skipped silently.
                string[] keyValuePair = item.Split(',').Select(x => x.Trim()).ToArray();
                if (keyValuePair.Length != 2)
                    continue;

                string tempName = keyValuePair[0];
                string tempValue = keyValuePair[1];

                // The target is the resolved path plus the optional subkey, e.g.
                // "HKEY_CURRENT_USER\Software\MyApp" with "Settings" gives
                // "HKEY_CURRENT_USER\Software\MyApp\Settings". Items are written as strings in
                // list order.
                string written = WriteRegistryValueWithLog(
                    string.IsNullOrWhiteSpace(subName) ? path : path + "\\" + subName,
                    readBack,
                    tempName,
                    tempValue);
                if (written != null)
                {
                    results.Add(written);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489506793) + ex.Message);
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        }

        return results;
    }

    /// <summary>
    /// 写入 DWORD 值（支持 HKEY_CURRENT_USER/HKEY_USERS 路径）
    /// </summary>
    public static void WriteRegistryDword(string appName, string subKeyName, int keyValue)
    {
        // Creates the key when needed, then stores keyValue as a 32-bit DWORD named subKeyName; a
        // negative int keeps its bits, so -1 is stored as 0xFFFFFFFF. Failures are logged and
        // nothing is returned.
        try
        {
            if (string.IsNullOrWhiteSpace(appName))
            {
                Logger.Log("文件夹为空。");
                return;
            }
            string path = appName.Trim().TrimEnd('\\');

            RegistryKey hkeyLM = null;
            string sub;

            if (path.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                sub = path.Substring(17).TrimStart('\\');
                if (string.IsNullOrWhiteSpace(sub))
                    hkeyLM = Registry.CurrentUser;
                else
                    hkeyLM = Registry.CurrentUser.CreateSubKey(sub, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else if (path.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                sub = path.Substring(10).TrimStart('\\');
                hkeyLM = string.IsNullOrWhiteSpace(sub)
                    ? Registry.Users
                    : Registry.Users.CreateSubKey(sub, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                hkeyLM = Registry.CurrentUser.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                Logger.Log($"尝试创建未限定路径的 CurrentUser 注册表键: {path}");
            }

            if (hkeyLM == null)
            {
                Logger.Log($"✗ 无法创建或访问注册表: {path}");
                return;
            }

            using (hkeyLM)
            {
                // The value is written without comparing it to existing data, replacing any
                // earlier value of that name whatever its kind.
                hkeyLM.SetValue(subKeyName, keyValue, RegistryValueKind.DWord);
                Logger.Log($"HKEY_CURRENT_USER\\{path}\\{subKeyName}\nRenneVex");
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"写入注册表失败: {ex.Message}");
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        }
    }

    /// <summary>
    /// 删除指定路径（可带子键）下的注册表值
    /// </summary>
    public static void DeleteRegistryValue(string appName, string subKeyName, string valueName)
    {
        // Removes one value from an existing key. Keys are opened, never created, so a missing
        // path only logs a resource message and returns.
        try
        {
            if (string.IsNullOrWhiteSpace(appName))
            {
                Logger.Log("文件夹为空。");
                return;
            }
            string basePath = appName.Trim().TrimEnd('\\');
            string subName = string.IsNullOrWhiteSpace(subKeyName) ? string.Empty : subKeyName.Trim().Trim('\\');
            // The optional subKeyName is appended after trimming its backslashes, e.g.
            // "HKEY_USERS\.DEFAULT\Software\MyApp" plus "\Settings\" gives
            // "HKEY_USERS\.DEFAULT\Software\MyApp\Settings".
            string path = string.IsNullOrWhiteSpace(subName) ? basePath : basePath + "\\" + subName;

            RegistryKey hkeyLM = null;
            string sub;

            if (path.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                sub = path.Substring(17).TrimStart('\\');
                // The key is opened writable because DeleteValue below needs write access.
                hkeyLM = Registry.CurrentUser.OpenSubKey(sub, true);
            }
            else if (path.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                sub = path.Substring(10).TrimStart('\\');
                hkeyLM = Registry.Users.OpenSubKey(sub, true);
            }
            else
            {
                hkeyLM = Registry.CurrentUser.OpenSubKey(path, true);
                Logger.Log($"尝试打开未限定路径的 CurrentUser 注册表键: {path}");
            }

            if (hkeyLM == null)
            {
                Logger.Log(ResourceStrings.GetString(-489511274));
                return;
            }

            using (hkeyLM)
            {
                // Presence is checked first so the log can tell a deletion from a value that was
                // not found; DeleteValue is also told not to throw when the value is gone.
                if (hkeyLM.GetValue(valueName) != null)
                {
                    hkeyLM.DeleteValue(valueName, false);
                    Logger.Log(ResourceStrings.GetString(-489506458));
                }
                else
                {
                    Logger.Log(ResourceStrings.GetString(-489506484));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489506534) + ex.Message);
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        }
    }

    /// <summary>
    /// 支持自动识别 HKEY_CURRENT_USER / HKEY_USERS，并可自动生成指定的子键结构
    /// 参数说明：
    /// parentKey：根路径，例如 @"HKEY_CURRENT_USER\Software\MyApp"
    /// subKeyName：要创建的子键路径，可包含多层，例如 @"OfflineNotes\x64\Early Launch"
    /// valueName：要写入的值名
    /// keyValue：要写入的值内容
    /// </summary>
    public static void SetRegistryValueInKey(string parentKey, string subKeyName, string valueName, string keyValue)
    {
        // Unlike the other writers, this method refuses a path without either root prefix. That
        // ArgumentException, like every other failure here, is caught and logged, so nothing
        // reaches the caller.
        try
        {
            if (string.IsNullOrWhiteSpace(parentKey))
                throw new ArgumentException("根路径不能为空。", nameof(parentKey));

            string addPath = parentKey.Trim().TrimEnd('\\');
            // namePath is used only in messages.
            string namePath = addPath + "\\" + subKeyName;
            RegistryKey baseKey;
            if (addPath.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                string subPath = addPath.Substring(17).TrimStart('\\');
                // The parent key is created when missing; a bare root name makes the root itself
                // the parent.
                if (!string.IsNullOrWhiteSpace(subPath))
                    baseKey = Registry.CurrentUser.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                else
                    baseKey = Registry.CurrentUser;
            }
            else if (addPath.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                string subPath = addPath.Substring(10).TrimStart('\\');
                baseKey = string.IsNullOrWhiteSpace(subPath)
                    ? Registry.Users
                    : Registry.Users.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                throw new ArgumentException("无法识别的注册表路径：" + parentKey, nameof(valueName));
            }

            using (baseKey)
            {
                // subKeyName may span several levels, e.g. "OfflineNotes\x64\Early Launch";
                // CreateSubKey builds every missing level and returns the deepest key. A null
                // subKeyName makes it throw, which lands in the catch.
                using (RegistryKey targetKey = baseKey.CreateSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (targetKey == null)
                        throw new InvalidOperationException($"无法创建或打开注册表路径：{namePath}");

                    targetKey.SetValue(valueName, keyValue ?? string.Empty);
                }
            }

            // The log line follows both using blocks, so it is written only after the value has
            // been set.
            Logger.Log($"HKEY_CURRENT_USER\\{namePath}\\{valueName}\nRenneVex");
        }
        catch (Exception ex)
        {
            Logger.Log($"写入注册表失败: {ex.Message}");
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        }
    }

    /// <summary>
    /// 支持自动识别 HKEY_CURRENT_USER / HKEY_USERS，并可自动生成指定的子键结构
    /// 参数说明：
    /// parentKey：根路径，例如 @"HKEY_CURRENT_USER\Software\MyApp"
    /// subKeyName：要创建的子键
    /// childKeyName：子键下要创建的下一级键
    /// valueName：要写入的值名
    /// keyValue：要写入的值内容
    /// </summary>
    public static void SetRegistryValueAtPath(string parentKey, string subKeyName, string childKeyName, string valueName, string keyValue)
    {
        // Behaves like SetRegistryValueInKey, except that the target key is built from two names.
        try
        {
            if (string.IsNullOrWhiteSpace(parentKey))
                throw new ArgumentException("根路径不能为空。", nameof(parentKey));

            string addPath = parentKey.Trim().TrimEnd('\\');
            // For example "OfflineNotes" and "x64" give "OfflineNotes\x64", and CreateSubKey below
            // creates both levels as needed.
            string keyPath = subKeyName + "\\" + childKeyName;
            string namePath = addPath + "\\" + keyPath;
            RegistryKey baseKey;
            if (addPath.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                string subPath = addPath.Substring(17).TrimStart('\\');
                if (!string.IsNullOrWhiteSpace(subPath))
                    baseKey = Registry.CurrentUser.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                else
                    baseKey = Registry.CurrentUser;
            }
            else if (addPath.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                string subPath = addPath.Substring(10).TrimStart('\\');
                baseKey = string.IsNullOrWhiteSpace(subPath)
                    ? Registry.Users
                    : Registry.Users.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                throw new ArgumentException($"无法识别的注册表路径：{parentKey}", nameof(valueName));
            }

            using (baseKey)
            {
                using (RegistryKey targetKey = baseKey.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (targetKey == null)
                        throw new InvalidOperationException($"无法创建或打开注册表路径：{namePath}");

                    targetKey.SetValue(valueName, keyValue ?? string.Empty);
                }
            }

            Logger.Log($"HKEY_CURRENT_USER\\{namePath}\\{valueName}\nRenneVex");
        }
        catch (Exception ex)
        {
            Logger.Log($"写入注册表失败: {ex.Message}");
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        }
    }

    /// <summary>
    /// Overwrites a string value in a key that must already exist, then reads it back. The result
    /// is the stored text, or null when the path is blank, the key is missing or an exception
    /// occurs.
    /// </summary>
    public static string UpdateRegistryValue(string folder, string typeName, string keyValue)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                Logger.Log("folder为null。");
                return null;
            }
            string path = folder.Trim().TrimEnd('\\');

            string keyPath;
            RegistryKey hkeyCU;

            if (path.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                keyPath = path.Substring(17).TrimStart('\\');
                // The key is opened writable and not created, so a missing key takes the null
                // branch below.
                hkeyCU = Registry.CurrentUser.OpenSubKey(keyPath, true);
            }
            else if (path.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                keyPath = path.Substring(10).TrimStart('\\');
                hkeyCU = Registry.Users.OpenSubKey(keyPath, true);
            }
            else
            {
                hkeyCU = Registry.CurrentUser.OpenSubKey(path, true);
                Logger.Log($"尝试打开未限定路径的 CurrentUser 注册表键: {path}");
            }

            if (hkeyCU == null)
            {
                Logger.Log($"子键 {typeName} 打开失败。\n{path}");
                return null;
            }

            using (hkeyCU)
            {
                // The write is unconditional, unlike in WriteRegistryValue, and a null keyValue is
                // stored as an empty string.
                hkeyCU.SetValue(typeName, keyValue ?? string.Empty);
                string value = hkeyCU.GetValue(typeName)?.ToString();
                Logger.Log($"HKEY_CURRENT_USER\\{path}\\{typeName}\n{typeName}:{value}");
                return value;
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"设置注册表键 {folder}\\{typeName} 失败。\n{ex.Message}");
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return null;
        }
    }

    /// <summary>
    /// 将源键（含全部值与子键）复制到目标键后删除源键
    /// </summary>
    public static void MoveRegistryKey(string sourcePath, string targetPath)
    {
        // Blank paths, a missing source or a target that cannot be created end the move silently,
        // with no log message.
        try
        {
            if (string.IsNullOrWhiteSpace(sourcePath) || string.IsNullOrWhiteSpace(targetPath))
                return;

            string source = sourcePath.Trim().TrimEnd('\\');
            string target = targetPath.Trim().TrimEnd('\\');

            // Both keys stay open for the whole copy. The source is opened read-only, which is
            // enough because deletion goes through DeleteKeyTree by path.
            using (RegistryKey sourceKey = OpenSourceKey(source))
            {
                if (sourceKey == null)
                    return;

                using (RegistryKey targetKey = CreateTargetKey(target))
                {
                    if (targetKey == null)
                        return;

                    // Copying comes first and deletion only after CopyKey returns. A failure
                    // during copying therefore throws before DeleteKeyTree and leaves the source
                    // in place, possibly with part of it already copied.
                    CopyKey(sourceKey, targetKey);
                    DeleteKeyTree(source);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489506561) + sourcePath
                + ResourceStrings.GetString(-489468353) + targetPath
                + ResourceStrings.GetString(-489478327) + ex.Message);
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        }
    }

    /// <summary>
    /// Recursively duplicates a key, first its values and then each subkey, depth first. A target
    /// value with the same name is overwritten; any other data already in the target is left alone.
    /// </summary>
    private static void CopyKey(RegistryKey source, RegistryKey target)
    {
        foreach (string valueName in source.GetValueNames())
        {
            object value = source.GetValue(valueName);
            // Passing the source kind keeps, e.g., a DWORD stored as DWORD rather than letting
            // SetValue infer a kind from the .NET type.
            RegistryValueKind kind = source.GetValueKind(valueName);
            target.SetValue(valueName, value, kind);
        }

        foreach (string subKeyName in source.GetSubKeyNames())
        {
            using (RegistryKey sourceSubKey = source.OpenSubKey(subKeyName, false))
            using (RegistryKey targetSubKey = target.CreateSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // A subkey that cannot be opened or created is skipped without error, so its
                // contents are not copied.
                if (sourceSubKey != null && targetSubKey != null)
                {
                    CopyKey(sourceSubKey, targetSubKey);
                }
            }
        }
    }

    /// <summary>
    /// Read-only form of the prefix resolution, used by MoveRegistryKey, whose caller has already
    /// trimmed the path. It returns null when the key does not exist.
    /// </summary>
    private static RegistryKey OpenSourceKey(string path)
    {
        if (path.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
        {
            string subPath = path.Substring(17).TrimStart('\\');
            return Registry.CurrentUser.OpenSubKey(subPath, false);
        }

        if (path.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
        {
            string subPath = path.Substring(10).TrimStart('\\');
            return Registry.Users.OpenSubKey(subPath, false);
        }

        return Registry.CurrentUser.OpenSubKey(path, false);
    }

    /// <summary>
    /// Resolves the path the same way as OpenSourceKey, but creates every missing level with
    /// read-write access.
    /// </summary>
    private static RegistryKey CreateTargetKey(string path)
    {
        if (path.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
        {
            string subPath = path.Substring(17).TrimStart('\\');
            return Registry.CurrentUser.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        if (path.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
        {
            string subPath = path.Substring(10).TrimStart('\\');
            return Registry.Users.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        return Registry.CurrentUser.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
    }

    /// <summary>
    /// Deletes a key and all its subkeys; passing false means a missing key is not treated as an
    /// error.
    /// </summary>
    private static void DeleteKeyTree(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return;

        string fullPath = path.Trim().TrimEnd('\\');

        if (fullPath.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
        {
            string subPath = fullPath.Substring(17).TrimStart('\\');
            // A path naming only the root leaves subPath empty and nothing is deleted, so moving a
            // whole root with MoveRegistryKey copies it without removing it.
            if (!string.IsNullOrWhiteSpace(subPath))
                Registry.CurrentUser.DeleteSubKeyTree(subPath, false);
            return;
        }

        if (fullPath.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
        {
            string subPath = fullPath.Substring(10).TrimStart('\\');
            if (!string.IsNullOrWhiteSpace(subPath))
                Registry.Users.DeleteSubKeyTree(subPath, false);
            return;
        }

        // An unprefixed path is deleted relative to HKEY_CURRENT_USER, matching how OpenSourceKey
        // opened it.
        Registry.CurrentUser.DeleteSubKeyTree(fullPath, false);
    }
}
