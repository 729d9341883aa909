/*
 * Applies a pending file update described by an XML instruction file and then restarts the main
 * application from its install folder. Main runs Voidish on a new thread, which waits and then
 * calls Clone. Clone sets the path fields, then runs VerifyXml, ExecuteCommands and CleanUp in
 * that order, stopping at the first failure. VerifyXml loads xmlInstructions, which
 * ExecuteCommands reads; ExecuteCommands fills tmpToDelete, which CleanUp empties from disk. Each
 * entry's target maps to one of three folders through GetTargetLocation, and Within rejects any
 * path that would leave its base folder.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;


/*
 Called *before* synapse startup! To upgrade/replace shared files 
 in other plugins, we need to ensure other plugins are really
 *not* loaded.
 */


namespace Jaltavan.Util
{
    /// <summary>
    /// Clone comes from ICloneable but returns the update outcome as a boxed bool, not a copy;
    /// Voidish casts it back.
    /// </summary>
    class UExec : ICloneable
    {
        string xmlPath; // the path the contains the xml containing file update instructions
        string xmlFile; // the file that contains the update instructions
        private XmlDocument xmlInstructions; // the xml in memory
        /// <summary>
        /// The install folder read by GetSynapsePath, or empty when the location file is missing;
        /// used for the restart and for the Bin and Plugins targets.
        /// </summary>
        string synapsePath;
        string temppath;
        /// <summary>
        /// Downloaded files wait here under the system temp folder, laid out as target\file.
        /// </summary>
        string dlpath;

       
        /// <summary>
        /// A new thread is a foreground thread by default, so the process keeps running after Main
        /// returns until the update finishes.
        /// </summary>
        static void Main(string[] args)
        {
            UExec uxec = new UExec();
            Thread updateThread = new Thread(uxec.Voidish);
            updateThread.Start();
        }

        public UExec()
        {
        }

        public void Voidish()
        {
            try
            {
                Thread.Sleep(2000); // 2 seconds because otherwise if synapse startup is too fast, some other issues might arise
                // Any exception from Clone or StartSynapse ends up in the empty catch below, so a
                // failure simply means no restart.
                bool result = (bool) Clone();
                if (result) // if files were updated ok, start synapse again
                {
                    StartSynapse();
                }
            }
            catch
            {
                // Should not be some error.
            }
        }


        private void StartSynapse()
        {
            string path = Path.Combine(synapsePath, "Synapse.exe");
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.WorkingDirectory = synapsePath;
            procInfo.FileName = path;
            // With UseShellExecute the executable is started through the shell as a process of its
            // own.
            procInfo.UseShellExecute = true;
            Process.Start(procInfo);
        }

        /// <summary>
        /// Source files that were copied; ExecuteCommands adds to it and CleanUp deletes them only
        /// after every command succeeded.
        /// </summary>
        List<FileInfo> tmpToDelete = new List<FileInfo>();
        /// <summary>
        /// Placeholders are replaced in GetTargetLocation; for example, with synapsePath C:\App the
        /// plugin folder becomes C:\App\..\Plugins.
        /// </summary>
        string BIN_DIR = "$SYNAPSE";
        string PLUGIN_DIR = "$SYNAPSE\\..\\Plugins";
        string resources = "$APPDATA\\Jaltavan\\Synapse\\Res";
        string registfile = "";



        public object Clone()
        {
            // The paths must be set before VerifyXml, which needs xmlFile and dlpath.
            xmlPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Jaltavan\\Synapse" + "\\Update";
            xmlFile = xmlPath + "\\update.xml";
            synapsePath = GetSynapsePath();
            temppath = Path.GetTempPath();
            dlpath = temppath + "\\Jaltavan" + "\\Synapse" + "\\Updates";
      
            // Verifying first means a missing source file aborts the run before any target is
            // touched.
            if (!VerifyXml())
            {
                return false;
            }
            if (!ExecuteCommands())
            {
                return false;
            }
            // CleanUp runs only on success, so after a failure the downloaded files and the
            // instruction file stay in place.
            CleanUp();
            return true;
        }

        private bool ExecuteCommands()
        {
            List<FileInfo> tmpToRemove = new List<FileInfo>();
            try
            {
                // Each child needs op, target, file and version attributes; a missing one throws
                // and the outer catch returns false.
                XmlNode updates = this.xmlInstructions.SelectSingleNode("//Updates");
                if (updates == null)
                {
                    return false; // weird xml format
                }
                if (updates.ChildNodes.Count < 1)
                {
                    return false;
                }
               
                foreach (XmlNode node in updates.ChildNodes)
                {
                    if (node.InnerText == null)
                    {
                        continue;
                    }
                    var target = node.Attributes["target"].Value;
                    var filename = node.Attributes["file"].Value;
                    var version = node.Attributes["version"].Value;
                    // For target Plugins and file a.dll this gives dlpath\Plugins\a.dll.
                    String sourceloc = Within(dlpath, target + "\\" + filename);
                    string targetloc = GetTargetLocation(target, filename); // i.e. Bin, Plugins, Res

                    // Removals are only collected here and carried out after the loop, so they
                    // happen only once every Add has succeeded.
                    if (node.Attributes["op"].Value == "Remove")
                    {
                        tmpToRemove.Add(new FileInfo(targetloc));
                    }

                    if (node.Attributes["op"].Value == "Add" && targetloc != null)
                    {

                        try
                        {
                            // Only files that did not exist before are recorded in the added-files
                            // list with their version.
                            if (!File.Exists(targetloc))
                            {
                                RegisterNewFile(targetloc, version);
                            }

                            File.Copy(sourceloc, targetloc, true);
                            tmpToDelete.Add(new FileInfo(sourceloc));
                        }
                        catch // problem replacing file.
                        {
                            // Returning here leaves earlier copies in place and skips all removals
                            // and the cleanup.
                            return false;
                        }
                    }
                    
                }

                // then remove files
                foreach (FileInfo fileInf in tmpToRemove)
                {
                    if (File.Exists(fileInf.FullName))
                    {
                        File.Delete(fileInf.FullName);
                    }
                }
            }
            catch // catch all the rest..
            {
                return false;
            }
            
            return true;
        }

        private void RegisterNewFile(string targetloc, string version)
        {
            // The added-files list lives next to the instruction file and is created on first use.
            this.registfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Jaltavan\\Synapse" + "\\Update\\addedFiles.xml";
            
            bool exists = System.IO.File.Exists(registfile);
            if (!exists)
            {
                CreateRegistry(this.registfile);
            }

            XmlDocument tempDoc = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while loading.
            tempDoc.XmlResolver = null;
            tempDoc.Load(this.registfile);
            
            // Without an Added root the new file is silently not recorded.
            XmlNode node = tempDoc.SelectSingleNode("//Added");
            if (node == null)
            {
                return;
            }

            // Appends an element File with version and name, where name is the full target path.
            XmlNode child = tempDoc.CreateNode(XmlNodeType.Element, "File", "");
            XmlAttribute ver = tempDoc.CreateAttribute("version", "");
            XmlAttribute name = tempDoc.CreateAttribute("name", "");
            ver.Value = version;
            name.Value = targetloc;
            child.Attributes.Append(ver);
            child.Attributes.Append(name);
            node.AppendChild(child);
            tempDoc.Save(this.registfile);
        }

        private void CreateRegistry(string registfile)
        {
            XmlDocument doc = new XmlDocument();
            // The skeleton is built in memory and then loaded and saved, so the file on disk holds
            // only an empty Added root.
            XmlTextWriter tempwriter = new XmlTextWriter(new MemoryStream(), System.Text.Encoding.Default);
            tempwriter.Formatting = Formatting.Indented;
            tempwriter.Indentation = 4;
            tempwriter.WriteStartDocument();
            tempwriter.WriteStartElement("Added");
             tempwriter.WriteEndElement();
            tempwriter.WriteEndDocument();
            tempwriter.Flush();
            // The writer leaves the stream at its end, so it must be rewound before Load can read
            // it.
            tempwriter.BaseStream.Position = 0;
            doc.Load(tempwriter.BaseStream);
            doc.Save(registfile);
        }

        private string GetTargetLocation(string target, string filename) // allowed targets so far: Bin, Plugins, Res
        {

            // Matching ignores case, so "bin" and "BIN" both map to the install folder; an unknown
            // target returns null, which VerifyXml treats as failure.
            string[] cond = { "Bin", "Plugins", "Res" };
            string lower = target.ToLower();

            if (lower == cond[0].ToLower())
            {
                string targetloc = BIN_DIR.Replace("$SYNAPSE", synapsePath);
                return Within(targetloc, filename);
            }

            if (lower == cond[1].ToLower())
            {
                return Within(PLUGIN_DIR.Replace("$SYNAPSE", synapsePath), filename);
            }

            if (lower == cond[2].ToLower())
            {
                return Within(resources.Replace("$APPDATA", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)), filename);
            }
            return null;
        }

        // Joins the folder and the name; returns null if the result would lie outside the folder
        private static string Within(string baseDir, string name)
        {
            // The trailing separator keeps a sibling such as C:\Up2 from matching the prefix
            // C:\Up.
            string root = Path.GetFullPath(baseDir + "\\");
            // For base C:\Up and name ..\x.dll the full path is C:\x.dll, which lacks the prefix
            // C:\Up\, so null is returned.
            string full = Path.GetFullPath(baseDir + "\\" + name);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // The joined path is returned as written, not in its normalised form.
            return baseDir + "\\" + name;
        }

        private void CleanUp()
        {
            // deletes the temp files
            foreach (FileInfo fInfo in tmpToDelete) // files to be deleted
            {
                // Each delete is guarded on its own, so one locked file does not stop the rest.
                try
                {
                    if (File.Exists(fInfo.FullName))
                    {
                        File.Delete(fInfo.FullName);
                    }
                }
                catch
                {
                    // whatever..
                }
            }
            // This delete is unguarded; if it throws, the exception reaches Voidish and the
            // restart is skipped.
            if (File.Exists(xmlFile)) // delete the xml file after all copys and moves
            {   
                File.Delete(xmlFile);
            }
        }

        // Method that tests that all the file copies contained in the xml do exist
        private bool VerifyXml()
        {
            // No instruction file means there is no pending update, so Clone returns false and
            // nothing is restarted.
            if (!File.Exists(xmlFile))
            {
                return false;
            }
            try // try to open xml file
            {
                this.xmlInstructions = new XmlDocument();
                this.xmlInstructions.XmlResolver = null;
                this.xmlInstructions.Load(xmlFile);
            }
            catch // couldnt open the xml
            {
                return false;
            }
            try
            {
                XmlNode updates = this.xmlInstructions.SelectSingleNode("//Updates");
                if (updates == null)
                {
                    return false; // weird format
                }
                if (updates.ChildNodes.Count < 1)
                {
                    return false;
                }

                foreach (XmlNode node in updates.ChildNodes)
                {
                    if (node.InnerText == null)
                    {
                        continue;
                    }
                    // Only Add entries are checked here; Remove entries pass without any check.
                    if (node.Attributes["op"].Value == "Add")
                    {
                        var target = node.Attributes["target"].Value;
                        var filename = node.Attributes["file"].Value;
                        String sourceloc = Within(dlpath, target + "\\" + filename);
                        // The null check comes first, so File.Exists is never given a rejected
                        // path.
                        if (sourceloc == null || GetTargetLocation(target, filename) == null || !File.Exists(sourceloc))
                        {
                            return false;
                        }
                    }
                }
            }
            catch // catch all other errors...
            {
                return false;
            }

            return true;
        }


        private string GetSynapsePath()
        {
            // The first line of this file holds the install folder.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Jaltavan\\Synapse" + "\\Synapse.location";
         
            try
            {
                if (File.Exists(path))
                {
                    // An empty file gives an empty array, so the index throws and the catch
                    // returns an empty string.
                    return File.ReadAllLines(path)[0];
                }
            }
            catch
            {
                return ""; // fail
            }
            return ""; // fail
        }


    }
}
