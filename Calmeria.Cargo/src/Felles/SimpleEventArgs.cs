/*
 * Carries a single value of any type as event data. The value is fixed at construction and exposed
 * read-only.
 */
using System;
using System.ComponentModel;

namespace Calmeria.Cargo.Felles
{
    [Serializable]
    [ImmutableObject(true)]
    public class SimpleEventArgs<T> : EventArgs
    {
        private readonly T _value;

        public T Value { get { return _value; } }

        public SimpleEventArgs(T message)
        {
            _value = message;
        }
    }
}
