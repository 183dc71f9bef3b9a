using System.Linq;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    public class MessageEnums
    {
        /// <summary>
        /// EchoResponse writes its type value big-endian as the first two bytes.
        /// </summary>
        public const ushort EchoRequestMessageType = 0xED00;  // the type EchoRequest writes
        public const ushort EchoResponseMessageType = 60609;   // values from 60609-60623 are undefined
    }
}
