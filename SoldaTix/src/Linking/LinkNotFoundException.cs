/*
 * An exception type that adds no members to Exception. It offers the usual four constructors,
 * including the protected one that rebuilds the [Serializable] type from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace SoldaTix.Linking
{
	[Serializable]
	public class LinkNotFoundException : Exception
	{
		public LinkNotFoundException()
		{}

		public LinkNotFoundException(string message) : base(message)
		{}

		public LinkNotFoundException(string message, Exception innerException) : base(message, innerException)
		{}

		protected LinkNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}
}
