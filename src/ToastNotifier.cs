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
        XmlNodeList elementsByTagName;
        string path;
        string value;
        try
        {
            if (Launcher.AddonManager.AreToastsDisabled())
            {
                return;
            }

            xmlDocument = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText03);
            elementsByTagName = xmlDocument.GetElementsByTagName("text");
            // The count checks cover a template with fewer text elements. A null title or message
            // becomes empty text.
            if (elementsByTagName.Count > 0)
            {
                elementsByTagName[0].AppendChild(xmlDocument.CreateTextNode(title ?? string.Empty));
            }
            if (elementsByTagName.Count > 1)
            {
                elementsByTagName[1].AppendChild(xmlDocument.CreateTextNode(message ?? string.Empty));
            }
            value = null;
            // The icon is app_icon.png in the directory GetLogPath returns. Without that directory
            // or file, the toast still shows with the template's image left as is.
            Launcher.AddonManager manager = AppContext.Current2;
            if (manager != null)
            {
                path = manager.GetLogPath();
            }
            else
            {
                path = null;
            }
            string text = path;
            if (!string.IsNullOrWhiteSpace(text))
            {
                string iconPath = System.IO.Path.Combine(text, "app_icon.png");
                if (File.Exists(iconPath))
                {
                    // GetFullPath makes the path absolute, which the Uri constructor needs to
                    // produce a file URI for src.
                    value = new Uri(System.IO.Path.GetFullPath(iconPath)).AbsoluteUri;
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
            text = value;
            if (!string.IsNullOrWhiteSpace(text))
            {
                XmlNodeList text2 = xmlDocument.GetElementsByTagName("image");
                if (text2.Count > 0)
                {
                    IXmlNode namedItem = text2[0].Attributes?.GetNamedItem("src");
                    if (namedItem != null)
                    {
                        namedItem.NodeValue = text;
                    }
                }
            }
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
