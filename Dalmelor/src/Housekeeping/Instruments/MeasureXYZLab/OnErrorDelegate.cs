/*
 * Callback signature that receives one Exception and returns nothing.
 */
using System;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
	public delegate void OnErrorDelegate(Exception exception);
}
