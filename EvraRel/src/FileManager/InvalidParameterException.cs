/*
 * Exception thrown when a caller passes an unusable argument, such as a missing local file or
 * directory or an empty name; it offers the standard constructors, including the serialization
 * one.
 */
using System;
using System.Runtime.Serialization;

namespace EvraRel.FileManager
{
	[Serializable]
	public class InvalidParameterException : Exception
	{
		public InvalidParameterException()
		{
		}

		public InvalidParameterException(string message) :
			base(message)
		{
		}

		public InvalidParameterException(string message, Exception innerException) :
			base(message, innerException)
		{
		}

		protected InvalidParameterException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}
	}
}
