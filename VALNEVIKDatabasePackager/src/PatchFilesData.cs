/*
 * Parses a patch description given as lines of text. VERSION and PATCH values are taken from their
 * marker lines. The lines under the APPLICATIONPATH, INSTALLPATH and LABELDESIGNERPATH headers are
 * sliced into three resource lists. The headers must appear in that order, because each section's
 * length comes from the index of the next header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIKDatabasePackager
{
    public class PatchFilesData
    {
        public IEnumerable<string> ApplicationResources { get; set; }
        public IEnumerable<string> LabelDesignerResources { get; set; }
        public string Patch { get; set; }
        public IEnumerable<string> ProgramDataResources { get; set; }
        public string VersionOfValnevikToPatch { get; set; }

        public static PatchFilesData InitializePatchInformationObject(IEnumerable<string> fileContents)
        {
            var allContents = fileContents.ToList();
            // First throws InvalidOperationException when no line starts with the marker; the
            // value is the line with "VERSION: " removed.
            var version = allContents.First(line => line.StartsWith("VERSION:", StringComparison.OrdinalIgnoreCase)).Replace("VERSION: ", string.Empty);
            var patch = allContents.First(line => line.StartsWith("PATCH:", StringComparison.OrdinalIgnoreCase)).Replace("PATCH: ", string.Empty);
            // IndexOf finds the first line equal to the matched header, giving the section start.
            var applicationStartIndex = allContents.IndexOf(allContents.First(line => line.StartsWith("APPLICATIONPATH:")));
            var programDataStartIndex = allContents.IndexOf(allContents.First(line => line.StartsWith("INSTALLPATH:")));
            var labelDesignerStartIndex = allContents.IndexOf(allContents.First(line => line.StartsWith("LABELDESIGNERPATH:")));

            var applicationIndex = applicationStartIndex + 1;
            var applicationCount = programDataStartIndex - applicationStartIndex - 3;
            var applicationPackageResources = new string[applicationCount];
            allContents.CopyTo(applicationIndex, applicationPackageResources, 0, applicationCount);

            var programDataIndex = programDataStartIndex + 1;
            var programDataCount = labelDesignerStartIndex - programDataStartIndex - 3;
            var programDataPackageResources = new string[programDataCount];
            allContents.CopyTo(programDataIndex, programDataPackageResources, 0, programDataCount);

            // The last section runs from after its header to the end of the input.
            var labelDesignerResources = allContents.Skip(labelDesignerStartIndex + 1).ToList();

            // Blank and whitespace-only lines are dropped from all three lists.
            var returnValue = new PatchFilesData
            {
                ApplicationResources = applicationPackageResources.Where(str => !string.IsNullOrWhiteSpace(str)).ToList(),
                LabelDesignerResources = labelDesignerResources.Where(str => !string.IsNullOrWhiteSpace(str)).ToList(),
                Patch = patch,
                ProgramDataResources = programDataPackageResources.Where(str => !string.IsNullOrWhiteSpace(str)).ToList(),
                VersionOfValnevikToPatch = version
            };

            return returnValue;
        }
    }
}
