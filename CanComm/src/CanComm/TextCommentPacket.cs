/*
 * A pseudo CAN package that carries ASCII text in Data, so comments can sit in a CAN log beside
 * real frames. Its CAN fields are fixed at zero, false or null.
 */
using System;
using Can;
using CommBase;

namespace CanComm {
    public class TextCommentPacket : ICanPackage, ICommPackage, ICloneable {
        /// <summary>
        /// Holds a single zero byte until Message is set.
        /// </summary>
        public byte[] Data = new byte[1];
        public DateTime Time { get; set; } = DateTime.Now;

        public TextCommentPacket() {}

        public int COBID => 0;

        public bool RTR => false;

        public byte DLC => 0;

        public CommBase.Protocol.IPackage CanOpen => null;

        public CommBase.Protocol.IPackage DeviceNet => null;

        public uint ID { get; set; }

        /// <summary>
        /// Only DateTime.MinValue counts as invalid; the default is the construction time.
        /// </summary>
        public bool TimeValid { get => Time != DateTime.MinValue; }

        public int BrushIndex { get; set; } = 0;

        byte[] ICommPackage.Data => Data;

        public string Message {
            get => Data == null ? "" : System.Text.Encoding.ASCII.GetString(Data);
            // Null or empty text gives a zero-length array, which the getter reads back as an
            // empty string.
            set => Data = string.IsNullOrEmpty(value) ? new byte[0] : System.Text.Encoding.ASCII.GetBytes(value);
        }

        public virtual object Clone() {
            // The copy shares the same Data array.
            return new TextCommentPacket() { Data = Data, Time = Time };
        }

        public void SetCanOpen(CommBase.Protocol.IPackage package) {
        }

        public void SetDeviceNet(CommBase.Protocol.IPackage package) {
        }
    }
}
