using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace SoldaTix.Utility
{
    /// <summary>
    /// Loads the non-framework references of an assembly from the given folders, loading each from
    /// bytes and recursing into its own references; a static cache ties results across calls.
    /// </summary>
    public static class AssemblyUtils
    {
        /// <summary>
        ///     Loads custom assemblies together with their dependencies
        /// </summary>
        /// <param name="assembly">The assembly to dynamicallly load</param>
        /// <param name="dependentAssemblyLocations">
        ///     I can handle either a partial or full path to the location(s) of other assemblies
        ///     on which your assembly depends
        ///     So if you depend on a couple external custom assemblies, put then in a common folder and pass 
        ///     me that folder path
        /// </param>
        /// <returns>A collection of all assemblies you could ever want...</returns>
        public static IEnumerable<CustomAssembly> DynamicallyLoadAssemblyDependencyTree(this Assembly assembly, IList<string> dependentAssemblyLocations)
        {

            // Sorting by the loaded assembly's full name keeps the result order independent of
            // reference order and folder order.
            return new CustomAssemblyCollection(RecursiveAssemblyDigger(assembly, dependentAssemblyLocations)
                .OrderBy(ca => ca.Assembly.FullName));
        }

        /// <summary>
        ///     BEWARE, SUPER RECURSIVE, POTENTIALLY COMPLEX EXECUTION AND SIDE EFFECTS!
        /// </summary>
        static CustomAssemblyCollection RecursiveAssemblyDigger(this Assembly assembly,
            IList<string> dependentAssemblyLocations)
        {

            // we need to get the references for this assembly and all one more subsequent level deep
            IList<AssemblyName> referencedAssemblyNames = assembly.GetNonDotNetReferencedAssemblies().ToList();

            // Direct references go into customAssemblies first; deeper results wait in
            // depthAssemblies and are merged afterwards, so a deeper duplicate folds into the
            // direct entry instead of replacing it.
            var customAssemblies = new CustomAssemblyCollection();
            var depthAssemblies = new CustomAssemblyCollection();
            foreach (AssemblyName nextAssemblyName in referencedAssemblyNames)
            {
                // our new assembly depends on this. IF it's a non-.net dependency...
                foreach (string location in dependentAssemblyLocations)
                {
                    // Builds "<folder>\<Name>.dll", adding the separator only when missing; "libs"
                    // and "Foo" give "libs\Foo.dll". A partial folder resolves against the current
                    // directory.
                    string path = (location.EndsWith("\\", StringComparison.Ordinal) ? location : location + "\\") +
                                  nextAssemblyName.Name + ".dll";

                    // Every folder is tried, so a name found in two folders is handled twice; the
                    // second hit only adds its path to the first entry.
                    if (File.Exists(path))
                    {
                        var newAssembly = new CustomAssembly(nextAssemblyName, path);
                        // Added before the cache check, so an assembly loaded by an earlier call
                        // still appears in this call's result.
                        customAssemblies.Add(newAssembly);

                        byte[] assemblyBytes = File.ReadAllBytes(path);
                        // dive another layer and capture both the master and sub references

                        // avoid loading the exact same thing over and over...
                        // otherwise we run into issues where we get reloading

                        if (LoadedAssemblies.Contains(newAssembly))
                        {
                            // The cache matches by simple name, so a second version with the same
                            // name reuses the first loaded assembly and is not recursed into
                            // again.
                            CustomAssembly existingAssemblyWeHaveLoaded =
                                LoadedAssemblies.FirstOrDefault(la => la.AssemblyName.Name == newAssembly.AssemblyName.Name);

                            if (existingAssemblyWeHaveLoaded != null)
                            {
                                newAssembly.Assembly = existingAssemblyWeHaveLoaded.Assembly;
                                // Skips loading and recursion for this folder only; the remaining
                                // folders are still tried.
                                continue; // move along
                            }
                        }

                        // this smells funny as hell, I can't call the extension method on the same executing object...
                        // it's really re-entrant!
                        Assembly newAssemblyFromByteArray = Assembly.Load(assemblyBytes);
                        // Loading from bytes leaves no open handle on the file, because the bytes
                        // were read and the file closed first.
                        newAssembly.Assembly = newAssemblyFromByteArray;
                        // Cached before recursing, so a reference cycle back to this assembly
                        // reaches the cache branch instead of recursing forever.
                        LoadedAssemblies.Add(newAssembly);

                        depthAssemblies.AddMany(RecursiveAssemblyDigger(newAssemblyFromByteArray,
                            dependentAssemblyLocations));

                    }
                    // else, your assembly references some other assembly that's not in the locations you specified... 
                    // you will get an exception mentioning this assembly name has failed to load
                }

            }
            // Merged through Add, so same-name entries collapse into one with extra names or
            // paths.
            customAssemblies.AddMany(depthAssemblies);

            return customAssemblies;
        }

        /// <summary>
        /// Shared by every call for the life of the process; nothing in this class clears it.
        /// </summary>
        static readonly CustomAssemblyCollection LoadedAssemblies = new CustomAssemblyCollection();

        [DebuggerDisplay("{Assembly}, Versions:{AssemblyNames.Count}, ReferencePaths:{AttemptedReferencePaths.Count}")]
        public class CustomAssembly
        {
            public Assembly Assembly { get; set; }
            public AssemblyName AssemblyName { get; set; }

            /// <summary>
            /// Every distinct full name, for example each version, seen for this simple name; the
            /// first is AssemblyName.
            /// </summary>
            public IList<AssemblyName> AssemblyNames { get; set; }

            public string AssemblyPath { get; set; }
            /// <summary>
            /// Every path at which a file with this exact full name was found.
            /// </summary>
            public HashSet<string> AttemptedReferencePaths { get; set; }

            public CustomAssembly(AssemblyName assemblyName, string path)
            {
                AssemblyName = assemblyName;
                AssemblyPath = path;
                AssemblyNames = new List<AssemblyName> { assemblyName };
                AttemptedReferencePaths = new HashSet<string>() { path };
            }
        }

        /// <summary>
        /// List that keeps one entry per simple name through Add; Insert and the indexer bypass
        /// that rule.
        /// </summary>
        private class CustomAssemblyCollection : IList<CustomAssembly>
        {
            private readonly List<CustomAssembly> backingCollection;

            public CustomAssembly this[int index]
            {
                get { return backingCollection[index]; }
                set { backingCollection[index] = value; }
            }

            public int Count => backingCollection.Count;

            public bool IsReadOnly => (backingCollection as IList<CustomAssembly>).IsReadOnly;

            public CustomAssemblyCollection()
            {
                backingCollection = new List<CustomAssembly>();
            }

            public CustomAssemblyCollection(IEnumerable<CustomAssembly> initialCollection)
            {
                backingCollection = new List<CustomAssembly>(initialCollection);
            }

            public void Add(CustomAssembly item)
            {
                // Same full name: only the new path is recorded. Same simple name with another
                // full name: the full name is recorded as an alternative. Otherwise the item is
                // appended.
                var existingAssembly = backingCollection.FirstOrDefault(ca => ca.AssemblyName.FullName == item.AssemblyName.FullName);

                if (existingAssembly == null)
                {
                    existingAssembly = backingCollection.FirstOrDefault(ca => ca.AssemblyName.Name == item.AssemblyName.Name);

                    if (existingAssembly == null)
                    {
                        backingCollection.Add(item);
                    }
                    else
                    {
                        // otherwise, add an alternative assembly name...
                        if (existingAssembly.AssemblyNames.Select(an => an.FullName).All(fn => !item.AssemblyName.FullName.Equals(fn)))
                        {
                            existingAssembly.AssemblyNames.Add(item.AssemblyName);
                        }
                    }

                }
                else
                {
                    // should be impossible to have no assembly reflection path...
                    if (existingAssembly.AttemptedReferencePaths == null)
                    {
                        existingAssembly.AttemptedReferencePaths = new HashSet<string>();
                    }

                    existingAssembly.AttemptedReferencePaths.Add(item.AssemblyPath);

                }
            }

            public void AddMany(IEnumerable<CustomAssembly> collection)
            {
                foreach (CustomAssembly ca in collection)
                {
                    Add(ca);
                }

            }

            public void Clear()
            {
                backingCollection.Clear();
            }

            public bool Contains(CustomAssembly item)
            {
                // True also for any entry sharing the simple name, even when the full names
                // differ.
                return backingCollection.Contains(item) || backingCollection.Any(ca => ca.AssemblyName.Name == item.AssemblyName.Name);
            }

            public void CopyTo(CustomAssembly[] array, int arrayIndex)
            {
                backingCollection.CopyTo(array, arrayIndex);
            }

            public IEnumerator<CustomAssembly> GetEnumerator()
            {
                return backingCollection.GetEnumerator();
            }

            public int IndexOf(CustomAssembly item)
            {
                return backingCollection.IndexOf(item);
            }

            public void Insert(int index, CustomAssembly item)
            {
                backingCollection.Insert(index, item);
            }

            public bool Remove(CustomAssembly item)
            {
                return backingCollection.Remove(item);
            }

            public void RemoveAt(int index)
            {
                backingCollection.RemoveAt(index);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return backingCollection.GetEnumerator();
            }
        }

        public static IEnumerable<AssemblyName> GetNonDotNetReferencedAssemblies(this Assembly assembly)
        {
            // Names are matched ordinally, so case must match exactly.
            var exclusions = new List<string>
            {
                "mscorlib",
                "System",
                "System.Data",
                "System.Design",
                "System.Drawing",
                "System.Windows.Forms",
                "System.Xml"
            };
            return GetReferencedAssembliesExcluding(assembly, exclusions);
        }

        public static IEnumerable<AssemblyName> GetReferencedAssembliesExcluding(this Assembly assembly,
            IList<string> assembliesNamesToExclude)
        {
            // Only exact simple-name matches are dropped: a listed name always makes the full name
            // start with that entry too. "System.Data" is dropped; "System.Core" is kept and
            // looked for in the folders.
            return assembly.GetReferencedAssemblies()
                .Where(an => assembliesNamesToExclude.All(name => !name.Equals(an.Name, StringComparison.Ordinal))
                || assembliesNamesToExclude.All(name => !an.FullName.StartsWith(name, StringComparison.Ordinal)));
        }
    }
}
