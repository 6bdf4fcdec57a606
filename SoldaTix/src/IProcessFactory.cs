/*
 * Creates IProcess instances through its base factory interface and builds start info from a file
 * name, arguments and a working directory.
 */
using System.Diagnostics;

namespace SoldaTix.Utility {
    public interface IProcessFactory : IFactory<IProcess> {
        ProcessStartInfo CreateStartInfo(string fileName);
        ProcessStartInfo CreateStartInfo(string fileName, string arguments);
        ProcessStartInfo CreateStartInfo(string fileName, string arguments, string workingDirectory);
    }
}
