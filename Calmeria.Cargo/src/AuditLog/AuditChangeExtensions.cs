/*
 * Builds audit change maps, keyed by AuditLogDataKey, from the before and after states of single
 * objects and of lists. The object overload picks creation, deletion or update from which side is
 * default. It gets the entries from AuditableExtensions, merges any extra maps from the options,
 * and then empties the map when it holds only unchanged always-included keys. The list overload
 * splits items into added, deleted and matched-by-equality, builds one map per kind under the
 * option keys, and merges them; the merge throws when two maps share a key. A separate overload
 * diffs plain equatable values into indexed entries under one key.
 */
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.AuditLog
{ 
    public static class AuditChangeExtensions
    {
        /// <summary>
        /// Gets the changes for a list of objects (all with the same AuditLogDataKey)
        /// </summary>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditChanges<T>(this List<T> original, AuditLogDataKey key, List<T> updated) where T : System.IEquatable<T>
        {
            // The cast makes the IEnumerable overload the only applicable one; passing the List as
            // it is would bind back to this method and recurse without end.
            return GetAuditChanges(original, key, (IEnumerable<T>)updated);
        }
        
        /// <summary>
        /// Gets the changes for a list of objects (all with the same AuditLogDataKey)
        /// </summary>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditChanges<T>(this IEnumerable<T> original, AuditLogDataKey key, IEnumerable<T> updated) where T : System.IEquatable<T>
        {
            // Except is set-based on T's equality, so an item present on both sides yields
            // nothing, and duplicates within one side collapse to one entry. Example: original [A,
            // B] and updated [B, C, C] give added [C] and removed [A].
            var added = updated.Except(original);
            var removed = original.Except(updated);
            
            // Added items get no before value and removed items no after value; added entries come
            // first, then removed ones, and Union drops entries its equality treats as duplicates.
            var changedWhereThereIsNowInformationAboutWhatWasThereBefore = added.Select(x => AuditLogCargoDataRaw.FromObject(null, x)).Union(removed.Select(x => AuditLogCargoDataRaw.FromObject(x, null))).ToList();
            
            var result = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            // No change is signalled by an empty dictionary, not by a key with an empty list.
            if (changedWhereThereIsNowInformationAboutWhatWasThereBefore.Count == 0)
            {
                return result;
            }

            // Suffixes number the entries in order so each is distinct under the single key: two
            // added and one removed give "0", "1" and "2".
            var i = 0;
            foreach (var data in changedWhereThereIsNowInformationAboutWhatWasThereBefore)
            {
                data.Suffix = i.ToString();
                i++;    
            }
            
            result.Add(key, changedWhereThereIsNowInformationAboutWhatWasThereBefore.Select(x => x as AuditLogCargoData).ToList());
            return result;
        }
        
        /// <summary>
        ///  Gets the changes between the properties of the originally fetched object and the object which has been updated.
        ///  If original is null it returns all properties of updated, if updated is null all properties of original.
        /// </summary>
        /// <param name="original"></param>
        /// <param name="updated"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns>The changed data per AuditLogDataKey</returns>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            GetAuditChanges<T>(this T original, T updated) where T : IAuditable
        {
            // Null options mean no event, no extra maps and no always-included keys, so only the
            // per-key map is worth returning.
            var auditables = original.GetAuditChanges(updated, null);
            return auditables.ChangedData;
        }

        /// <summary>
        /// Gets the data for the object AND sets the data map to add and the event for changes
        /// </summary>
        public static AuditChangeResult
            GetAuditChanges<T>(this T original, T updated, AuditObjectChangeOptions changeOptions)
            where T : IAuditable
        {
            AuditChangeResult result;
            // default(T) stands for an absent object: only updated present means creation, and
            // only original present means deletion.
            if (Equals(original, default(T)) && !Equals(updated, default(T)))
            {
                // Creation records every non-null value of the new object, paired with the
                // creation event.
                result = new AuditChangeResult(changeOptions?.CreatedEvent,  updated.GetChangesForNew());
            }
            else if (!Equals(original, default(T)) && Equals(updated, default(T)))
            {
                result = original.GetAuditChangeResultForDeletion(changeOptions);
            }
            else
            {
                // When both objects exist, current values are diffed against the original
                // snapshot, which must hold every key the updated object reports.
                var cargo = updated.AuditLogDataChanges(original.GetAuditData(), changeOptions);
                result = new AuditChangeResult(changeOptions?.ChangeEvent, cargo);
            }
            
            // Extra maps are merged before the clearing step below, so real changes in them keep
            // the whole result from being cleared.
            if (result.CanCombineDataDictionaries(changeOptions))
            {
                result.ChangedData = result.ChangedData.ListCombinedDataDictionaries(changeOptions?.DataMapsToAdd.ToArray() ?? new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>[]{});
            }

            // Clearing runs only for updates or when no event is set; creation and deletion
            // results that carry their own events keep their entries.
            if (!result.EventType.HasValue || result.EventType == changeOptions?.ChangeEvent)
            {
                result.ChangedData =
                    result.ChangedData.GetClearedDataMapIfOnlyKeysAddedWereMadeToIdentityTheObject(changeOptions);
            }

            return result;
        }
        
        
        /// <summary>
        /// Gets the changes between two lists of cargos which have the AuditableExtensions
        /// </summary>
        /// <param name="originalItems">A list of original items</param>
        /// <param name="updatedItems">A list of the items after</param>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditChangesForList<T>(
            this IEnumerable<T> originalItems, IEnumerable<T> updatedItems, AuditListChangeOptions changeOptions)
            where T : IAuditable, System.IEquatable<T>
        {
            // Items are paired across the lists by T's IEquatable equality, so identity comes from
            // Equals and field changes come from the per-item diff.
            var added = originalItems.GetAddedListItems(updatedItems, changeOptions);
            var deleted = originalItems.GetDeletedListItems(updatedItems, changeOptions);
            var updated = originalItems.GetUpdatedListItems(updatedItems, changeOptions);

            // A kind with no entries yields an empty map and adds no key; if two kinds share a key
            // and both have entries, the merge throws.
            return added.ListCombinedDataDictionaries(deleted, updated);
        }
        
        /// <summary>
        /// Returns a new dictionary with original's entries followed by each map's in order; value
        /// lists are shared, not copied, and a key appearing twice throws ArgumentException from
        /// Dictionary.Add.
        /// </summary>
        public static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> ListCombinedDataDictionaries(
            this Dictionary<AuditLogDataKey, List<AuditLogCargoData>> original, params Dictionary<AuditLogDataKey, List<AuditLogCargoData>>[] dataMapsToCombine)
        {
            var resultingMap = original.ToDictionary(x => x.Key, x => x.Value);

            dataMapsToCombine.SelectMany(x => x).ToList()
                .ForEach(x =>
                {
                    resultingMap.Add(x.Key, x.Value);
                });
            
            return resultingMap;
        }
        
        /// <summary>
        /// Retrieves the data map describing the different changes in the list
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditDataMapForItemsOfChangeType(
            AuditLogDataKey dataKey, IEnumerable<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>> auditItems)
        {
            // Each item's map is flattened into (key, before, after) objects and wrapped as one
            // raw cargo entry, and ids count only items that produced entries. Example: item maps
            // with 0, 2 and 1 entries give two cargo entries with ids 0 and 1.
            var auditCargoData = new List<AuditLogCargoData>();
            var id = 0;
            foreach (var dict in auditItems)
            {
                var rawItems = dict.SelectMany(x => x.Value.Select(y => new AuditLogDataObject(x.Key, y.BeforeData, y.AfterData))).ToList();

                if (rawItems.Count == 0)
                {
                    continue;
                }

                var cargoRaw = new AuditLogCargoDataRaw(rawItems, id);
                auditCargoData.Add(cargoRaw);
                id++;
            }

            // An empty map here lets the caller's merge add no key for this kind.
            if (auditCargoData.Count == 0)
            {
                return new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
            }
            return new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>{{dataKey, auditCargoData}};
        }

        /// <summary>
        /// With always-included keys set, an update whose entries all have equal before and after
        /// data recorded only those forced keys, so the whole map is emptied; an empty input also
        /// returns empty.
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetClearedDataMapIfOnlyKeysAddedWereMadeToIdentityTheObject(
            this Dictionary<AuditLogDataKey, List<AuditLogCargoData>> allData, AuditObjectChangeOptions changeOptions)
        {
            if ((changeOptions?.AuditKeysToAlwaysInclude).IsNullOrEmpty())
            {
                return allData;
            }

            var before = allData.Values.SelectMany(x => x).All(x => x.BeforeData == x.AfterData);
            
            return before 
                ? new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>() 
                : allData;
        }
        

        /// <summary>
        /// The deletion snapshot is narrowed to the always-included keys when any are given;
        /// otherwise every non-null value is kept.
        /// </summary>
        private static AuditChangeResult GetAuditChangeResultForDeletion<T>(this T original, AuditObjectChangeOptions changeOptions) where T : IAuditable
        {
            // get changes for deletion
            var cargoDeleted = original.GetChangesForDeleted();

            if (changeOptions?.AuditKeysToAlwaysInclude != null && changeOptions.AuditKeysToAlwaysInclude.Any())
            {
                // Keys are copied to a list first because removing from a Dictionary while
                // enumerating its Keys throws.
                foreach (var key in cargoDeleted.Keys.ToList())
                {
                    if (!changeOptions.AuditKeysToAlwaysInclude.Contains(key))
                    {
                        cargoDeleted.Remove(key);
                    }
                }
            }
            
            return new AuditChangeResult(changeOptions?.DeletedEvent, cargoDeleted);
        }
        
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetUpdatedListItems<T>(this IEnumerable<T> originalItems, IEnumerable<T> updatedItems, AuditListChangeOptions changeOptions) where T : IAuditable, System.IEquatable<T>
        {
            var auditApplicableItemChanges = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>>();
            var updatedOptions = AuditObjectChangeOptions.FromAuditListChangeOptions(changeOptions);
            foreach (var originalItem in originalItems)
            {
                // Matching uses T's Equals and takes the first equal updated item, scanning the
                // whole updated list for each original.
                var updatedItem = updatedItems.FirstOrDefault(x => x.Equals(originalItem));
                
                // No match means the item was deleted, which GetDeletedListItems covers.
                if(Equals(updatedItem, default(T)))
                {
                    continue;
                }

                var auditChanges = originalItem.GetAuditChanges(updatedItem, updatedOptions);
                // Maps may be empty here; empty ones are skipped when the change-type map is
                // built.
                auditApplicableItemChanges.Add(auditChanges.ChangedData);
            }
            
            return GetAuditDataMapForItemsOfChangeType(changeOptions.ChangedKey, auditApplicableItemChanges);
        }
        
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetDeletedListItems<T>(
            this IEnumerable<T> originalItems, IEnumerable<T> updatedItems, AuditListChangeOptions changeOptions)
            where T : IAuditable, System.IEquatable<T>
        {
            // Originals with no equal updated item count as deleted, and each contributes its
            // non-null values as before data.
            var objectsDeleted = originalItems.Where(x => !updatedItems.Any(y => y.Equals(x)))
                .Select(x => x.GetChangesForDeleted()).ToList();

            return GetAuditDataMapForItemsOfChangeType(changeOptions.DeletedKey, objectsDeleted);
        }

        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAddedListItems<T>(this IEnumerable<T> originalItems, IEnumerable<T> updatedItems, AuditListChangeOptions changeOptions) where T : IAuditable, System.IEquatable<T>
        {
            // Updated items with no equal original count as new, and each contributes its non-null
            // values as after data.
            var addedObjects = updatedItems.Where(x => !originalItems.Any(y => y.Equals(x)))
                .Select(x => x.GetChangesForNew()).ToList();
            
            return GetAuditDataMapForItemsOfChangeType(changeOptions.CreatedKey, addedObjects);
        }
        
        private static bool CanCombineDataDictionaries(this AuditChangeResult changeResult, AuditObjectChangeOptions changeOptions)
        {
            // Nothing is merged when the options or DataMapsToAdd are missing or empty; this also
            // ensures both are non-null below.
            if (!(changeOptions?.DataMapsToAdd?.Count > 0))
            {
                return false;
            }

            // A deletion already narrowed to always-included keys stays narrowed. The comparison
            // is on nullable values, so when DeletedEvent is unset, a result with no event also
            // matches here.
            if (changeResult.EventType == changeOptions.DeletedEvent &&
                changeOptions.AuditKeysToAlwaysInclude?.Count > 0)
            {
                return false;
            }

            return true;
        }
    }
}
