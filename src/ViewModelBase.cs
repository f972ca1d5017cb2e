/*
 * Holds progress bar state for a view model and raises change notifications through
 * NotifyingObject.OnPropertyChanged. The value, text and maximum setters notify only on an actual
 * change and run the notification synchronously on the WPF application dispatcher. Visibility
 * notifies on the calling thread. Subclasses must implement SetInstallState and may override
 * OnTaskFinished.
 */
#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8618
using System;
using System.Windows;

public abstract class ViewModelBase : NotifyingObject
{
    private double progressBarMaxValue;
    private string progressBarText;
    private double progressBarValue;
    private Visibility progressBarVisibility;

    public abstract void SetInstallState(Launcher.AddonManager.InstallState state);

    public virtual void OnTaskFinished()
    {
    }

    public double ProgressBarValue
    {
        get => progressBarValue;
        set
        {
            // The doubles are compared exactly, so assigning the same value raises nothing.
            if (progressBarValue != value)
            {
                progressBarValue = value;
                // Invoke blocks the caller until the UI thread has raised the notification and
                // needs Application.Current to be set.
                Application.Current.Dispatcher.Invoke(new Action(NotifyProgressBarValueChanged));
            }
        }
    }

    public string ProgressBarText
    {
        get => progressBarText;
        set
        {
            if (progressBarText != value)
            {
                progressBarText = value;
                Application.Current.Dispatcher.Invoke(new Action(NotifyProgressBarTextChanged));
            }
        }
    }

    public double ProgressBarMaxValue
    {
        get => progressBarMaxValue;
        set
        {
            if (progressBarMaxValue != value)
            {
                progressBarMaxValue = value;
                Application.Current.Dispatcher.Invoke(new Action(() => OnPropertyChanged(ResourceStrings.GetString(-489450126))));
            }
        }
    }

    public Visibility ProgressBarVisibility
    {
        get => progressBarVisibility;
        set
        {
            if (progressBarVisibility != value)
            {
                progressBarVisibility = value;
                // This notification is raised directly on the setter's thread, not through the
                // dispatcher.
                OnPropertyChanged(ResourceStrings.GetString(-489450803));
            }
        }
    }

    public void ResetProgress()
    {
        // The maximum and visibility are left unchanged, and each assignment notifies only if the
        // value differs.
        ProgressBarValue = 0d;
        ProgressBarText = string.Empty;
    }

    private void NotifyProgressBarValueChanged()
    {
        OnPropertyChanged(ResourceStrings.GetString(-489450847));
    }

    private void NotifyProgressBarTextChanged()
    {
        OnPropertyChanged(ResourceStrings.GetString(-489450856));
    }
}
