/*
 * Holds one comparable value and, when built with a non-empty name and a non-null owner, calls the
 * owner's RaisePropertyChanged with that name each time a write really changes the stored value.
 */
using System;

internal sealed class ObservableValue<T> where T : IComparable<T>
{
    protected Action OnChanged;

    protected T currentValue;

    public ObservableValue(string name, ObservableBase owner)
    {
        // With an empty name or a null owner, OnChanged stays null, so writes store the value
        // silently.
        if (!string.IsNullOrEmpty(name))
        {
            if (owner != null)
            {
                OnChanged = delegate()
                {
                    owner.RaisePropertyChanged(name);
                };
            }
        }
    }

    public T GetValue()
    {
        return ReadValue();
    }

    public void SetValue(T value)
    {
        WriteValue(value);
    }

    protected T ReadValue()
    {
        return currentValue;
    }

    protected void WriteValue(T value)
    {
        bool changed = false;
        // A change is null to non-null, non-null to null, or two non-null values that Equals
        // reports as different; writing an equal value still stores it but raises nothing.
        if (value != null && currentValue == null)
        {
            changed = true;
        }
        else if (value == null && currentValue != null)
        {
            changed = true;
        }
        else if (value != null && currentValue != null && !value.Equals(currentValue))
        {
            changed = true;
        }
        currentValue = value;
        if (changed)
        {
            OnChanged?.Invoke();
        }
    }

    public override string ToString()
    {
        // A null value prints as an empty string.
        return currentValue?.ToString() ?? string.Empty;
    }
}
