/*
 * Extension helpers that flatten channel collections into plain lists or name maps, keyed by
 * channel key or channel number.
 */
using System.Collections.ObjectModel;

namespace Dyno.Core.Models
{
    public static class ChannelExtensions
    {
        public static List<ChannelValue> TakeChannelsSample(this IDictionary<int, Channel> channels)
        {
            // The order follows the dictionary's enumeration, so it is not sorted.
            return channels.Select(x => x.Value.ChannelValue).ToList();
        }

        public static List<KeyValuePair<int, string>> GetChannelNames(this IDictionary<int, Channel> channels)
        {
            return channels.Select(x =>
                                new KeyValuePair<int, string>(x.Key, x.Value.Name))
                                .ToList();
        }

        public static IReadOnlyDictionary<int, string> GetChannelNames(
            this IEnumerable<ChannelConfiguration> channels)
        {
            // A duplicate channel Number makes ToDictionary throw ArgumentException; the sorted
            // copy orders the names by number, and the wrapper blocks writes.
            return new ReadOnlyDictionary<int, string>(
                new SortedDictionary<int, string>(
                    channels.ToDictionary(x => x.Number, x => x.Name)));
        }


    }
}
