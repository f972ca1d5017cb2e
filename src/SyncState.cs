/*
 * Keeps per-item sync state (an index, a title, a path and a two-valued progress flag). It can add
 * the current index once to the app-wide disabled-id list, which is then saved.
 */
using System.Collections.Generic;

public sealed partial class SyncState
{
    /// <summary>
    /// Hide marks a message as read; Show leaves it unread.
    /// </summary>
    public enum SyncProgress
    {
        Hide,
        Show
    }

    private int currentIndex;

    private string title;

    private string path;

    /// <summary>
    /// Defaults to Hide, the enum's first member.
    /// </summary>
    private SyncProgress progress;

    public int GetCurrentIndex()
    {
        return currentIndex;
    }

    public void SetCurrentIndex(int id)
    {
        currentIndex = id;
    }

    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            title = value;
        }
    }

    public string GetPath()
    {
        return path;
    }

    public void SetPath(string value)
    {
        path = value;
    }

    public SyncProgress GetProgress()
    {
        return progress;
    }

    public void SetProgress(SyncProgress value)
    {
        progress = value;
    }

    public void RecordIndex()
    {
        List<int> disabledIds = AppContext.Current2.DisabledIds;
        // An index already in the list returns early, so this method adds no duplicates and saves
        // only when something was added.
        if (disabledIds.Contains(GetCurrentIndex()))
        {
            return;
        }
        disabledIds.Add(GetCurrentIndex());
        AppContext.Current2.SaveDisabledIds();
    }
}
