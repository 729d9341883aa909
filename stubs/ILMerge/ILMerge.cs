// A stand-in for ILMerge written for this build: the members the deployment's Merger calls, merging the input
// assemblies into one with ILRepack.
using System;
using System.Collections.Generic;
using System.IO;
using ILRepacking;

namespace ILMerging
{
    /// <summary>
    /// Merges assemblies into one: the first input is the primary one, whose name and attributes
    /// the output keeps; the types and resources of all of them go into <see cref="OutputFile"/>.
    /// </summary>
    public class ILMerge
    {
        /// <summary>
        /// The kind of file written.
        /// </summary>
        public enum Kind
        {
            Dll,
            Exe,
            WinExe
        }

        private string[] inputs = new string[0];

        public string OutputFile { get; set; }

        /// <summary>
        /// Whether the symbols of the inputs are merged too.
        /// </summary>
        public bool DebugInfo { get; set; }

        /// <summary>
        /// Whether the assembly attributes of every input are kept, not only the primary's.
        /// </summary>
        public bool CopyAttributes { get; set; }

        /// <summary>
        /// Whether the merge writes a log to <see cref="LogFile"/>.
        /// </summary>
        public bool Log { get; set; }

        public string LogFile { get; set; }

        public Kind TargetKind { get; set; }

        public void SetInputAssemblies(string[] assemblies)
        {
            inputs = assemblies;
        }

        /// <summary>
        /// Writes the merged assembly; throws when an input cannot be read or merged.
        /// </summary>
        public void Merge()
        {
            RepackOptions options = new RepackOptions();
            options.OutputFile = OutputFile;
            options.InputAssemblies = inputs;
            // References are looked for beside the inputs.
            List<string> dirs = new List<string>();
            foreach (string input in inputs)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(input));
                if (!dirs.Contains(dir))
                    dirs.Add(dir);
            }
            options.SearchDirectories = dirs;
            options.DebugInfo = DebugInfo;
            options.CopyAttributes = CopyAttributes;
            // Several inputs carry the same assembly attributes (title, version, ...).
            options.AllowMultipleAssemblyLevelAttributes = CopyAttributes;
            options.Log = Log;
            options.LogFile = LogFile;
            options.TargetKind = (ILRepack.Kind)Enum.Parse(typeof(ILRepack.Kind), TargetKind.ToString());
            new ILRepack(options).Repack();
        }
    }
}
