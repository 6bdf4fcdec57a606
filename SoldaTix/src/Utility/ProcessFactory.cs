/*
 * Creates process wrappers and ProcessStartInfo objects; each Create call wraps a new, not yet
 * started Process, so no wrapper shares a process.
 */
using System.Diagnostics;

namespace SoldaTix.Utility {
    public class ProcessFactory : IProcessFactory {
        public IProcess Create() {
            return new ProcessImplementation(new Process());
        }

        public ProcessStartInfo CreateStartInfo(string fileName) {
            return new ProcessStartInfo(fileName);
        }

        public ProcessStartInfo CreateStartInfo(string fileName, string arguments) {
            return new ProcessStartInfo(fileName, arguments);
        }

        public ProcessStartInfo CreateStartInfo(string fileName, string arguments, string workingDirectory) {
            // Sets only these three properties; the rest keep their ProcessStartInfo defaults.
            return new ProcessStartInfo() {
                FileName = fileName,
                Arguments = arguments,
                WorkingDirectory = workingDirectory
            };
        }
    }
}
