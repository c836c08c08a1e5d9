/*
 * Bit flags that select CAN controllers; CAN0 | CAN1 gives 0x03, meaning both.
 */
using System;

namespace QuanoTia
{
    [Flags]
    public enum CanControllerInfoEnum
    {
        None = 0,
        CAN0 = 0x01,
        CAN1 = 0x02
    }

}
