namespace InstrumentDrivers
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.InteropServices;

    /// <summary>
    /// XDS4 DLL Driver
    /// </summary>
    public class XDS4Driver
    {
        /// <summary>
        /// Delegate to take in no parameters but return a bool
        /// </summary>
        /// <returns></returns>
        public delegate bool BoolFromVoid();

        /// <summary>
        /// Delegate to take in an int as a parameter but return a bool
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public delegate bool BoolFromInt(int param);

        /// <summary>
        /// Delegate to take in a string as a parameter but return a bool
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public delegate bool BoolFromString(string param);

        /// <summary>
        /// Delegate to take in two strings as a parameter but return a bool
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <returns></returns>
        public delegate bool BoolFromStringString(string param1, string param2);

        /// <summary>
        /// Delegate to take in no parameters but return an int
        /// </summary>
        /// <returns></returns>
        public delegate int IntFromVoid();

        /// <summary>
        /// Delegate to take in an int as a parameter but return an int
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public delegate int IntFromInt(int param);

        /// <summary>
        /// Delegate to take in no parameters but return an string
        /// </summary>
        /// <returns></returns>
        public delegate string StringFromVoid();

        /// <summary>
        /// Delegate to take in an int as a parameter but return a string
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public delegate string StringFromInt(int param);

        /// <summary>
        /// Delegate to take in a string as a parameter but return a string
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public delegate string StringFromString(string param);

        /// <summary>
        /// Delegate to take in two ints as parameters but return a float
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <returns></returns>
        public delegate float FloatFromIntInt(int param1, int param2);

        #region XDS4 DLL functions

        /// <summary>
        /// Connect to Light Source
        /// </summary>
        public BoolFromVoid Connect;

        /// <summary>
        /// Disconnect from Light Source
        /// </summary>
        public BoolFromVoid Disconnect;

        /// <summary>
        /// Is the Light Source currently Connected
        /// </summary>
        public BoolFromVoid IsConnected;

        /// <summary>
        /// Set the Language encoding 
        /// </summary>
        /// <param name="param">0 = ASCII, 1 = Unicode, 2 = NVP</param>
        /// <returns></returns>
        public BoolFromInt SetLanguage;

        /// <summary>
        /// Get the number of angles
        /// </summary>
        /// <returns></returns>
        public IntFromVoid GetAngles;

        /// <summary>
        /// Get the number of wavelengths
        /// </summary>
        /// <returns></returns>
        public IntFromVoid GetWavelengths;

        /// <summary>
        /// Get a string value for a specific angle index
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public StringFromInt GetAngleValue;

        /// <summary>
        /// Get an int value for a specific wavelength
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public IntFromInt GetWavelengthValue;

        /// <summary>
        /// Executes a sample measurement in the light source.
        /// </summary>
        /// <returns></returns>
        public BoolFromVoid Measure;

        /// <summary>
        /// Retrieve spectral data
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <returns></returns>
        public FloatFromIntInt GetSpectralData;

        /// <summary>
        /// Check to see if there is data available
        /// </summary>
        /// <returns></returns>
        public BoolFromVoid IsDataReady;

        /// <summary>
        /// Get the serial number of the instrument
        /// </summary>
        /// <returns></returns>
        public StringFromVoid GetSerialNum;

        /// <summary>
        /// Get the information if the last calibration was successful.
        /// </summary>
        /// <returns></returns>
        public BoolFromVoid GetCalStatus;

        /// <summary>
        /// Calibrates the light source to previous saved parameters
        /// </summary>
        /// <returns></returns>
        public BoolFromVoid Calibrate;

        /// <summary>
        /// Gets the Calibration step for the given calibration mode you are utilizing
        /// </summary>
        /// <returns></returns>
        public StringFromVoid GetCalSteps;

        /// <summary>
        /// Tell the XDS Light Source system you are at a certain step in the calibration process
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public BoolFromString CalibrateStep;

        /// <summary>
        /// Get the Mode that XDS Light Source is in.
        /// </summary>
        /// <returns></returns>
        public StringFromVoid GetCalMode;

        /// <summary>
        /// Get the percentage complete for a calibration
        /// </summary>
        /// <returns></returns>
        public IntFromVoid GetCalProgress;

        /// <summary>
        /// Abort the calibration process
        /// </summary>
        /// <returns></returns>
        public BoolFromVoid AbortCalibration;

        /// <summary>
        /// Clears all the samples that the XDS Light Source has stored
        /// </summary>
        public BoolFromVoid ClearSamples;

        /// <summary>
        /// Get the sample count the XDS Light Source has
        /// </summary>
        /// <returns></returns>
        public IntFromVoid GetSampleCount;

        /// <summary>
        /// Set the current sample index to retrieve
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public BoolFromInt SetCurrentSample;

        /// <summary>
        /// Get the spectral data for a certain sample index
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <returns></returns>
        public FloatFromIntInt GetSampleData;

        /// <summary>
        /// (XR Module)
        /// 
        /// Configures an XR Module for operation.
        /// </summary>
        /// <returns>Success boolean</returns>
        public BoolFromVoid Configure;

        /// <summary>
        /// Used to get the settings that are consistent with the XDS Light Source.
        /// </summary>
        /// <returns></returns>
        public StringFromVoid GetAvailableSettings;

        /// <summary>
        /// Gets the setting options available for a given setting
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public StringFromString GetSettingOptions;

        /// <summary>
        /// Get the Option from the XDS Light source module
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public StringFromString GetOption;

        /// <summary>
        /// Set the Option in the XDS Light source module
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <returns></returns>
        public BoolFromStringString SetOption;

        /// <summary>
        /// Get the exit code of the last function evaluated in the XDS Light Source driver.
        /// </summary>
        /// <returns></returns>
        public IntFromVoid GetLastErrorCode;

        /// <summary>
        /// Get the error string of the last function evaluated in the XDS Light Source driver
        /// </summary>
        /// <returns></returns>
        public StringFromVoid GetLastErrorString;

        /// <summary>
        /// Sends a string command DLL instead of individual calls.
        /// </summary>
        public StringFromString Execute;

        #endregion

        /// <summary>
        /// These stubs are what the delegates call when no DLL is loaded. Because they are virtual,
        /// the delegates bound in InitializeDelegatesToDummy dispatch to any override in a derived
        /// class.
        /// </summary>
        public virtual bool DummyType1() { return false; }

        public virtual bool DummyType2(int param) { return false; }

        public virtual int DummyType3() { return 0; }

        public virtual string DummyType4(int param) { return ""; }

        public virtual int DummyType5(int param) { return param; }

        public virtual float DummyType6(int param1, int param2) { return 0.0f; }

        public virtual string DummyType7() { return ""; }

        public virtual bool DummyType8(string param) { return false; }

        public virtual string DummyType9(string param) { return ""; }

        public virtual bool DummyType10(string param1, string param2) { return false; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XDS4Driver"/> class.
        /// </summary>
        protected XDS4Driver()
        {
            // The protected constructor loads no DLL. Every delegate instead points at a virtual
            // stub, so a derived class can override the stubs and run without the native library.
            InitializeDelegatesToDummy();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XDS4Driver"/> class.
        /// </summary>
        /// <param name="dllName">The name of the DLL to open.</param>
        public XDS4Driver(string dllName)
        {
            // All thirty-one functions are bound here, in this constructor. A name or library
            // problem surfaces only when the affected delegate is first called.
            InitializeDelegates(dllName);
        }

        /// <summary>
        /// Initializes all the driver delegates.
        /// </summary>
        /// <param name="dllName">The name of the DLL to open.</param>
        private void InitializeDelegates(string dllName)
        {
            // Each export is bound by its own name. Every name string must match the export in the
            // DLL, and each generic delegate type must match that export's native signature.
            Connect = CreateDynamicDllInvoke<BoolFromVoid>("Connect", dllName);
            Disconnect = CreateDynamicDllInvoke<BoolFromVoid>("Disconnect", dllName);
            IsConnected = CreateDynamicDllInvoke<BoolFromVoid>("IsConnected", dllName);
            SetLanguage = CreateDynamicDllInvoke<BoolFromInt>("SetLanguage", dllName);
            GetAngles = CreateDynamicDllInvoke<IntFromVoid>("GetAngles", dllName);
            GetWavelengths = CreateDynamicDllInvoke<IntFromVoid>("GetWavelengths", dllName);
            GetAngleValue = CreateDynamicDllInvoke<StringFromInt>("GetAngleValue", dllName);
            GetWavelengthValue = CreateDynamicDllInvoke<IntFromInt>("GetWavelengthValue", dllName);
            Measure = CreateDynamicDllInvoke<BoolFromVoid>("Measure", dllName);
            GetSpectralData = CreateDynamicDllInvoke<FloatFromIntInt>("GetSpectralData", dllName);
            IsDataReady = CreateDynamicDllInvoke<BoolFromVoid>("IsDataReady", dllName);
            GetSerialNum = CreateDynamicDllInvoke<StringFromVoid>("GetSerialNum", dllName);
            GetCalStatus = CreateDynamicDllInvoke<BoolFromVoid>("GetCalStatus", dllName);
            Calibrate = CreateDynamicDllInvoke<BoolFromVoid>("Calibrate", dllName);
            GetCalSteps = CreateDynamicDllInvoke<StringFromVoid>("GetCalSteps", dllName);
            CalibrateStep = CreateDynamicDllInvoke<BoolFromString>("CalibrateStep", dllName);
            GetCalMode = CreateDynamicDllInvoke<StringFromVoid>("GetCalMode", dllName);
            GetCalProgress = CreateDynamicDllInvoke<IntFromVoid>("GetCalProgress", dllName);
            AbortCalibration = CreateDynamicDllInvoke<BoolFromVoid>("AbortCalibration", dllName);
            ClearSamples = CreateDynamicDllInvoke<BoolFromVoid>("ClearSamples", dllName);
            GetSampleCount = CreateDynamicDllInvoke<IntFromVoid>("GetSampleCount", dllName);
            SetCurrentSample = CreateDynamicDllInvoke<BoolFromInt>("SetCurrentSample", dllName);
            GetSampleData = CreateDynamicDllInvoke<FloatFromIntInt>("GetSampleData", dllName);
            Configure = CreateDynamicDllInvoke<BoolFromVoid>("Configure", dllName);
            GetAvailableSettings = CreateDynamicDllInvoke<StringFromVoid>("GetAvailableSettings", dllName);
            GetSettingOptions = CreateDynamicDllInvoke<StringFromString>("GetSettingOptions", dllName);
            GetOption = CreateDynamicDllInvoke<StringFromString>("GetOption", dllName);
            SetOption = CreateDynamicDllInvoke<BoolFromStringString>("SetOption", dllName);
            GetLastErrorCode = CreateDynamicDllInvoke<IntFromVoid>("GetLastErrorCode", dllName);
            GetLastErrorString = CreateDynamicDllInvoke<StringFromVoid>("GetLastErrorString", dllName);
            Execute = CreateDynamicDllInvoke<StringFromString>("Execute", dllName);
        }

        /// <summary>
        /// Sets the delegates to dummy function calls that do nothing.
        /// </summary>
        private void InitializeDelegatesToDummy()
        {
            // Stubs are chosen by signature only. Each delegate type must be paired with a stub of
            // the same shape, or this assignment will not compile.
            Connect = DummyType1;
            Disconnect = DummyType1;
            IsConnected = DummyType1;
            SetLanguage = DummyType2;
            GetAngles = DummyType3;
            GetWavelengths = DummyType3;
            GetAngleValue = DummyType4;
            // This stub returns its argument, so each wavelength index maps to itself. Every other
            // stub returns false, 0, 0.0f or an empty string.
            GetWavelengthValue = DummyType5;
            Measure = DummyType1;
            GetSpectralData = DummyType6;
            IsDataReady = DummyType1;
            GetSerialNum = DummyType7;
            GetCalStatus = DummyType1;
            Calibrate = DummyType1;
            GetCalSteps = DummyType7;
            CalibrateStep = DummyType8;
            GetCalMode = DummyType7;
            GetCalProgress = DummyType3;
            AbortCalibration = DummyType1;
            ClearSamples = DummyType1;
            GetSampleCount = DummyType3;
            SetCurrentSample = DummyType2;
            GetSampleData = DummyType6;
            Configure = DummyType1;
            GetAvailableSettings = DummyType7;
            GetSettingOptions = DummyType9;
            GetOption = DummyType9;
            SetOption = DummyType10;
            GetLastErrorCode = DummyType3;
            GetLastErrorString = DummyType7;
            Execute = DummyType9;
        }

        /// <summary>
        /// Create's a delegate for a given DLL and function name.
        /// </summary>
        /// <typeparam name="T">The delegate type to create.</typeparam>
        /// <param name="functionName">The name of the function in the DLL to call.</param>
        /// <param name="library">The name of the DLL to load.</param>
        /// <returns>A delegate for the DLL function call.</returns>
        public T CreateDynamicDllInvoke<T>(string functionName, string library)
        {
            // Setup the Dynamic Assembly
            AssemblyName dynamicAssemblyName = new AssemblyName("DynamicDllInvoke") { Version = new Version(1, 0, 0, 0) };
            // A new dynamic assembly is defined on every call, so each bound function gets its own
            // assembly and module. This lets the same type name be reused for every function
            // without clashing. Run-only access means the assembly is never saved to disk.
            AssemblyBuilder dynamicAssembly = AppDomain.CurrentDomain.DefineDynamicAssembly(dynamicAssemblyName, AssemblyBuilderAccess.Run);

            // Create the Type builder
            TypeBuilder typeBuilder = dynamicAssembly
                .DefineDynamicModule("DynamicDllModule")
                .DefineType("DynamicDllInvokeType", TypeAttributes.Public | TypeAttributes.UnicodeClass);

            // Go get the delegates method info
            MethodInfo delegateMethodInfo = typeof(T).GetMethod("Invoke");

            // Get the parameters for the delegate
            Type[] parameterTypes = delegateMethodInfo.GetParameters().Select(param => param.ParameterType).ToArray();

            // Define the PInvoke method
            MethodBuilder pInvokeMethodBuilder = typeBuilder.DefinePInvokeMethod(functionName,
                library,
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static | MethodAttributes.PinvokeImpl,
                CallingConventions.Standard,
                delegateMethodInfo.ReturnType,
                parameterTypes,
                CallingConvention.Winapi,
                CharSet.Ansi);

            // Set the preserve SIG
            pInvokeMethodBuilder.SetImplementationFlags(pInvokeMethodBuilder.GetMethodImplementationFlags() | MethodImplAttributes.PreserveSig);

            // Create the type
            Type driverType = typeBuilder.CreateType();

            // Get the method info
            MethodInfo dynamicMethodInfo = driverType.GetMethod(functionName);

            // Create the delegate
            return (T)(object)Delegate.CreateDelegate(typeof(T), dynamicMethodInfo, true);
        }
    }
}
