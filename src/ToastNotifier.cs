/*
 * Builds and shows a Windows toast from the ToastImageAndText03 template. The title and message
 * fill the first two text elements, and an app_icon.png in the folder returned by the current
 * manager's GetLogPath becomes the image source. A missing folder or a missing icon is logged, and
 * the toast is still shown without an image. The disabled flag checked at the start is the same
 * one that both catch blocks set, so after one failure every later call skips the toast.
 */
using System;
using System.IO;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

internal sealed class ToastNotifier
{
    /// <summary>
    /// Never throws. Any failure is logged and disables toasts, so every later call returns at
    /// the first check.
    /// </summary>
    public static void ShowToast(string title, string message, bool highPriority)
    {
        XmlDocument xmlDocument;
        XmlNodeList textNodes;
        string iconFolder;
        string iconUri;
        try
        {
            if (Launcher.AddonManager.AreToastsDisabled())
            {
                return;
            }

            xmlDocument = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText03);
            textNodes = xmlDocument.GetElementsByTagName("text");
            // The count checks cover a template with fewer text elements, and a null title or
            // message becomes empty text instead of throwing.
            if (textNodes.Count > 0)
            {
                textNodes[0].AppendChild(xmlDocument.CreateTextNode(title ?? string.Empty));
            }
            if (textNodes.Count > 1)
            {
                textNodes[1].AppendChild(xmlDocument.CreateTextNode(message ?? string.Empty));
            }
            iconUri = null;
            // When AppContext.Current2 is null, the folder stays null and the missing-path branch
            // logs an error.
            Launcher.AddonManager manager = AppContext.Current2;
            if (manager != null)
            {
                iconFolder = manager.GetLogPath();
            }
            else
            {
                iconFolder = null;
            }
            string text = iconFolder;
            if (!string.IsNullOrWhiteSpace(text))
            {
                string iconPath = System.IO.Path.Combine(text, "app_icon.png");
                if (File.Exists(iconPath))
                {
                    // The image src takes a URI, so the full path is turned into a file URI
                    // string.
                    iconUri = new Uri(System.IO.Path.GetFullPath(iconPath)).AbsoluteUri;
                }
                else
                {
                    Logger.Log("[ToastHelper] ERROR: File not found at path: " + iconPath);
                }
            }
            else
            {
                Logger.Log("[ToastHelper] ERROR: Could not get executable directory path.");
            }
            // The variable text is reused here and now holds the icon URI, which is null unless
            // the icon file was found.
            text = iconUri;
            if (!string.IsNullOrWhiteSpace(text))
            {
                XmlNodeList imageNodes = xmlDocument.GetElementsByTagName("image");
                if (imageNodes.Count > 0)
                {
                    IXmlNode namedItem = imageNodes[0].Attributes?.GetNamedItem("src");
                    if (namedItem != null)
                    {
                        namedItem.NodeValue = text;
                    }
                }
            }
            // highPriority only picks High over Default priority, and the popup is never
            // suppressed.
            ToastNotification toast = new ToastNotification(xmlDocument)
            {
                SuppressPopup = false,
                Priority = (highPriority ? ToastNotificationPriority.High : ToastNotificationPriority.Default)
            };
            ToastNotificationManager.CreateToastNotifier("EVDERIA Control Center").Show(toast);
        }
        catch (UnauthorizedAccessException ex)
        {
            Logger.Log("[ToastHelper] ERROR: " + ex.Message);
            Launcher.AddonManager.SetToastsDisabled(true);
        }
        catch (Exception ex)
        {
            Logger.Log("[ToastHelper] ERROR: " + ex.Message);
            Launcher.AddonManager.SetToastsDisabled(true);
        }
    }
}
