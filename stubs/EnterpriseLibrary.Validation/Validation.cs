// Stand-in for the package EnterpriseLibrary.Validation (namespace Microsoft.Practices.EnterpriseLibrary.Validation),
// which no registry serves. Written from this code's callers: Validation.Validate, ValidationResults,
// ValidationResult, CompositionType and the Validator base the results refer to.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>How the validators on one member are combined.</summary>
    public enum CompositionType
    {
        And,
        Or
    }

    /// <summary>One failed rule: its message, the member key, the object checked and any nested failures.</summary>
    public class ValidationResult
    {
        private readonly List<ValidationResult> _nestedValidationResults;

        public ValidationResult(string message, object target, string key, string tag, Validator validator)
            : this(message, target, key, tag, validator, null)
        {
        }

        public ValidationResult(string message, object target, string key, string tag, Validator validator, IEnumerable<ValidationResult> nestedValidationResults)
        {
            Message = message;
            Target = target;
            Key = key;
            Tag = tag;
            Validator = validator;
            _nestedValidationResults = nestedValidationResults == null ? new List<ValidationResult>() : nestedValidationResults.ToList();
        }

        public string Message { get; }
        public object Target { get; }
        public string Key { get; }
        public string Tag { get; }
        public Validator Validator { get; }
        public IEnumerable<ValidationResult> NestedValidationResults { get { return _nestedValidationResults; } }
    }

    /// <summary>The failures of one validation run; valid when it holds none.</summary>
    public class ValidationResults : IEnumerable<ValidationResult>
    {
        private readonly List<ValidationResult> _results = new List<ValidationResult>();

        public bool IsValid { get { return _results.Count == 0; } }

        public void AddResult(ValidationResult validationResult)
        {
            _results.Add(validationResult);
        }

        public void AddAllResults(IEnumerable<ValidationResult> sourceValidationResults)
        {
            _results.AddRange(sourceValidationResults);
        }

        public IEnumerator<ValidationResult> GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A rule built from a validator attribute; it adds a result for each failure it finds.</summary>
    public abstract class Validator
    {
        internal Validator(string messageTemplate)
        {
            MessageTemplate = messageTemplate;
        }

        public string MessageTemplate { get; }

        /// <summary>Checks the value of member <paramref name="key"/> of <paramref name="target"/>.</summary>
        internal abstract void DoValidate(object value, object target, string key, ValidationContext context, ValidationResults results);

        internal void LogFailure(ValidationResults results, object value, object target, string key, object[] extraArguments, IEnumerable<ValidationResult> nested = null)
        {
            results.AddResult(new ValidationResult(FormatMessage(value, key, extraArguments), target, key, null, this, nested));
        }

        /// <summary>Fills the template: {0} the value, {1} the member key, {2} the tag, {3}... the rule's own arguments.</summary>
        internal string FormatMessage(object value, string key, object[] extraArguments)
        {
            // Slot {2}, the tag, is always null in this stub, and no result carries a tag; in
            // Enterprise Library the validator's Tag fills it.
            var arguments = new List<object> { value, key, null };
            if (extraArguments != null) arguments.AddRange(extraArguments);
            // Only plain {n} placeholders are filled, and an index past the arguments is left as
            // written. Enterprise Library formats with string.Format, which applies specifiers
            // such as {0:d} and throws on an index out of range.
            return System.Text.RegularExpressions.Regex.Replace(MessageTemplate ?? string.Empty, @"\{(\d+)\}", m =>
            {
                var index = int.Parse(m.Groups[1].Value);
                return index < arguments.Count ? Convert.ToString(arguments[index], System.Globalization.CultureInfo.CurrentCulture) : m.Value;
            });
        }
    }

    /// <summary>State of one Validate call: the objects already checked, so a cycle of references ends.</summary>
    internal sealed class ValidationContext
    {
        private readonly HashSet<object> _visited = new HashSet<object>(ReferenceComparer.Instance);

        internal bool Enter(object target)
        {
            return target.GetType().IsValueType || _visited.Add(target);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }
    }

    /// <summary>Checks an object against the validator attributes on its properties and fields and its self-validation methods.</summary>
    public static class Validation
    {
        private static readonly ConcurrentDictionary<Type, TypeRules> Rules = new ConcurrentDictionary<Type, TypeRules>();

        public static ValidationResults Validate<T>(T target)
        {
            var results = new ValidationResults();
            if (target != null) ValidateObject(target, new ValidationContext(), results);
            return results;
        }

        internal static void ValidateObject(object target, ValidationContext context, ValidationResults results)
        {
            if (!context.Enter(target)) return;
            var rules = Rules.GetOrAdd(target.GetType(), type => new TypeRules(type));
            foreach (var member in rules.Members)
            {
                var value = member.GetValue(target);
                if (value == null && member.IgnoreNulls) continue;
                member.Validator.DoValidate(value, target, member.Name, context, results);
            }
            foreach (var method in rules.SelfValidationMethods)
            {
                try
                {
                    method.Invoke(target, new object[] { results });
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        /// <summary>The rules of one type, read once by reflection.</summary>
        private sealed class TypeRules
        {
            internal readonly List<MemberRule> Members = new List<MemberRule>();
            internal readonly List<MethodInfo> SelfValidationMethods = new List<MethodInfo>();

            internal TypeRules(Type type)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var seenNames = new HashSet<string>();
                var seenMethods = new HashSet<MethodInfo>();
                for (var level = type; level != null && level != typeof(object); level = level.BaseType)
                {
                    foreach (var property in level.GetProperties(flags))
                    {
                        if (property.GetIndexParameters().Length > 0 || property.GetGetMethod(true) == null || !seenNames.Add(property.Name)) continue;
                        AddMember(property, property.Name, property.GetValue);
                    }
                    foreach (var field in level.GetFields(flags))
                    {
                        if (seenNames.Add(field.Name)) AddMember(field, field.Name, field.GetValue);
                    }
                    if (!level.IsDefined(typeof(HasSelfValidationAttribute), false)) continue;
                    foreach (var method in level.GetMethods(flags))
                    {
                        var parameters = method.GetParameters();
                        if (!method.IsDefined(typeof(SelfValidationAttribute), false) || parameters.Length != 1 || parameters[0].ParameterType != typeof(ValidationResults)) continue;
                        if (seenMethods.Add(method.GetBaseDefinition())) SelfValidationMethods.Add(method);
                    }
                }
            }

            private void AddMember(MemberInfo member, string name, Func<object, object> getValue)
            {
                var attributes = Attribute.GetCustomAttributes(member, true);
                var validators = attributes.OfType<ValidatorAttribute>()
                    .Where(a => string.IsNullOrEmpty(a.Ruleset))
                    .Select(a => a.CreateValidator())
                    .ToList();
                if (validators.Count == 0) return;
                var composition = attributes.OfType<ValidatorCompositionAttribute>().FirstOrDefault(a => string.IsNullOrEmpty(a.Ruleset));
                var validator = composition == null || validators.Count == 1 && composition.CompositionType == CompositionType.And
                    ? (validators.Count == 1 ? validators[0] : new AndValidator(validators))
                    : composition.CreateValidator(validators);
                Members.Add(new MemberRule(name, getValue, validator, attributes.OfType<IgnoreNullsAttribute>().Any()));
            }
        }

        private sealed class MemberRule
        {
            private readonly Func<object, object> _getValue;

            internal MemberRule(string name, Func<object, object> getValue, Validator validator, bool ignoreNulls)
            {
                Name = name;
                _getValue = getValue;
                Validator = validator;
                IgnoreNulls = ignoreNulls;
            }

            internal string Name { get; }
            internal Validator Validator { get; }
            internal bool IgnoreNulls { get; }

            internal object GetValue(object target)
            {
                try
                {
                    return _getValue(target);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
        }
    }

    /// <summary>All inner rules must hold; each failure is reported.</summary>
    internal sealed class AndValidator : Validator
    {
        private readonly List<Validator> _validators;

        internal AndValidator(List<Validator> validators) : base(null)
        {
            _validators = validators;
        }

        internal override void DoValidate(object value, object target, string key, ValidationContext context, ValidationResults results)
        {
            foreach (var validator in _validators) validator.DoValidate(value, target, key, context, results);
        }
    }

    /// <summary>One inner rule must hold; else one failure is reported, holding the inner ones as nested results.</summary>
    internal sealed class OrValidator : Validator
    {
        private readonly List<Validator> _validators;

        internal OrValidator(List<Validator> validators, string messageTemplate) : base(messageTemplate)
        {
            _validators = validators;
        }

        internal override void DoValidate(object value, object target, string key, ValidationContext context, ValidationResults results)
        {
            var failures = new List<ValidationResult>();
            foreach (var validator in _validators)
            {
                var inner = new ValidationResults();
                validator.DoValidate(value, target, key, context, inner);
                if (inner.IsValid) return;
                failures.AddRange(inner);
            }
            var message = MessageTemplate == null
                ? string.Join("; ", failures.Select(f => f.Message).Distinct())
                : FormatMessage(value, key, null);
            results.AddResult(new ValidationResult(message, target, key, null, this, failures));
        }
    }
}
