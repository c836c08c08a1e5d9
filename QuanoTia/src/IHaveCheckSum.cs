/*
 * Contract for packets that expose a 16-bit checksum field which can be read and written.
 */
using System;

namespace QuanoTia
{
    public interface IHaveCheckSum
    {
        UInt16 CheckSum { get; set; }
    }
}
