/*
 * Reads an auditable object's properties by reflection into values keyed by AuditLogDataKey, and
 * turns snapshots into per-key before and after entries. Property selection drops excluded names
 * and keeps only supported simple types, enums and nullable supported types. Each kept name must
 * map to a key or the read throws. AuditLogDataChanges compares the object's current GetAuditData
 * against an earlier snapshot with the same keys, while GetChangesForNew and GetChangesForDeleted
 * emit one-sided entries for non-null values.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.AuditLog
{
    public static class AuditableExtensions
    {
        /// <summary>
        /// These are property names, excluded for every object on top of the object's own exclusion
        /// list.
        /// </summary>
        private static readonly string[] DefaultExcludedTypes = { "IsNew", "IsChanged", "LastChangedBy", "LastChangeDate", "IsReadOnly" };

        /// <summary>
        /// Each recorded key gets a one-entry list, and unchanged keys are left out unless they are
        /// always-included.
        /// </summary>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> AuditLogDataChanges(this IAuditable self,
            Dictionary<AuditLogDataKey, object> originalAuditData, AuditObjectChangeOptions changeOptions = null)
        {
            var result = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
            
            var newData = self.GetAuditData();
            
            foreach (var kvp in newData)
            {
                var key = kvp.Key;
                // Keys found only in the original snapshot are ignored, while a current key
                // missing from it throws.
                if (!originalAuditData.ContainsKey(key))
                {
                    throw new InvalidOperationException(
                        $"The originalauditdata does not contain an entry for {key}. It must contain the same keys as the changed object.");
                }
            
                var oldValue = originalAuditData[key];
                var newValue = kvp.Value;
            
                var changeData = AuditLogCargoDataRaw.FromObject(oldValue, newValue);
                
                // Always-included keys are recorded even when unchanged; the == true check makes
                // missing options or a missing list count as not included.
                var auditChange = changeOptions?.AuditKeysToAlwaysInclude?.Contains(kvp.Key) == true;
                
                if (!auditChange)
                {
                    auditChange = ValueHasChanged(changeData.BeforeData, changeData.AfterData);
                }

                if (auditChange)
                {
                    result.Add(key, new List<AuditLogCargoData> { changeData });
                }
            }

            return result;
        }

        /// <summary>
        /// Null and empty count as equal, so null before and "" after is no change; other text
        /// compares ordinally, so "a" and "A" differ.
        /// </summary>
        private static bool ValueHasChanged(string beforeData, string afterData)
        {
            var changed = beforeData != afterData;

            if (changed && string.IsNullOrEmpty(beforeData) && string.IsNullOrEmpty(afterData))
            {
                changed = false;
            }

            return changed;
        }

        /// <summary>
        /// Add puts the value on the after side and Delete puts it on the before side; any other
        /// change type yields no entries.
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetChangesForNewOrDeleted(
            this IAuditable self, AuditChangeType changeType)
        {
            var result = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            var newData = self.GetAuditData();

            foreach (var kvp in newData)
            {
                var key = kvp.Key;
                // Null values are skipped before serializing, so a new or deleted object records
                // only the fields that hold something.
                if (kvp.Value == null)
                {
                    continue;
                }
                switch (changeType)
                {
                    case AuditChangeType.Add:
                        {
                            var changeData = AuditLogCargoDataRaw.FromObject(null, kvp.Value);
                            // An entry whose serialized value is null is dropped as well.
                            if (changeData.AfterData != null)
                            {
                                result.Add(key, new List<AuditLogCargoData> { changeData });
                            }
                            break;
                        }
                    case AuditChangeType.Delete:
                        {
                            var changeData = AuditLogCargoDataRaw.FromObject(kvp.Value, null);
                            if (changeData.BeforeData != null)
                            {
                                result.Add(key, new List<AuditLogCargoData> { changeData });
                            }
                            break;
                        }
                }
            }

            return result;
        }
        
        
        /// <summary>
        /// Retrieves the data of a new object of the given type
        /// It discards data which is null.
        /// </summary>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetChangesForNew(this IAuditable self)
        {
            return self.GetChangesForNewOrDeleted(AuditChangeType.Add);
        }

        /// <summary>
        /// Retrieves the data of an object of the given type which has been deleted.
        /// It discards data which is null.
        /// </summary>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetChangesForDeleted(this IAuditable self)
        {
            return self.GetChangesForNewOrDeleted(AuditChangeType.Delete);
        }

        public static IEnumerable<PropertyInfo> ListAuditableProperties(this IAuditable self)
        {
            var includedTypes = AuditLogCargoDataRaw.SupportedTypesToSerialize;
            // Union removes duplicates between the object's own exclusions and the default ones.
            var propertyNamesToExclude = self.ListPropertiesExcludedFromAudit().Union(DefaultExcludedTypes).ToArray();

            // Type.GetProperties with no arguments returns public properties, including static
            // ones.
            var properties = self.GetType().GetProperties();
            
            bool CanUsePropertyForAuditing(PropertyInfo prop)
            {
                if (propertyNamesToExclude.Contains(prop.Name)) return false;

                // Types match by short Name, so any type whose simple name is listed qualifies.
                if (includedTypes.Contains(prop.PropertyType.Name)) return true;

                // Any enum is kept, but a nullable enum passes only if the enum's own name is
                // listed, through the generic check below.
                if (prop.PropertyType.IsEnum) return true;
#pragma warning disable CA1416
                if (prop.PropertyType.IsGenericType)
                {
                    var underlying = prop.PropertyType.GetGenericTypeDefinition();
                    var parsedName = prop.PropertyType.GetGenericArguments()[0].Name;
                    // Only Nullable<X> with X's name listed qualifies; other generic types fall
                    // through to false.
                    if (underlying == typeof(Nullable<>) && Array.Exists(includedTypes, included => included == parsedName))
                    {
                        return true;
                    }
                }
#pragma warning restore CA1416
                
                return false;
            }
            
            var filteredProperties = properties.Where(CanUsePropertyForAuditing).ToList();
            
            return filteredProperties;
        }

        /// <summary>
        /// Property names must be unique, and new names will need to be added to audit log data key mapper
        /// </summary>
        public static Dictionary<AuditLogDataKey, object> GetProperties(this IAuditable self)
        {
            // Reads each kept property's current value, nulls included. An unmapped name throws
            // NotSupportedException, and two properties resolving to the same key throw
            // ArgumentException from Add.
            var relevantProperties = self.ListAuditableProperties();
            var result = new Dictionary<AuditLogDataKey, object>();
            foreach (var prop in relevantProperties)
            {
                var propertyName = prop.Name;
                object value = prop.GetValue(self);

                var key = ParseAuditLogDataKeyFromPropertyNameAndThrowIfNotPossible(propertyName);

                result.Add(key, value);
            }

            return result;
        }

        /// <summary>
        /// Property names must be unique, and new names will need to be added to audit log data key mapper
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns>The mapped audit log data key or null</returns>
        public static AuditLogDataKey? TryParseAuditLogDataKeyFromPropertyName(string propertyName)
        {
            // Mapper entries take precedence over an enum member of the same name.
            if (AuditLogDataKeyMapper.Map.TryGetValue(propertyName, out var auditLogDataKey))
            {
                return auditLogDataKey;
            }
            
            // Contains on the names array is case-sensitive, so the case-insensitive Parse only
            // ever sees exact member names.
            if (Enum.GetNames(typeof(AuditLogDataKey)).Contains(propertyName))
            {
                return (AuditLogDataKey)Enum.Parse(typeof(AuditLogDataKey), propertyName, true);
            }
            return null;   
        }
        
        
        /// <summary>
        /// Turns a failed lookup into a NotSupportedException that names the property.
        /// </summary>
        private static AuditLogDataKey ParseAuditLogDataKeyFromPropertyNameAndThrowIfNotPossible(string propertyName)
        {
            var nullableKey = TryParseAuditLogDataKeyFromPropertyName(propertyName);
            if (nullableKey != null)
            {
                return (AuditLogDataKey) nullableKey;
            }
            
            throw new NotSupportedException(propertyName + " does not have a valid AuditLogDataKey mapping or enum");
        }
    }
}
