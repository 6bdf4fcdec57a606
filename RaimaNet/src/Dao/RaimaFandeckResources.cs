/*
 * Writes two embedded .dbd resources into a destination folder, creating the folder if needed and
 * overwriting files already there. Each file is read as a manifest resource stream and copied byte
 * for byte into a new file.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace RaimaNet.Dao
{
    public class RaimaFandeckResources
    {
        public virtual void CreateSourceDbdFiles(string destination) {
            // GetCallingAssembly here returns the assembly of the method that called
            // CreateSourceDbdFiles, so the resources must be embedded in that assembly.
            CopyEmbeddedResourceToLocation(Assembly.GetCallingAssembly(), "RaimaNet.Resources.formbook.dbd",
                Path.Combine(destination, "formbook.dbd"));

            CopyEmbeddedResourceToLocation(Assembly.GetCallingAssembly(), "RaimaNet.Resources.formbook32.dbd",
                Path.Combine(destination, "formbook32.dbd"));
        }

        [SuppressMessage("Microsoft.Security", "CA2000:DisposeObjectsBeforeLosingScope", Scope = "member", Target = "RaimaNet.Dao.RaimaFandeckResources.#CopyEmbeddedResourceToLocation(System.Reflection.Assembly,System.String,System.String)", Justification = "dotNET future issue")]
        private static void CopyEmbeddedResourceToLocation(Assembly asm, string resourceName, string destination) {

            using (Stream resourceToSave = asm.GetManifestResourceStream(resourceName)) {
                // A missing resource throws before any directory or file is created.
                if (resourceToSave == null)
                {
                    throw new ApplicationException($"Failed to load resource {resourceName} from assembly {asm.GetName()}");
                }

                CreateDirectoryIfNecessary(destination);
                // FileMode.Create truncates any existing file at this path, so a rerun replaces
                // earlier copies.
                using (var output = new FileStream(destination,
                                                   FileMode.Create)) {
                    resourceToSave.CopyTo(output);
                }
            }
        }

        private static void CreateDirectoryIfNecessary(string destination) {
            var directoryToCreate = Path.GetDirectoryName(destination);

            if (!Directory.Exists(directoryToCreate)) {
                Directory.CreateDirectory(directoryToCreate);
            }
        }
    }
}
