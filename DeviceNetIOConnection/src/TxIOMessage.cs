using System;
using System.Linq;
using System.Text;

using Can;
using CanComm;

using DeviceNetProtocol.Communication;

namespace DeviceNetIOConnection
{
    /// <summary>
    /// Sending happens entirely in the constructor; a failed send throws ErrorException and stops
    /// any remaining fragments.
    /// </summary>
    public class TxIOMessage
    {
        public TxIOMessage(IConfig commConfig, String name, Int32 cobID, Byte[] data)
        {
            // Up to 8 bytes fit one CAN frame and go out unchanged, with no fragment header.
            if (data.Length <= 8)
            {
                // IO Message is less then or equal to the length of a CAN packet, no frangmentation is needed.
                CanOutgoing canPkt = new CanOutgoing(name, cobID, data);

                if (!commConfig.CanInterface.Active.Send(canPkt))
                    throw new ErrorException(String.Format(RM.GetString("error.sendFailed"), name), canPkt);
            }
            else
            {
                // IO Message is greater then the max length of a CAN packet, fragmentation is needed.
                Int32 count1, count2;
                count1 = 0;
                count2 = 0;

                while(true) 
                {
                    // Each fragment carries a header byte plus up to 7 data bytes; for 20 bytes
                    // that gives payloads of 7, 7 and 6.
                    Byte[] canData = new Byte[Math.Min(data.Length - count1, 7) + 1];
                    Int32 canDataLen = canData.Length - 1;
                    Int32 firstlast;

                    if(count1 == 0)
                        firstlast = 0; // First IO Message Fragment
                    else if (count1 + canDataLen < data.Length)
                        firstlast = 1; // Middle IO Message Fragment
                    else
                        firstlast = 2; // Last IO Message Fragment

                    // Form First byte
                    canData[0] = (Byte)((firstlast << 6) | (count2 % 64));

                    Array.Copy(data, count1, canData, 1, canDataLen);

                    CanOutgoing canPkt = new CanOutgoing(name, cobID, canData);

                    if (!commConfig.CanInterface.Active.Send(canPkt))
                        throw new ErrorException(String.Format(RM.GetString("error.sendFailed"), name), canPkt);

                    // Stops after the fragment that reaches the end of the data.
                    if (count1 + canDataLen < data.Length)
                    {
                        count2++;
                        count1 += canDataLen;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }
}
