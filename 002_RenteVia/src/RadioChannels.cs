/*
 * Converts between a radio channel number and its centre frequency using a fixed table of 14
 * channels. In each entry, the lower and upper frequencies lie 11 below and 11 above the centre.
 * Centres rise by 5 from channel 1 to 13, and channel 14 sits 12 above channel 13. Unknown inputs
 * in either direction give 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenteVia
{
    public class RadioChannels
    {
        /// <summary>
        /// The fields are readonly, so each entry is immutable once the table is built.
        /// </summary>
        private struct RadioChannel
        {
            internal readonly byte channel;
            internal readonly ushort lowerFrequency;
            internal readonly ushort centreFrequency;
            internal readonly ushort upperFrequency;

            internal RadioChannel(byte channel, ushort lowerFrequency, ushort centreFrequency, ushort upperFrequency)
            {
                this.channel = channel;
                this.lowerFrequency = lowerFrequency;
                this.centreFrequency = centreFrequency;
                this.upperFrequency = upperFrequency;
            }
        }
        /// <summary>
        /// The array keeps table order, and Channel searches through it in that order.
        /// </summary>
        private static RadioChannel[] _channels;
        /// <summary>
        /// The map is keyed by channel number, widened from byte to int, for CentreFrequency
        /// lookups.
        /// </summary>
        private static Dictionary<int, RadioChannel> _frequencyMap;

        static RadioChannels()
        {
            _channels = new RadioChannel[]
            {
                new RadioChannel(1, 2401, 2412, 2423),
                new RadioChannel(2, 2406, 2417, 2428),
                new RadioChannel(3, 2411, 2422, 2433),
                new RadioChannel(4, 2416, 2427, 2438),
                new RadioChannel(5, 2421, 2432, 2443),
                new RadioChannel(6, 2426, 2437, 2448),
                new RadioChannel(7, 2431, 2442, 2453),
                new RadioChannel(8, 2436, 2447, 2458),
                new RadioChannel(9, 2441, 2452, 2463),
                new RadioChannel(10, 2446, 2457, 2468),
                new RadioChannel(11, 2451, 2462, 2473),
                new RadioChannel(12, 2456, 2467, 2478),
                new RadioChannel(13, 2461, 2472, 2483),
                new RadioChannel(14, 2473, 2484, 2495)
            };
            _frequencyMap = new Dictionary<int, RadioChannel>();
            foreach (RadioChannel channel in _channels)
            {
                // Assigning through the indexer means a duplicate channel number would keep the
                // later entry.
                _frequencyMap[channel.channel] = channel;
            }
        }
        public static ushort CentreFrequency(byte channel)
        {
            // Channel 6 returns 2437; channel 15, or 0, is not in the map and returns 0.
            if (_frequencyMap.ContainsKey(channel))
                return _frequencyMap[channel].centreFrequency;
            return 0;
        }
        public static byte Channel(ushort centreFrequency)
        {
            // This is a linear search. FirstOrDefault gives 0 when nothing matches, so 2437
            // returns 6 but 2438 returns 0.
            return _channels.Where(ch => ch.centreFrequency == centreFrequency).Select(ch => ch.channel).FirstOrDefault();
        }
    }
}
