/*
 * Wraps one value of type T and runs every subscribed parameterless handler each time the setter
 * runs, and also exposes the value untyped through GetValue and SetValue. A reentrancy flag drops
 * any assignment made from inside a handler, so handlers cannot recurse into the setter.
 */
using System;

namespace GalsaNia.Core.DataBinding
{
    public class Observable<T> : IObservable
    {
        private T value;
        private Action ValueChangedInvoker;
        private bool isSetting = false;

        public Observable(T initialValue)
        {
            this.value = initialValue;
        }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                // A set made while handlers are running is ignored. Values are not compared, so
                // assigning an equal value still notifies.
                if (isSetting) return;
                isSetting = true;
                try
                {
                    this.value = value;
                    if (ValueChangedInvoker != null) ValueChangedInvoker();
                }
                finally
                {
                    // The flag is cleared even if a handler throws, so later sets still work.
                    isSetting = false;
                }
            }
        }

        public static implicit operator T(Observable<T> observable)
        {
            return observable.Value;
        }

        public event Action ValueChanged
        {
            add
            {
                this.ValueChangedInvoker += value;
            }
            remove
            {
                this.ValueChangedInvoker -= value;
            }
        }

        public object GetValue()
        {
            return Value;
        }

        public void SetValue(object value)
        {
            Value = (T)value;
        }
    }
}
