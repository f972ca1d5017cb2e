using System;
using System.IO;
using AddonManager;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

internal sealed class ToastNotifier
{
    /// <summary>
    /// Does nothing once the session flag is set. Any exception below sets that flag, so a single
    /// failure turns off all later toasts.
    /// </summary>
    public static void ShowToast(string title, string message, bool highPriority)
    {
        try
        {
            if (ProductManager.IsSessionActive())
                return;

            XmlDocument text = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText03);
            XmlNodeList textNodes = text.GetElementsByTagName(StringTable.GetString(-489508953));
            // Each text slot is checked, so a template with fewer text elements still shows what
            // fits.
            if (textNodes.Count > 0)
                textNodes[0].AppendChild(text.CreateTextNode(title ?? string.Empty));

            if (textNodes.Count > 1)
                textNodes[1].AppendChild(text.CreateTextNode(message ?? string.Empty));

            // The logo is optional. A missing staging folder or logo file is only logged, and the
            // toast then shows with no image.
            string? logoUri = null;
            string? baseDir = AppContext.AppContext?.GetStagingFolder();
            if (string.IsNullOrWhiteSpace(baseDir))
            {
                FileLogger.Log(StringTable.GetString(-489509277));
            }
            else
            {
                string logoPath = Path.Combine(baseDir, StringTable.GetString(-489508950));
                if (File.Exists(logoPath))
                {
                    // The image src takes a URI, so the path becomes an absolute file URI.
                    logoUri = new Uri(Path.GetFullPath(logoPath)).AbsoluteUri;
                }
                else
                {
                    FileLogger.Log(StringTable.GetString(-489508986) + logoPath);
                }
            }

            if (!string.IsNullOrWhiteSpace(logoUri))
            {
                XmlNodeList imageNodes = text.GetElementsByTagName(StringTable.GetString(-489509359));
                if (imageNodes.Count > 0)
                {
                    IXmlNode? srcNode = imageNodes[0].Attributes?.GetNamedItem(StringTable.GetString(-489509371));
                    if (srcNode is not null)
                        srcNode.NodeValue = logoUri;
                }
            }

            ToastNotification toast = new(text)
            {
                SuppressPopup = false,
                Priority = highPriority ? ToastNotificationPriority.High : ToastNotificationPriority.Default
            };

            ToastNotificationManager.CreateToastNotifier(StringTable.GetString(-489464979)).Show(toast);
        }
        catch (UnauthorizedAccessException ex)
        {
            FileLogger.Log(StringTable.GetString(-489509365) + ex.Message);
            ProductManager.SetSessionActive(true);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489509365) + ex.Message);
            ProductManager.SetSessionActive(true);
        }
    }
}
