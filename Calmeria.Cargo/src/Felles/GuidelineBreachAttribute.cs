/*
 * Tags code with a breach kind and a reason text, both set once in the constructor and readable
 * only through getters.
 */
using System;

namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// With AllowMultiple false, a target can carry at most one such tag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    [Serializable]
    public class GuidelineBreachAttribute : Attribute
    {
        private readonly GuidelineBreachEnum _type;
        public string Reason => _reason;
        private readonly string _reason;
        
        public GuidelineBreachAttribute(GuidelineBreachEnum breachType, string reason)
        {
            _reason = reason;
            _type = breachType;
        }

        public GuidelineBreachEnum BreachType => _type;
    }
}
