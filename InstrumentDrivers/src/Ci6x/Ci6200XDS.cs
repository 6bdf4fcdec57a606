/*
 * Three classes put the same IXDS4Driver interface over three native libraries, Ci62L.dll,
 * Ci62S.dll and Ci62.dll, and differ only in the library their DllImport attributes name. Each
 * interface member is an explicit implementation that passes its arguments unchanged to a public
 * static extern entry point of the same name and returns its result. Where the interface expects a
 * string, the native char pointer is turned into a managed string with Marshal.PtrToStringAnsi.
 * The classes hold no fields, so connection, calibration, sample and scan state live only inside
 * the loaded library, and every instance of one class works on the same library state.
 * IsTransformSupported is the one member that makes no native call; it returns false in all three
 * classes.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Ci6x
{
	/// <summary>
	/// Routes each IXDS4Driver call to Ci62L.dll. Because the members are explicit implementations,
	/// they are reachable only through an IXDS4Driver reference. Code that holds the class type
	/// sees the public static externs instead, and these call the library directly with the same
	/// effect. The library is loaded on the first call, not when an instance is created. A missing
	/// DLL or entry point therefore shows up at that call as DllNotFoundException or
	/// EntryPointNotFoundException.
	/// </summary>
	public class Ci6200LargeXDS4Driver : IXDS4Driver
	{
		/// <summary>
		/// The explicit member cannot be found by its simple name inside the class, so the
		/// qualified call binds to the static extern and does not recurse.
		/// </summary>
		bool IXDS4Driver.AbortCalibration()
		{
			return Ci6200LargeXDS4Driver.AbortCalibration();
		}
		/// <summary>
		/// The result uses default bool marshaling, a 4-byte Win32 BOOL, so any nonzero value from
		/// the library becomes true.
		/// </summary>
		[DllImport("Ci62L.dll")]
		public static extern bool AbortCalibration();

		bool IXDS4Driver.Calibrate()
		{
			return Ci6200LargeXDS4Driver.Calibrate();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool Calibrate();

		/// <summary>
		/// With no CharSet given, DllImport uses CharSet.Ansi, so calstep reaches the library as a
		/// null-terminated ANSI char* that exists only for the duration of the call; a null string
		/// is passed as a null pointer.
		/// </summary>
		bool IXDS4Driver.CalibrateStep(string calstep)
		{
			return Ci6200LargeXDS4Driver.CalibrateStep(calstep);
		}
		[DllImport("Ci62L.dll")]
		public static extern bool CalibrateStep(string calstep);

		bool IXDS4Driver.ClearSamples()
		{
			return Ci6200LargeXDS4Driver.ClearSamples();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool ClearSamples();

		bool IXDS4Driver.Configure()
		{
			return Ci6200LargeXDS4Driver.Configure();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool Configure();

		bool IXDS4Driver.Connect()
		{
			return Ci6200LargeXDS4Driver.Connect();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool Connect();

		bool IXDS4Driver.Disconnect()
		{
			return Ci6200LargeXDS4Driver.Disconnect();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool Disconnect();

		/// <summary>
		/// PtrToStringAnsi reads the bytes at the returned pointer up to the first zero byte into a
		/// new managed string. If the library returns IntPtr.Zero, the result is null and goes to
		/// the caller unchanged.
		/// </summary>
		string IXDS4Driver.Execute(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.Execute(setting));
		}
		/// <summary>
		/// A string return type would make the marshaler free the returned buffer with
		/// CoTaskMemFree. With IntPtr the buffer stays owned by the library and is never freed from
		/// managed code. The parameter is named cmdstring here and setting in the interface member;
		/// only its position matters to the call.
		/// </summary>
		[DllImport("Ci62L.dll")]
		public static extern IntPtr Execute(string cmdstring);

		/// <summary>
		/// Nothing here compares inputLength or outputBufferSize with the arrays' real lengths, so
		/// each count must stay within its array, for example at most 64 for a 64-byte
		/// outputBuffer.
		/// </summary>
		int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
		{
			return Ci6200LargeXDS4Driver.ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
		}
		/// <summary>
		/// Byte arrays are blittable, so both are pinned and the library works on managed memory
		/// directly. [Out] marks outputBuffer as filled by the callee. The int result is passed
		/// back without interpretation.
		/// </summary>
		[DllImport("Ci62L.dll")]
		public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

		string IXDS4Driver.GetAvailableSettings()
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetAvailableSettings());
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetAvailableSettings();

		string IXDS4Driver.GetCalMode()
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetCalMode());
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetCalMode();

		/// <summary>
		/// Progress and status integers pass through untouched; no code here maps their values to
		/// meanings.
		/// </summary>
		int IXDS4Driver.GetCalProgress()
		{
			return Ci6200LargeXDS4Driver.GetCalProgress();
		}
		[DllImport("Ci62L.dll")]
		public static extern int GetCalProgress();

		int IXDS4Driver.GetCalStatus()
		{
			return Ci6200LargeXDS4Driver.GetCalStatus();
		}
		[DllImport("Ci62L.dll")]
		public static extern int GetCalStatus();

		string IXDS4Driver.GetCalSteps()
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetCalSteps());
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetCalSteps();

		/// <summary>
		/// Error details come from the library's own GetLastErrorCode and GetLastErrorString. None
		/// of these imports sets SetLastError, so Marshal.GetLastWin32Error holds nothing useful
		/// for them.
		/// </summary>
		int IXDS4Driver.GetLastErrorCode()
		{
			return Ci6200LargeXDS4Driver.GetLastErrorCode();
		}
		[DllImport("Ci62L.dll")]
		public static extern int GetLastErrorCode();

		string IXDS4Driver.GetLastErrorString()
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetLastErrorString());
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetLastErrorString();

		/// <summary>
		/// setting goes in as an ANSI pointer and the answer comes back as a native pointer turned
		/// into a managed string, so a null pointer from the library becomes a null result.
		/// </summary>
		string IXDS4Driver.GetOption(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetOption(setting));
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetOption(string setting);

		int IXDS4Driver.GetSampleCount()
		{
			return Ci6200LargeXDS4Driver.GetSampleCount();
		}
		[DllImport("Ci62L.dll")]
		public static extern int GetSampleCount();

		/// <summary>
		/// dataSet and wl are passed as plain 32-bit ints with no range check here; what an
		/// out-of-range pair yields is decided inside the library.
		/// </summary>
		float IXDS4Driver.GetSampleData(int dataSet, int wl)
		{
			return Ci6200LargeXDS4Driver.GetSampleData(dataSet, wl);
		}
		/// <summary>
		/// The result is a 4-byte single-precision value, matching a C float return.
		/// </summary>
		[DllImport("Ci62L.dll")]
		public static extern float GetSampleData(int dataSet, int wl);

		string IXDS4Driver.GetSerialNum()
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetSerialNum());
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetSerialNum();

		string IXDS4Driver.GetSettingOptions(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetSettingOptions(setting));
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetSettingOptions(string setting);

		float IXDS4Driver.GetSpectralData(int dataSet, int wl)
		{
			return Ci6200LargeXDS4Driver.GetSpectralData(dataSet, wl);
		}
		[DllImport("Ci62L.dll")]
		public static extern float GetSpectralData(int dataSet, int wl);

		int IXDS4Driver.GetSpectralSetCount()
		{
			return Ci6200LargeXDS4Driver.GetSpectralSetCount();
		}
		[DllImport("Ci62L.dll")]
		public static extern int GetSpectralSetCount();

		/// <summary>
		/// index is not checked against GetSpectralSetCount before the call; it goes straight to
		/// the library.
		/// </summary>
		string IXDS4Driver.GetSpectralSetName(int index)
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.GetSpectralSetName(index));
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr GetSpectralSetName(int index);

		int IXDS4Driver.GetWavelengthCount()
		{
			return Ci6200LargeXDS4Driver.GetWavelengthCount();
		}
		[DllImport("Ci62L.dll")]
		public static extern int GetWavelengthCount();

		int IXDS4Driver.GetWavelengthValue(int index)
		{
			return Ci6200LargeXDS4Driver.GetWavelengthValue(index);
		}
		[DllImport("Ci62L.dll")]
		public static extern int GetWavelengthValue(int index);

		/// <summary>
		/// The library is asked on every call because no connection flag is cached in managed code.
		/// The answer therefore also reflects Connect or Disconnect calls made through the static
		/// externs or through another instance.
		/// </summary>
		bool IXDS4Driver.IsConnected()
		{
			return Ci6200LargeXDS4Driver.IsConnected();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool IsConnected();

		bool IXDS4Driver.IsDataReady()
		{
			return Ci6200LargeXDS4Driver.IsDataReady();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool IsDataReady();

		bool IXDS4Driver.Measure()
		{
			return Ci6200LargeXDS4Driver.Measure();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool Measure();

		bool IXDS4Driver.ScanAbort()
		{
			return Ci6200LargeXDS4Driver.ScanAbort();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool ScanAbort();

		/// <summary>
		/// patchCount and patchWidth are passed as an int and a 4-byte float without validation.
		/// </summary>
		bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
		{
			return Ci6200LargeXDS4Driver.ScanConfig(patchCount, patchWidth);
		}
		[DllImport("Ci62L.dll")]
		public static extern bool ScanConfig(int patchCount, float patchWidth);

		int IXDS4Driver.ScanGetCount()
		{
			return Ci6200LargeXDS4Driver.ScanGetCount();
		}
		[DllImport("Ci62L.dll")]
		public static extern int ScanGetCount();

		/// <summary>
		/// Each patch/data-set pair returns text rather than a float, built from the native pointer
		/// in the same way as the other string getters.
		/// </summary>
		string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
		{
			return Marshal.PtrToStringAnsi(Ci6200LargeXDS4Driver.ScanGetData(patchIndex, dataSet));
		}
		[DllImport("Ci62L.dll")]
		public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

		int IXDS4Driver.ScanGetStatus()
		{
			return Ci6200LargeXDS4Driver.ScanGetStatus();
		}
		[DllImport("Ci62L.dll")]
		public static extern int ScanGetStatus();

		bool IXDS4Driver.ScanIsSupported()
		{
			return Ci6200LargeXDS4Driver.ScanIsSupported();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool ScanIsSupported();

		bool IXDS4Driver.ScanStart()
		{
			return Ci6200LargeXDS4Driver.ScanStart();
		}
		[DllImport("Ci62L.dll")]
		public static extern bool ScanStart();

		bool IXDS4Driver.SetCurrentSample(int sample)
		{
			return Ci6200LargeXDS4Driver.SetCurrentSample(sample);
		}
		[DllImport("Ci62L.dll")]
		public static extern bool SetCurrentSample(int sample);

		bool IXDS4Driver.SetOption(string setting, string option)
		{
			return Ci6200LargeXDS4Driver.SetOption(setting, option);
		}
		[DllImport("Ci62L.dll")]
		public static extern bool SetOption(string setting, string option);

		/// <summary>
		/// Answered without a native call, so it returns false even when Ci62L.dll cannot be
		/// loaded; it has no static extern counterpart.
		/// </summary>
		bool IXDS4Driver.IsTransformSupported()
		{
			return false;
		}
	}

	/// <summary>
	/// Uses the same forwarding as Ci6200LargeXDS4Driver, but every entry point is bound to
	/// Ci62S.dll. That is a separate module, so its internal state is independent of the other two
	/// libraries.
	/// </summary>
	public class Ci6200SmallXDS4Driver : IXDS4Driver
	{
		bool IXDS4Driver.AbortCalibration()
		{
			return Ci6200SmallXDS4Driver.AbortCalibration();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool AbortCalibration();

		bool IXDS4Driver.Calibrate()
		{
			return Ci6200SmallXDS4Driver.Calibrate();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool Calibrate();

		bool IXDS4Driver.CalibrateStep(string calstep)
		{
			return Ci6200SmallXDS4Driver.CalibrateStep(calstep);
		}
		[DllImport("Ci62S.dll")]
		public static extern bool CalibrateStep(string calstep);

		/// <summary>
		/// Clearing samples leaves no managed data to reset, because this class stores nothing of
		/// its own.
		/// </summary>
		bool IXDS4Driver.ClearSamples()
		{
			return Ci6200SmallXDS4Driver.ClearSamples();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool ClearSamples();

		bool IXDS4Driver.Configure()
		{
			return Ci6200SmallXDS4Driver.Configure();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool Configure();

		/// <summary>
		/// No managed handle is kept for the connection. A false result carries no further detail
		/// from this method.
		/// </summary>
		bool IXDS4Driver.Connect()
		{
			return Ci6200SmallXDS4Driver.Connect();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool Connect();

		bool IXDS4Driver.Disconnect()
		{
			return Ci6200SmallXDS4Driver.Disconnect();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool Disconnect();

		string IXDS4Driver.Execute(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.Execute(setting));
		}
		/// <summary>
		/// DllImport's default calling convention is Winapi, which is stdcall on 32-bit Windows;
		/// the native exports must match it.
		/// </summary>
		[DllImport("Ci62S.dll")]
		public static extern IntPtr Execute(string cmdstring);

		int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
		{
			return Ci6200SmallXDS4Driver.ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
		}
		[DllImport("Ci62S.dll")]
		public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

		/// <summary>
		/// The returned text is handed over as produced by the library; nothing here splits or
		/// parses it.
		/// </summary>
		string IXDS4Driver.GetAvailableSettings()
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetAvailableSettings());
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetAvailableSettings();

		string IXDS4Driver.GetCalMode()
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetCalMode());
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetCalMode();

		int IXDS4Driver.GetCalProgress()
		{
			return Ci6200SmallXDS4Driver.GetCalProgress();
		}
		[DllImport("Ci62S.dll")]
		public static extern int GetCalProgress();

		int IXDS4Driver.GetCalStatus()
		{
			return Ci6200SmallXDS4Driver.GetCalStatus();
		}
		[DllImport("Ci62S.dll")]
		public static extern int GetCalStatus();

		/// <summary>
		/// The calibration step text is returned whole; CalibrateStep later takes a single step
		/// string that this code does not check against it.
		/// </summary>
		string IXDS4Driver.GetCalSteps()
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetCalSteps());
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetCalSteps();

		int IXDS4Driver.GetLastErrorCode()
		{
			return Ci6200SmallXDS4Driver.GetLastErrorCode();
		}
		[DllImport("Ci62S.dll")]
		public static extern int GetLastErrorCode();

		string IXDS4Driver.GetLastErrorString()
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetLastErrorString());
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetLastErrorString();

		string IXDS4Driver.GetOption(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetOption(setting));
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetOption(string setting);

		/// <summary>
		/// The count is reported by the library; GetSampleData and SetCurrentSample take their
		/// indices from the caller without comparing them to it.
		/// </summary>
		int IXDS4Driver.GetSampleCount()
		{
			return Ci6200SmallXDS4Driver.GetSampleCount();
		}
		[DllImport("Ci62S.dll")]
		public static extern int GetSampleCount();

		float IXDS4Driver.GetSampleData(int dataSet, int wl)
		{
			return Ci6200SmallXDS4Driver.GetSampleData(dataSet, wl);
		}
		[DllImport("Ci62S.dll")]
		public static extern float GetSampleData(int dataSet, int wl);

		string IXDS4Driver.GetSerialNum()
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetSerialNum());
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetSerialNum();

		string IXDS4Driver.GetSettingOptions(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetSettingOptions(setting));
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetSettingOptions(string setting);

		float IXDS4Driver.GetSpectralData(int dataSet, int wl)
		{
			return Ci6200SmallXDS4Driver.GetSpectralData(dataSet, wl);
		}
		[DllImport("Ci62S.dll")]
		public static extern float GetSpectralData(int dataSet, int wl);

		int IXDS4Driver.GetSpectralSetCount()
		{
			return Ci6200SmallXDS4Driver.GetSpectralSetCount();
		}
		[DllImport("Ci62S.dll")]
		public static extern int GetSpectralSetCount();

		string IXDS4Driver.GetSpectralSetName(int index)
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.GetSpectralSetName(index));
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr GetSpectralSetName(int index);

		int IXDS4Driver.GetWavelengthCount()
		{
			return Ci6200SmallXDS4Driver.GetWavelengthCount();
		}
		[DllImport("Ci62S.dll")]
		public static extern int GetWavelengthCount();

		int IXDS4Driver.GetWavelengthValue(int index)
		{
			return Ci6200SmallXDS4Driver.GetWavelengthValue(index);
		}
		[DllImport("Ci62S.dll")]
		public static extern int GetWavelengthValue(int index);

		bool IXDS4Driver.IsConnected()
		{
			return Ci6200SmallXDS4Driver.IsConnected();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool IsConnected();

		bool IXDS4Driver.IsDataReady()
		{
			return Ci6200SmallXDS4Driver.IsDataReady();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool IsDataReady();

		/// <summary>
		/// Measure returns as soon as the native call returns. Nothing here waits for IsDataReady
		/// before the data getters can be called.
		/// </summary>
		bool IXDS4Driver.Measure()
		{
			return Ci6200SmallXDS4Driver.Measure();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool Measure();

		bool IXDS4Driver.ScanAbort()
		{
			return Ci6200SmallXDS4Driver.ScanAbort();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool ScanAbort();

		bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
		{
			return Ci6200SmallXDS4Driver.ScanConfig(patchCount, patchWidth);
		}
		[DllImport("Ci62S.dll")]
		public static extern bool ScanConfig(int patchCount, float patchWidth);

		int IXDS4Driver.ScanGetCount()
		{
			return Ci6200SmallXDS4Driver.ScanGetCount();
		}
		[DllImport("Ci62S.dll")]
		public static extern int ScanGetCount();

		/// <summary>
		/// Both indices go to Ci62S.dll unchecked, and a zero pointer result becomes a null string.
		/// </summary>
		string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
		{
			return Marshal.PtrToStringAnsi(Ci6200SmallXDS4Driver.ScanGetData(patchIndex, dataSet));
		}
		[DllImport("Ci62S.dll")]
		public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

		int IXDS4Driver.ScanGetStatus()
		{
			return Ci6200SmallXDS4Driver.ScanGetStatus();
		}
		[DllImport("Ci62S.dll")]
		public static extern int ScanGetStatus();

		bool IXDS4Driver.ScanIsSupported()
		{
			return Ci6200SmallXDS4Driver.ScanIsSupported();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool ScanIsSupported();

		bool IXDS4Driver.ScanStart()
		{
			return Ci6200SmallXDS4Driver.ScanStart();
		}
		[DllImport("Ci62S.dll")]
		public static extern bool ScanStart();

		/// <summary>
		/// The selected sample index is kept only in the library; no managed copy exists to read
		/// back.
		/// </summary>
		bool IXDS4Driver.SetCurrentSample(int sample)
		{
			return Ci6200SmallXDS4Driver.SetCurrentSample(sample);
		}
		[DllImport("Ci62S.dll")]
		public static extern bool SetCurrentSample(int sample);

		/// <summary>
		/// Both strings are marshaled as ANSI pointers valid only during the call, so the library
		/// must copy them if it keeps them.
		/// </summary>
		bool IXDS4Driver.SetOption(string setting, string option)
		{
			return Ci6200SmallXDS4Driver.SetOption(setting, option);
		}
		[DllImport("Ci62S.dll")]
		public static extern bool SetOption(string setting, string option);

		/// <summary>
		/// Also answered in managed code with false, independent of Ci62S.dll.
		/// </summary>
		bool IXDS4Driver.IsTransformSupported()
		{
			return false;
		}
	}

	/// <summary>
	/// Third variant, bound to Ci62.dll. Choosing among the three classes only decides which native
	/// library is loaded; the interface members behave the same way in each.
	/// </summary>
	public class Ci6200XDS4Driver : IXDS4Driver
	{
		bool IXDS4Driver.AbortCalibration()
		{
			return Ci6200XDS4Driver.AbortCalibration();
		}
		[DllImport("Ci62.dll")]
		public static extern bool AbortCalibration();

		bool IXDS4Driver.Calibrate()
		{
			return Ci6200XDS4Driver.Calibrate();
		}
		[DllImport("Ci62.dll")]
		public static extern bool Calibrate();

		/// <summary>
		/// calstep is marshaled as ANSI like the other string arguments; characters outside the
		/// ANSI code page do not reach the library unchanged.
		/// </summary>
		bool IXDS4Driver.CalibrateStep(string calstep)
		{
			return Ci6200XDS4Driver.CalibrateStep(calstep);
		}
		[DllImport("Ci62.dll")]
		public static extern bool CalibrateStep(string calstep);

		bool IXDS4Driver.ClearSamples()
		{
			return Ci6200XDS4Driver.ClearSamples();
		}
		[DllImport("Ci62.dll")]
		public static extern bool ClearSamples();

		bool IXDS4Driver.Configure()
		{
			return Ci6200XDS4Driver.Configure();
		}
		[DllImport("Ci62.dll")]
		public static extern bool Configure();

		/// <summary>
		/// Each instance of this class reaches the same static entry point, so connecting through
		/// one instance is seen by all others.
		/// </summary>
		bool IXDS4Driver.Connect()
		{
			return Ci6200XDS4Driver.Connect();
		}
		[DllImport("Ci62.dll")]
		public static extern bool Connect();

		bool IXDS4Driver.Disconnect()
		{
			return Ci6200XDS4Driver.Disconnect();
		}
		[DllImport("Ci62.dll")]
		public static extern bool Disconnect();

		string IXDS4Driver.Execute(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.Execute(setting));
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr Execute(string cmdstring);

		/// <summary>
		/// The same length rules apply here: the counts are trusted as given and must fit their
		/// arrays.
		/// </summary>
		int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
		{
			return Ci6200XDS4Driver.ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
		}
		[DllImport("Ci62.dll")]
		public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

		string IXDS4Driver.GetAvailableSettings()
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetAvailableSettings());
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetAvailableSettings();

		string IXDS4Driver.GetCalMode()
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetCalMode());
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetCalMode();

		int IXDS4Driver.GetCalProgress()
		{
			return Ci6200XDS4Driver.GetCalProgress();
		}
		[DllImport("Ci62.dll")]
		public static extern int GetCalProgress();

		int IXDS4Driver.GetCalStatus()
		{
			return Ci6200XDS4Driver.GetCalStatus();
		}
		[DllImport("Ci62.dll")]
		public static extern int GetCalStatus();

		string IXDS4Driver.GetCalSteps()
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetCalSteps());
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetCalSteps();

		int IXDS4Driver.GetLastErrorCode()
		{
			return Ci6200XDS4Driver.GetLastErrorCode();
		}
		[DllImport("Ci62.dll")]
		public static extern int GetLastErrorCode();

		/// <summary>
		/// The pointer is read at once into a managed string, so later native calls that reuse the
		/// library's buffer do not change the text already returned.
		/// </summary>
		string IXDS4Driver.GetLastErrorString()
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetLastErrorString());
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetLastErrorString();

		string IXDS4Driver.GetOption(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetOption(setting));
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetOption(string setting);

		int IXDS4Driver.GetSampleCount()
		{
			return Ci6200XDS4Driver.GetSampleCount();
		}
		[DllImport("Ci62.dll")]
		public static extern int GetSampleCount();

		float IXDS4Driver.GetSampleData(int dataSet, int wl)
		{
			return Ci6200XDS4Driver.GetSampleData(dataSet, wl);
		}
		[DllImport("Ci62.dll")]
		public static extern float GetSampleData(int dataSet, int wl);

		string IXDS4Driver.GetSerialNum()
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetSerialNum());
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetSerialNum();

		string IXDS4Driver.GetSettingOptions(string setting)
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetSettingOptions(setting));
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetSettingOptions(string setting);

		/// <summary>
		/// GetSpectralData mirrors GetSampleData in signature. Both take a data-set index and a
		/// wavelength index and return a float straight from Ci62.dll.
		/// </summary>
		float IXDS4Driver.GetSpectralData(int dataSet, int wl)
		{
			return Ci6200XDS4Driver.GetSpectralData(dataSet, wl);
		}
		[DllImport("Ci62.dll")]
		public static extern float GetSpectralData(int dataSet, int wl);

		int IXDS4Driver.GetSpectralSetCount()
		{
			return Ci6200XDS4Driver.GetSpectralSetCount();
		}
		[DllImport("Ci62.dll")]
		public static extern int GetSpectralSetCount();

		string IXDS4Driver.GetSpectralSetName(int index)
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.GetSpectralSetName(index));
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr GetSpectralSetName(int index);

		int IXDS4Driver.GetWavelengthCount()
		{
			return Ci6200XDS4Driver.GetWavelengthCount();
		}
		[DllImport("Ci62.dll")]
		public static extern int GetWavelengthCount();

		/// <summary>
		/// The wavelength value comes back as an int, not a float, exactly as the library returns
		/// it.
		/// </summary>
		int IXDS4Driver.GetWavelengthValue(int index)
		{
			return Ci6200XDS4Driver.GetWavelengthValue(index);
		}
		[DllImport("Ci62.dll")]
		public static extern int GetWavelengthValue(int index);

		bool IXDS4Driver.IsConnected()
		{
			return Ci6200XDS4Driver.IsConnected();
		}
		[DllImport("Ci62.dll")]
		public static extern bool IsConnected();

		bool IXDS4Driver.IsDataReady()
		{
			return Ci6200XDS4Driver.IsDataReady();
		}
		[DllImport("Ci62.dll")]
		public static extern bool IsDataReady();

		bool IXDS4Driver.Measure()
		{
			return Ci6200XDS4Driver.Measure();
		}
		[DllImport("Ci62.dll")]
		public static extern bool Measure();

		bool IXDS4Driver.ScanAbort()
		{
			return Ci6200XDS4Driver.ScanAbort();
		}
		[DllImport("Ci62.dll")]
		public static extern bool ScanAbort();

		/// <summary>
		/// Scan configuration reaches Ci62.dll unchanged. ScanIsSupported is a separate query, and
		/// nothing here calls it first.
		/// </summary>
		bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
		{
			return Ci6200XDS4Driver.ScanConfig(patchCount, patchWidth);
		}
		[DllImport("Ci62.dll")]
		public static extern bool ScanConfig(int patchCount, float patchWidth);

		int IXDS4Driver.ScanGetCount()
		{
			return Ci6200XDS4Driver.ScanGetCount();
		}
		[DllImport("Ci62.dll")]
		public static extern int ScanGetCount();

		string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
		{
			return Marshal.PtrToStringAnsi(Ci6200XDS4Driver.ScanGetData(patchIndex, dataSet));
		}
		[DllImport("Ci62.dll")]
		public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

		int IXDS4Driver.ScanGetStatus()
		{
			return Ci6200XDS4Driver.ScanGetStatus();
		}
		[DllImport("Ci62.dll")]
		public static extern int ScanGetStatus();

		bool IXDS4Driver.ScanIsSupported()
		{
			return Ci6200XDS4Driver.ScanIsSupported();
		}
		[DllImport("Ci62.dll")]
		public static extern bool ScanIsSupported();

		bool IXDS4Driver.ScanStart()
		{
			return Ci6200XDS4Driver.ScanStart();
		}
		[DllImport("Ci62.dll")]
		public static extern bool ScanStart();

		bool IXDS4Driver.SetCurrentSample(int sample)
		{
			return Ci6200XDS4Driver.SetCurrentSample(sample);
		}
		[DllImport("Ci62.dll")]
		public static extern bool SetCurrentSample(int sample);

		bool IXDS4Driver.SetOption(string setting, string option)
		{
			return Ci6200XDS4Driver.SetOption(setting, option);
		}
		[DllImport("Ci62.dll")]
		public static extern bool SetOption(string setting, string option);

		/// <summary>
		/// As in the other two classes, this value is fixed in managed code and no native export is
		/// involved.
		/// </summary>
		bool IXDS4Driver.IsTransformSupported()
		{
			return false;
		}
	}
}
