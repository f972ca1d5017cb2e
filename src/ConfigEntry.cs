/*
 * Holds an entry's id, title, description and kind as plain fields, and can add its id to the
 * shared AppContext selection list, which is then saved.
 */
using System.Collections.Generic;

public sealed partial class ConfigEntry
{
    private int id;

    private string title;

    private string description;

    private ConfigKind kind;

    public int GetId()
    {
        return id;
    }

    public void SetId(int value)
    {
        id = value;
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

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }

    public ConfigKind GetKind()
    {
        return kind;
    }

    public void SetKind(ConfigKind value)
    {
        kind = value;
    }

    /// <summary>
    /// Skips ids already in the list, so each id is stored at most once, and the save runs only
    /// when an id was actually added.
    /// </summary>
    public void RegisterIfNew()
    {
        List<int> selectedIds = AppContext.AppContext.SelectedIds;
        if (!selectedIds.Contains(GetId()))
        {
            AppContext.AppContext.SelectedIds.Add(GetId());
            AppContext.AppContext.SaveSelectedIds();
        }
    }
}
