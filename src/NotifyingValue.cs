/*
 * Wraps one value so that a change notifies an owner: WriteValue goes through SetStoredValue,
 * which compares the old and new values and, only on a change, calls RaisePropertyChanged on the
 * owner with the property name.
 */
using System;

internal sealed class NotifyingValue<T0>
    where T0 : IComparable<T0>
{
    protected Action ChangedCallback;
    protected T0 CurrentValue;

    public NotifyingValue(string propertyName, ObservableBase owner)
    {
        if (!string.IsNullOrEmpty(propertyName))
        {
            if (owner != null)
            {
                // The callback exists only when the name is non-empty and the owner is non-null.
                // Otherwise ChangedCallback stays null and writes never notify.
                ChangedCallback = delegate ()
                {
                    owner.RaisePropertyChanged(propertyName);
                };
            }
        }
    }

    public T0 ReadValue()
    {
        return GetStoredValue();
    }

    public void WriteValue(T0 value)
    {
        SetStoredValue(value);
    }

    protected T0 GetStoredValue()
    {
        return CurrentValue;
    }

    protected void SetStoredValue(T0 value)
    {
        bool changed = false;
        // A change is null to value, value to null, or two values unequal by Equals. Writing 5
        // over 5 stays silent, while 5 over 3 notifies.
        if (value != null && CurrentValue == null)
        {
            changed = true;
        }
        else if (value == null && CurrentValue != null)
        {
            changed = true;
        }
        else if (value != null && CurrentValue != null && !value.Equals(CurrentValue))
        {
            changed = true;
        }
        CurrentValue = value;
        if (changed)
        {
            ChangedCallback?.Invoke();
        }
    }

    public override string ToString()
    {
        return CurrentValue?.ToString() ?? string.Empty;
    }
}
