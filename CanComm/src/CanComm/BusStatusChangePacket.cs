/*
 * Marks bus status changes as comment entries; Clone keeps this derived type for copies.
 */
using CommBase;

namespace CanComm {
    public class BusStatusChangePacket : TextCommentPacket {
        public BusStatusChangePacket() {

        }

        public override object Clone() {
            return new BusStatusChangePacket() { Data = Data, Time = Time };
        }
    }
}
