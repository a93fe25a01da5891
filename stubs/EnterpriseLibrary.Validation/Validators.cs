// Stand-in for the package EnterpriseLibrary.Validation (namespace Microsoft.Practices.EnterpriseLibrary.Validation.Validators),
// which no registry serves. Written from this code's callers: the validator attributes the cargo classes carry
// (RangeValidator, StringLengthValidator, DateTimeRangeValidator, RegexValidator, ObjectValidator,
// ValidatorComposition, IgnoreNulls, HasSelfValidation, SelfValidation) with the constructor forms and named
// properties used there. Validation.Validate reads them and runs the checks below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Validation.Validators
{
    public enum RangeBoundaryType
    {
        Inclusive,
        Exclusive
    }

    /// <summary>
    /// The message and rule-set settings shared by the validator attributes. The message is MessageTemplate when given,
    /// else the string resource MessageTemplateResourceName of MessageTemplateResourceType, else the rule's own text.
    /// </summary>
    public abstract class BaseValidationAttribute : Attribute
    {
        public string MessageTemplate { get; set; }
        public string MessageTemplateResourceName { get; set; }
        public Type MessageTemplateResourceType { get; set; }
        public string Ruleset { get; set; }

        internal string GetMessageTemplate(string defaultTemplate)
        {
            if (MessageTemplate != null) return MessageTemplate;
            if (MessageTemplateResourceType != null && !string.IsNullOrEmpty(MessageTemplateResourceName))
            {
                var text = ReadResource(MessageTemplateResourceType, MessageTemplateResourceName);
                if (!string.IsNullOrEmpty(text)) return text;
            }
            return defaultTemplate;
        }

        private static string ReadResource(Type resourceType, string name)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var property = resourceType.GetProperty(name, flags);
            if (property != null && property.PropertyType == typeof(string)) return (string)property.GetValue(null);
            var manager = resourceType.GetProperty("ResourceManager", flags)?.GetValue(null) as System.Resources.ResourceManager;
            return manager?.GetString(name);
        }
    }

    /// <summary>An attribute that puts one rule on a property or field.</summary>
    public abstract class ValidatorAttribute : BaseValidationAttribute
    {
        internal abstract Validator CreateValidator();
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RangeValidatorAttribute : ValidatorAttribute
    {
        private readonly IComparable _lowerBound;
        private readonly RangeBoundaryType _lowerBoundType;
        private readonly IComparable _upperBound;
        private readonly RangeBoundaryType _upperBoundType;

        public RangeValidatorAttribute(int lowerBound, RangeBoundaryType lowerBoundType, int upperBound, RangeBoundaryType upperBoundType)
            : this((IComparable)lowerBound, lowerBoundType, upperBound, upperBoundType)
        {
        }

        public RangeValidatorAttribute(long lowerBound, RangeBoundaryType lowerBoundType, long upperBound, RangeBoundaryType upperBoundType)
            : this((IComparable)lowerBound, lowerBoundType, upperBound, upperBoundType)
        {
        }

        public RangeValidatorAttribute(double lowerBound, RangeBoundaryType lowerBoundType, double upperBound, RangeBoundaryType upperBoundType)
            : this((IComparable)lowerBound, lowerBoundType, upperBound, upperBoundType)
        {
        }

        private RangeValidatorAttribute(IComparable lowerBound, RangeBoundaryType lowerBoundType, IComparable upperBound, RangeBoundaryType upperBoundType)
        {
            _lowerBound = lowerBound;
            _lowerBoundType = lowerBoundType;
            _upperBound = upperBound;
            _upperBoundType = upperBoundType;
        }

        internal override Validator CreateValidator()
        {
            return new RangeCheck(GetMessageTemplate("The value of {1} must be between {3} and {5}."),
                _lowerBound, _lowerBoundType, _upperBound, _upperBoundType, NumberOrder);
        }

        /// <summary>
        /// Orders two numbers: whole numbers as long (so long.MaxValue keeps its exact value), any other pair as double.
        /// </summary>
        private static int NumberOrder(object value, IComparable bound)
        {
            if (IsWholeNumber(value) && IsWholeNumber(bound))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture).CompareTo(Convert.ToInt64(bound, CultureInfo.InvariantCulture));
            return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(bound, CultureInfo.InvariantCulture));
        }

        private static bool IsWholeNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is sbyte || value is ushort || value is uint;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class DateTimeRangeValidatorAttribute : ValidatorAttribute
    {
        private readonly DateTime _lowerBound;
        private readonly DateTime _upperBound;

        /// <summary>Both bounds are ISO date or date-time texts and both are inclusive.</summary>
        public DateTimeRangeValidatorAttribute(string lowerBound, string upperBound)
        {
            _lowerBound = DateTime.Parse(lowerBound, CultureInfo.InvariantCulture);
            _upperBound = DateTime.Parse(upperBound, CultureInfo.InvariantCulture);
        }

        internal override Validator CreateValidator()
        {
            return new RangeCheck(GetMessageTemplate("The value of {1} must be between {3} and {5}."),
                _lowerBound, RangeBoundaryType.Inclusive, _upperBound, RangeBoundaryType.Inclusive,
                (value, bound) => ((DateTime)value).CompareTo((DateTime)bound));
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class StringLengthValidatorAttribute : ValidatorAttribute
    {
        private readonly int _lowerBound;
        private readonly int _upperBound;

        /// <summary>The length must lie between both bounds, each inclusive.</summary>
        public StringLengthValidatorAttribute(int lowerBound, int upperBound)
        {
            _lowerBound = lowerBound;
            _upperBound = upperBound;
        }

        internal override Validator CreateValidator()
        {
            return new StringLengthCheck(GetMessageTemplate("The length of {1} must be between {3} and {5} characters."), _lowerBound, _upperBound);
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RegexValidatorAttribute : ValidatorAttribute
    {
        private readonly string _pattern;

        public RegexValidatorAttribute(string pattern)
        {
            _pattern = pattern;
        }

        internal override Validator CreateValidator()
        {
            return new RegexCheck(GetMessageTemplate("The value of {1} does not match the pattern {3}."), new Regex(_pattern));
        }
    }

    /// <summary>Checks the member's value by the rules of its own type (its attributes and self-validation), recursively.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ObjectValidatorAttribute : ValidatorAttribute
    {
        internal override Validator CreateValidator()
        {
            return new ObjectCheck();
        }
    }

    /// <summary>Combines the validators on the same member: And (all must hold) or Or (one must hold).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidatorCompositionAttribute : BaseValidationAttribute
    {
        public ValidatorCompositionAttribute(CompositionType compositionType)
        {
            CompositionType = compositionType;
        }

        public CompositionType CompositionType { get; }

        internal Validator CreateValidator(List<Validator> validators)
        {
            return CompositionType == CompositionType.Or
                ? new OrValidator(validators, GetMessageTemplate(null))
                : new AndValidator(validators);
        }
    }

    /// <summary>A null value of the member passes; its validators only check values that are set.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreNullsAttribute : Attribute
    {
    }

    /// <summary>Marks a class whose [SelfValidation] methods Validation.Validate runs.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class HasSelfValidationAttribute : Attribute
    {
    }

    /// <summary>Marks a method <c>void M(ValidationResults results)</c> that adds its own failures.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SelfValidationAttribute : Attribute
    {
    }

    /// <summary>A value between two bounds. A null value fails (put IgnoreNulls on the member to let it pass).</summary>
    internal sealed class RangeCheck : Validator
    {
        private readonly IComparable _lowerBound;
        private readonly RangeBoundaryType _lowerBoundType;
        private readonly IComparable _upperBound;
        private readonly RangeBoundaryType _upperBoundType;
        private readonly Func<object, IComparable, int> _order;

        internal RangeCheck(string messageTemplate, IComparable lowerBound, RangeBoundaryType lowerBoundType,
            IComparable upperBound, RangeBoundaryType upperBoundType, Func<object, IComparable, int> order)
            : base(messageTemplate)
        {
            _lowerBound = lowerBound;
            _lowerBoundType = lowerBoundType;
            _upperBound = upperBound;
            _upperBoundType = upperBoundType;
            _order = order;
        }

        internal override void DoValidate(object value, object target, string key, ValidationContext context, ValidationResults results)
        {
            if (value == null || !Within(value))
                LogFailure(results, value, target, key, new object[] { _lowerBound, _lowerBoundType, _upperBound, _upperBoundType });
        }

        private bool Within(object value)
        {
            var belowLower = _order(value, _lowerBound);
            var belowUpper = _order(value, _upperBound);
            var aboveLowerOk = _lowerBoundType == RangeBoundaryType.Inclusive ? belowLower >= 0 : belowLower > 0;
            var belowUpperOk = _upperBoundType == RangeBoundaryType.Inclusive ? belowUpper <= 0 : belowUpper < 0;
            return aboveLowerOk && belowUpperOk;
        }
    }

    /// <summary>A text whose length lies between two inclusive bounds. A null text fails.</summary>
    internal sealed class StringLengthCheck : Validator
    {
        private readonly int _lowerBound;
        private readonly int _upperBound;

        internal StringLengthCheck(string messageTemplate, int lowerBound, int upperBound) : base(messageTemplate)
        {
            _lowerBound = lowerBound;
            _upperBound = upperBound;
        }

        internal override void DoValidate(object value, object target, string key, ValidationContext context, ValidationResults results)
        {
            var text = value as string;
            if (text == null || text.Length < _lowerBound || text.Length > _upperBound)
                LogFailure(results, value, target, key, new object[] { _lowerBound, RangeBoundaryType.Inclusive, _upperBound, RangeBoundaryType.Inclusive });
        }
    }

    /// <summary>A text the pattern matches; any other value is checked by its invariant string form. A null value fails.</summary>
    internal sealed class RegexCheck : Validator
    {
        private readonly Regex _regex;

        internal RegexCheck(string messageTemplate, Regex regex) : base(messageTemplate)
        {
            _regex = regex;
        }

        internal override void DoValidate(object value, object target, string key, ValidationContext context, ValidationResults results)
        {
            var text = value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value == null || !_regex.IsMatch(text))
                LogFailure(results, value, target, key, new object[] { _regex.ToString() });
        }
    }

    /// <summary>The value's own rules; their failures are added as they are. A null value has no rules to break.</summary>
    internal sealed class ObjectCheck : Validator
    {
        internal ObjectCheck() : base(null)
        {
        }

        internal override void DoValidate(object value, object target, string key, ValidationContext context, ValidationResults results)
        {
            if (value != null) Validation.ValidateObject(value, context, results);
        }
    }
}
