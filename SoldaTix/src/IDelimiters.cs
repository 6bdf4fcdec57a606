/*
 * Defines four unit levels (major, minor, sub-minor and sub-sub-minor), each with a title, float
 * unit, prefix and suffix. It adds defined flags for each level, a termination string, a settable
 * NameDatDirectory, and a part number and version. ShotSizeUtility reads the four units and skips
 * finer units that are not positive.
 */
using System;

namespace SoldaTix
{
	public interface IDelimiters
	{
		string MajorTitle { get; }
		float MajorUnit { get; }
		string MajorPrefix { get; }
		string MajorSuffix { get; }

		string MinorTitle { get; }
		float MinorUnit { get; }
		string MinorPrefix { get; }
		string MinorSuffix { get; }

		string SubMinorTitle { get; }
		float SubMinorUnit { get; }
		string SubMinorPrefix { get; }
		string SubMinorSuffix { get; }

		string SubSubMinorTitle { get; }
		float SubSubMinorUnit { get; }
		string SubSubMinorPrefix { get; }
		string SubSubMinorSuffix { get; }

		string NameDatDirectory { get; set; }

		string TerminationString { get; }

		bool IsMajorDefined { get; }
		bool IsMinorDefined { get; }
		bool IsSubMinorDefined { get; }
		bool IsSubSubMinorDefined { get; }

		string PartNumber { get; }
		string Version { get; }
	}
}
