using System;

namespace SupportLibrary.Data
{
    /// <summary>
    /// One value in an object of its own, e.g. as a parameter object whose property Value is bound by name.
    /// </summary>
    [Serializable]
    public class ValueContainer<T>
    {
        public ValueContainer()
        {
        }

        public ValueContainer(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
