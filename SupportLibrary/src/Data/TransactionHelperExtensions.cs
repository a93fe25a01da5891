using System;

namespace SupportLibrary.Data
{
    /// <summary>
    /// The extension forms of DataHelper's transaction methods. They can be called on a null
    /// transaction: DataHelper then creates one, which the caller owns.
    /// </summary>
    public static class TransactionHelperExtensions
    {
        public static ITransactionHelper GetTransactionObject(this ITransactionHelper transaction)
        {
            return DataHelper.GetTransactionObject(transaction);
        }

        public static T TransactionWrapper<T>(this ITransactionHelper transaction, Func<ITransactionHelper, T> func)
        {
            return DataHelper.TransactionWrapper(transaction, func);
        }

        public static void TransactionWrapper(this ITransactionHelper transaction, Action<ITransactionHelper> action)
        {
            DataHelper.TransactionWrapper(transaction, action);
        }
    }
}
