/*
 * Adds the insert column list and a callback for returned ids to the shared batch settings.
 */
using SupportLibrary.Data;
using System;
using System.Collections.Generic;

namespace Calmeria.DataAccess
{   
    public class BatchInsertOptions<ItemType, IdType>: BatchOptions<ItemType>
    {
        /// <summary>
        /// Properties ["A","B"] give "A, B". That text is used as both the INSERT column list and
        /// the VALUES alias.
        /// </summary>
        public string GetCombinedProperties() 
        {
            return string.Join(", ", Properties);
        }

        /// <summary>
        /// Receives each returned id together with the item at the same Items position, counted
        /// across batches. If null, the ids are skipped.
        /// </summary>
        public Action<ItemType, IdType> OnNewId { get; set; }

        /// <summary>
        /// BatchSize is not copied, so the result uses the default of 2.
        /// </summary>
        public static BatchInsertOptions<ItemType, IdType> FromBase(BatchOptions<ItemType> baseOptions, List<ItemType> items, Action<ItemType, IdType> onNewId = null) 
        {
            return new BatchInsertOptions<ItemType, IdType>
            {    
                Items = items,
                IdProperty = baseOptions.IdProperty,
                GetParametersFromObject = baseOptions.GetParametersFromObject,
                GetDynamicParametersFromObject = baseOptions.GetDynamicParametersFromObject,
                Properties = baseOptions.Properties,
                TableName = baseOptions.TableName,
                OnNewId = onNewId
            };
        }
    }
}
