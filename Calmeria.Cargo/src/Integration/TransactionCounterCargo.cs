/*
 * Hands out a block of Count consecutive numbers starting at InitialValue, one per GetNextValue
 * call, while tracking how many remain.
 */
using System;

namespace Calmeria.Cargo.Integration
{
  [Serializable]
  public class TransactionCounterCargo
  {
    public long InitialValue { get; private set; }

    public int Count { get; private set; }

    public int Remaining { get; private set; }

    public long CurrentValue { get; private set; }

    public TransactionCounterCargo(long initialValue, int count)
    {
      InitialValue = initialValue;
      Count = count;
      Remaining = count;
      CurrentValue = initialValue;
    }

    public long GetNextValue()
    {
      var retVal = CurrentValue;
      // Checked before any state changes, so a call with none remaining throws and leaves
      // CurrentValue and Remaining as they were.
      if (Remaining < 1)
      {
        throw new IndexOutOfRangeException("No values remaining to be retrieved.");
      }

      CurrentValue++;
      // Wraps around: after 9999999999 is returned, CurrentValue becomes 1 for the next call.
      if (CurrentValue == 10000000000L)
      {
        CurrentValue = 1;
      }

      Remaining -= 1;

      return retVal;
    }
  }
}
