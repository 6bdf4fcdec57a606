using System;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
	/// <summary>
	/// Measures a sample and compares it with a reference; DE is the colour difference between the
	/// two.
	/// </summary>
	public interface IMeasureXYZLabModel
	{
		XYZLAB ReferenceXYZLAB { get; }

		XYZLAB MeasuredXYZLAB { get; set; }

		double DE { get; }

		void Measure();

		/// <summary>
		/// Poll and AbortMeasurement belong to a measurement already started by Measure.
		/// </summary>
		void Poll();

		void AbortMeasurement();

		bool IsUserActivated { get; }

		bool IsSoftwareActivated { get; }

		bool IsUserDirect { get; }

		/// <summary>
		/// A measurement ends in exactly one of the three events: complete, error or cancelled.
		/// </summary>
		event Action<IMeasurement> MeasurementComplete;

		event Action<Exception> MeasurementError;

		event Action MeasurementCancelled;
	}
}
