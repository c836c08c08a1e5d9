/*
 * Holds the five identifying fields of a device: vendor code, product type, product code, and
 * major and minor revision. They are filled either from the device section of a DnEds or from
 * explicit values. The equality operators compare all five fields, either against another key or
 * against a RackFields. In a RackFields, VendorID, MajorRev and MinorRev stand for VendCode,
 * MajRev and MinRev.
 */
using System;

namespace Eds.DeviceNet
{
    /// <summary>
    /// Electronic Key consists of Vendor Code, Product Type, Product Code, Major and Minor Revision.
    /// </summary>
    public struct ElectronicKey
    {
        public ushort VendCode;
        public ushort ProdType;
        public ushort ProdCode;
        public byte MajRev;
        public byte MinRev;
        public ElectronicKey(DnEds eds)
        {
            // Copies the values from eds.DeviceSection when the key is built, so later changes to
            // that section do not alter this key.
            DeviceSection device = eds.DeviceSection;
            VendCode = device.VendCode;
            ProdType = device.ProdType;
            ProdCode = device.ProdCode;
            MajRev = device.MajRev;
            MinRev = device.MinRev;
        }
        public ElectronicKey(ushort vendCode, ushort prodType, ushort prodCode, byte majRev, byte minRev)
        {
            VendCode = vendCode;
            ProdType = prodType;
            ProdCode = prodCode;
            MajRev = majRev;
            MinRev = minRev;
        }
        public static bool operator == (ElectronicKey lhs, ElectronicKey rhs)
        {
            // Two keys are equal only when all five fields match, so keys differing only in MinRev
            // compare unequal.
            return lhs.VendCode == rhs.VendCode &&
                lhs.ProdType == rhs.ProdType &&
                lhs.ProdCode == rhs.ProdCode &&
                lhs.MajRev == rhs.MajRev &&
                lhs.MinRev == rhs.MinRev;
        }
        public static bool operator != (ElectronicKey lhs, ElectronicKey rhs)
        {
            return !(lhs == rhs);
        }
        public static bool operator == (ElectronicKey lhs, RackFields rhs)
        {
            return lhs.VendCode == rhs.VendorID
                && lhs.ProdType == rhs.ProdType
                && lhs.ProdCode == rhs.ProdCode
                && lhs.MajRev == rhs.MajorRev
                && lhs.MinRev == rhs.MinorRev;
        }
        public static bool operator != (ElectronicKey lhs, RackFields rhs)
        {
            return !(lhs == rhs);
        }
        public static bool operator == (RackFields lhs, ElectronicKey rhs)
        {
            // Delegates to the key-first overload, so both operand orders give the same result.
            return rhs == lhs;
        }
        public static bool operator != (RackFields lhs, ElectronicKey rhs)
        {
            return !(lhs == rhs);
        }
        /// <summary>
        /// Equals and GetHashCode defer to the base struct implementations rather than to the
        /// operators above.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
