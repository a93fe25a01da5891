using System;

namespace SupportLibrary.Annotations
{
    /// <summary>
    /// Marks a parameter, return value, property or field whose value is never null. It states the
    /// contract for readers and code analysis; nothing checks it at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
