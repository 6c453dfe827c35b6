using System;
using System.Collections.Generic;

/// <summary>
/// A value that tells its listeners when it changes. Setting the same value again raises nothing.
/// </summary>
public class Observable<T>
{
    private T value;

    /// <summary>
    /// Raised after Value changed, with the new value.
    /// </summary>
    public event Action<T> OnChanged;

    public Observable(T initialValue)
    {
        value = initialValue;
    }

    public T Value
    {
        get
        {
            return value;
        }
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value))
            {
                return;
            }
            this.value = value;
            if (OnChanged != null)
            {
                OnChanged(value);
            }
        }
    }
}
