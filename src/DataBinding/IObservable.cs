using System;

namespace GalsaNia.Core.DataBinding
{
    /// <summary>
    /// A value that can be read, set and watched without knowing its type.
    /// </summary>
    public interface IObservable
    {
        object GetValue();

        void SetValue(object value);

        event Action ValueChanged;
    }
}
