/*
 * Pairs one received BCSP packet slot with a manual-reset event that starts unsignalled; Reset
 * unsignals the event and empties the slot.
 */
using System.Threading;

namespace Tordarix.Bluetooth
{
    class BcspChannel
    {
        public BcspPacket received;
        public ManualResetEvent packetReady;
        ~BcspChannel()
        {
            packetReady = null;
        }
        public BcspChannel()
        {
            packetReady = new ManualResetEvent(false);
        }
        public void Reset()
        {
            packetReady.Reset();
            received = null;
        }

    }
}
