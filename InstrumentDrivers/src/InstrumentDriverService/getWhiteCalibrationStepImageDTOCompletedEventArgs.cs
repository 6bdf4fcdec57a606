#pragma warning disable 1591

namespace InstrumentDrivers.InstrumentDriverService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class getWhiteCalibrationStepImageDTOCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        internal getWhiteCalibrationStepImageDTOCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public CalibrationStepImageDTO Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CalibrationStepImageDTO)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
