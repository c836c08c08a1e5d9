/*
 * Pairs a packet length with a type and creates instances of that type as T through a delegate
 * compiled once in the constructor.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;

namespace QuanoTia.Common
{
    public class PacketInfo<T>
    {
        public int Length { get; private set; }

        public Type PacketType { get; private set; }

        private readonly Func<T> CreateInstanceFunc;

        public PacketInfo(int length, Type packetType)
        {
            this.Length = length;
            this.PacketType = packetType;

            // Throws here if packetType has no public parameterless constructor or is not
            // assignable to T.
            var lambda = Expression.Lambda<Func<T>>(Expression.New(this.PacketType.GetConstructor(new Type[]{})));
            this.CreateInstanceFunc = lambda.Compile();
        }

        public T CreatePacket()
        {
            return this.CreateInstanceFunc();
        }
    }
}
