/*
 * Holds one protocol error record: a level, a name, an optional description, and the package and
 * stream it concerns. The two shorter constructors chain to the full one, passing a null stream
 * and an empty description. A static helper grows an error array by one, so callers can collect
 * errors in plain arrays.
 */
using System;

namespace CanOpenProtocol
{
    public class ErrorPackage : CommBase.Protocol.IError
    {
        private CommBase.Protocol.IPackage canPackage;
        private CommBase.Protocol.IStream stream;

        private string description = "";
        private string name = "";
        /// <summary>
        /// Defaults to OK, but every constructor overwrites it with the given level.
        /// </summary>
        private CommBase.Protocol.ErrorLevel level =  CommBase.Protocol.ErrorLevel.OK;

        /// <summary>
        /// Package and Stream stay writable after construction, unlike the other three properties.
        /// </summary>
        public CommBase.Protocol.IPackage Package { get { return canPackage; } set { canPackage = value; } }
        public CommBase.Protocol.IStream Stream { get { return stream; } set { stream = value; } }

        public string Description { get { return description; } }
        public string Name { get { return name; } }
        public CommBase.Protocol.ErrorLevel Level { get { return level; } }

        internal ErrorPackage(CommBase.Protocol.ErrorLevel why, string name, CommBase.Protocol.IPackage can)
            : this(why, name, can, null, string.Empty)
        {
        }

        internal ErrorPackage(CommBase.Protocol.ErrorLevel why, string name, CommBase.Protocol.IPackage can, CommBase.Protocol.IStream stream)
            : this(why, name, can, stream, string.Empty)
        {
        }

        internal ErrorPackage(CommBase.Protocol.ErrorLevel why, string name, CommBase.Protocol.IPackage can, CommBase.Protocol.IStream stream, string desc)
        {
            level = why;
            this.name = name;
            this.description = desc;
            canPackage = can;
            this.stream = stream;
        }

        /// <summary>
        /// Add a singular object to a list of objects.
        /// </summary>
        /// <param name="list">The list to add to.</param>
        /// <param name="add">The object to add to list.</param>
        /// <returns>An array with one extra instance</returns>
        public static CommBase.Protocol.IError[] Add(CommBase.Protocol.IError[] list, CommBase.Protocol.IError add)
        {
            // A null or empty list yields a new one-element array holding add, even when add is
            // null.
            if (list == null || list.Length == 0)
                return new CommBase.Protocol.IError[] { add };

            // Otherwise it copies into a new array one element longer, so three errors become four
            // with add last, and the input array is left unchanged.
            CommBase.Protocol.IError[] copy = new CommBase.Protocol.IError[list.Length + 1];
            Array.Copy(list, copy, list.Length);
            copy[list.Length] = add;

            return copy;     
        }

    }
}
