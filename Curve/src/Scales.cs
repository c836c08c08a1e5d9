using System;

namespace Curve
{
    /// <summary>
    /// Exception die zu erstellen ist wenn Werte definiert werden sollen die nicht zum vordefinierten ValueType passen.
    /// </summary>
    public class CCInvalidTypeException : Exception
    {
        /// <summary>
        /// Thrown by the scales' CheckValueType when the value collection does not match the axis
        /// type.
        /// </summary>
        public CCInvalidTypeException(string msg)
            : base(msg)
        {
        }

        public CCInvalidTypeException()
            : base()
        {
        }
    }

    /// <summary>
    /// Exception die zu erstellen ist wenn ein Argument in seinen Eigenschaften nicht mit der übergebenen Instanz in der aktuellen Umgebung zusammen passt.
    /// </summary>
    public class CCInvalidArgumentException : Exception
    {
        /// <summary>
        /// Carries only a message. There is no inner exception or parameter name, so the message
        /// has to identify the argument.
        /// </summary>
        public CCInvalidArgumentException(string msg)
            : base(msg)
        {
        }

        public CCInvalidArgumentException()
            : base()
        {
        }
    }
}
