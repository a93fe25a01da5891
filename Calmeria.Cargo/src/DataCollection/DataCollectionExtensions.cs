/*
 * Extension methods that split a stream name made of a prefix plus two digits, as in "line07",
 * into its number (7) and its prefix ("line"). Both apply the same checks and throw
 * NotSupportedException when the name is shorter than three characters or its last two characters
 * do not parse as an int.
 */
using System;

namespace Calmeria.Cargo.DataCollection;

public static class DataCollectionExtensions
{
    /// <summary>
    ///     Get the stream number from the streamname, on the form "prefixNN"
    /// </summary>
    public static int StreamNumber(this string streamName)
    {
        if (streamName.Length < 3)
        {
            throw new NotSupportedException("StreamName must be a valid stream name, more than 2 characters long (" + streamName + ")");
        }

        // Only the last two characters count, so "ab123" yields 23.
        var sequenceNumberString = streamName.Substring(streamName.Length - 2, 2);
        int sequenceNumber;
        if (!int.TryParse(sequenceNumberString, out sequenceNumber))
        {
            throw new NotSupportedException("The last two characters of streamname must be a valid integer, but was instead (" + sequenceNumberString + ")");
        }

        return sequenceNumber;
    }

    /// <summary>
    ///     Gets the prefix from a streamname con the form "prefixNN"
    /// </summary>
    public static string StreamPrefix(this string streamName)
    {
        if (streamName.Length < 3)
        {
            throw new NotSupportedException("StreamName must be a valid stream name, more than 2 characters long (" + streamName + ")");
        }

        var sequenceNumberString = streamName.Substring(streamName.Length - 2, 2);
        int sequenceNumber;
        if (!int.TryParse(sequenceNumberString, out sequenceNumber))
        {
            throw new NotSupportedException("The last two characters of streamname must be a valid integer, but was instead (" + sequenceNumberString + ")");
        }

        // The two trailing characters are checked as a number before they are cut off, so a name
        // that fails StreamNumber fails here too.
        return streamName.Substring(0, streamName.Length - 2);
    }
}
