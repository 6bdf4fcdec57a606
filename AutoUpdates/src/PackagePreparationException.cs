/*
 * Plain exception type with an optional message and no other data.
 */
using System;

namespace AutoUpdates
{
	public class PackagePreparationException : Exception
	{
		public PackagePreparationException()
		{
		}

		public PackagePreparationException(string message)
			: base(message)
		{
		}
	}
}
