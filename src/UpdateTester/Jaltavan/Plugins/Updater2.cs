/*
 * Checks for updates at startup, downloads the listed files one at a time, and then runs an
 * updater executable embedded as a resource. PreTypeLoad first checks the connection and makes
 * sure only one Synapse process is running. It then builds an XML inventory of local executables
 * and DLLs, posts it to the update server, and, if the reply lists updates, logs them and shows
 * UpdaterForm modally. ContLoad turns the reply's Updates nodes into DownTarget objects, and
 * NextDownload and DownloadCompleteCallback then call each other across background threads until
 * every target is marked handled. OnDownloadDone saves the reply, raises DownloadDone, runs the
 * updater and closes the form; PreExit later sends a short usage report.
 */
using System;
using System.Xml;
using Jaltavan.Util.Update;
using System.Reflection;
using Jaltavan.Core;
using Jaltavan.Util;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UpdateTester;

namespace Jaltavan.Plugins
{
    public class Updater2 : UpdateEngine, IPlugin, NamedItem
    {
        /// <summary>
        /// Reference time for the millisecond offsets that wl writes; PreTypeLoad and PreExit both
        /// reset it.
        /// </summary>
        static DateTime sysStart;
		bool coreUpdate;
        string temppath;
        string dlpath;
        UpdaterForm uf;
        /// <summary>
        /// bytesRead and totalBytes describe the current file; the global pair is the running sum
        /// of finished bytes and the sum of declared sizes across all targets.
        /// </summary>
        public delegate void DownloadProgressionHandler(int bytesRead, int totalBytes, DownTarget dt,int globalBytesRead,int globalBytesTotal);
        /// <summary>
        /// Identity sent in the inventory and in PreExit's report; CollectPlugs replaces it with a
        /// stored loader id when one is configured.
        /// </summary>
        Guid guid = new Guid();

        /// <summary>
        /// Server reply holding the Updates list; ContLoad reads it and OnDownloadDone saves it to
        /// disk.
        /// </summary>
        XmlDocument newPlugs;

        /// <summary>
        /// Set when another Synapse process is running; PreExit then skips its report.
        /// </summary>
        bool doNotUpload;
        /// <summary>
        /// Abort flag, set by a user termination or by PreTypeLoad's 5-second wait; once set,
        /// NextDownload and DownloadCompleteCallback stop chaining and OnDownloadDone only closes
        /// the form.
        /// </summary>
        bool schnellAborten;
        Thread guiThread;
        ApplicationContext guiCtxt;
        List<DownTarget> downTargets;
        /// <summary>
        /// Maps each target to true once it has been handled, whether downloaded, already present,
        /// rejected or skipped; NextDownload picks only targets still false.
        /// </summary>
        Dictionary<DownTarget, bool> downStatus;
        /// <summary>
        /// Sum of declared sizes, used as the global total in progress events; it is only ever
        /// added to.
        /// </summary>
        int sumOfTotalBytes;
        

        /// <summary>
        /// Set when a target flagged core is queued; it makes ExecuteHer start the updater as a
        /// separate process and keeps PreTypeLoad waiting after the dialog closes.
        /// </summary>
        bool requiresCoreUpdate;

        event DownloadProgressionHandler c;
        /// <summary>
        /// Synchronized accessors lock on the instance, so subscribing from the form thread and
        /// raising from a download thread do not interleave on the delegate field.
        /// </summary>
        public event DownloadProgressionHandler ProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { c += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { c -= value; }
        }

        /// <summary>
        /// Raised once per DownloadFromServer call with the full target list, before the first
        /// download starts.
        /// </summary>
        internal SingleEventHandler<List<DownTarget>> TargetsLoaded;

        public void CoreUpdate()
        {
            
        }

        public System.Version EngineVersion
        {
            get {
                return new System.Version(2, 2);
            }
        }

        public System.Version RequiredVersion
        {
            get { return new System.Version("3.2"); }
        }

        public string Name { get { return "Updater2"; } }

        /// <summary>
        /// Returns the log folder under application data and tries to create it first; creation
        /// errors are swallowed and the path is returned anyway.
        /// </summary>
        private static string GetLogDir()
        {
            DirectoryInfo d = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Jaltavan\Synapse\Logs");
            if (!Directory.Exists(d.FullName))
            {
                try
                {
                    Directory.CreateDirectory(d.FullName);
                }
                catch
                { }
            }
            return d.FullName;
        }
        /// <summary>
        /// Writes only when the Synapse_Updater2Verbose setting is true. Each line starts with the
        /// whole milliseconds since sysStart, so a call 1.5 s after PreTypeLoad begins produces
        /// "1500\t\t\t; message". The file is created with a "Log--" header on first use.
        /// </summary>
        public static void wl(string str)
        {
            bool go = Jaltavan.Core.ConfigManager.GetParam("Synapse_Updater2Verbose", false);
            if (go == false) { return; }
            string path = GetLogDir();
            string logger = path + @"\Updater2_Engine.log";
            StreamWriter sw;
            if (!File.Exists(logger))
            {
                sw = File.CreateText(logger);
                sw.WriteLine("Log--");
                sw.Close();
            }
            sw = File.AppendText(logger);
            TimeSpan what = DateTime.Now - sysStart;
            sw.WriteLine(((int)what.TotalMilliseconds) + "\t\t\t; " + str);
            sw.Close();
        }
    

        /// <summary>
        /// Startup entry point; every exception is caught and logged, so an update failure never
        /// stops the host from loading.
        /// </summary>
        public void PreTypeLoad()
        {
            sysStart = DateTime.Now;
            try
            {
                wl("==================================================");
                wl("Pre-Type Load Start "+DateTime.Now.ToString());
                bool amConnected = Updater2.IsConnectedToInternet();
                wl((amConnected)?"Internet connection confirmed":"No Internet connection found.");
                // Without a connection, no update work runs.
                if (!amConnected)
                { 
                    wl("At this point PreTypeLoad should exit, but it is disabled for debuggin purposes.");
                    return;
                }
                string sypath = GetSynapsePath();
                temppath = Path.GetTempPath();
                dlpath = temppath + @"\Jaltavan\Synapse\Updates";
                //Parallell Execution Test
                wl("Parallel Execution Check Start");
                try
                {
                    // Counts processes whose main module reports the product name "Jaltavan
                    // Synapse". The inner catch skips processes whose module cannot be read.
                    Process[] pl = Process.GetProcesses();
                    int kntr = 0;
                    foreach (Process p in pl)
                    {
                        try
                        {
                            if (p.MainModule.FileVersionInfo.ProductName == "Jaltavan Synapse")
                            {
                                kntr++;
                            }
                        }
                        catch { }
                    }
                    // A count of two or more means another instance besides this one is running;
                    // that instance's state is left alone, and PreExit will not report.
                    if (kntr > 1)
                    {
                        this.doNotUpload = true;
                        return;
                    }
                }
                catch { }
                wl("Parallel Execution Check End");
                if (!System.IO.Directory.Exists(dlpath))
                {
                    System.IO.Directory.CreateDirectory(dlpath);
                }
                // When no system configuration entries exist, a SysConfig is constructed on the
                // application-data folder.
                if (SysConfig.Count == 0)
                {
                    //File does not exist, create the blank;
                    string fp = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    fp += @"\Jaltavan\Synapse\Synapse.system";
                    new SysConfig(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                }
                // An empty path means no readable location file, so there is nothing to inventory.
                if (sypath == "") { 
                    //do nothing
                    return; 
                }
                
                wl("Plugin List Collection Start");
                XmlDocument currPlugs = CollectPlugs(sypath);
                wl("Begin Plugin List Collection End");
                if (currPlugs == null)
                {
                    return; /* If currPlugs = null, something went terribly wrong, ignore updates */
                }
                wl("New Plugin Collection (Remote) Start");
                newPlugs = GetFromServer(currPlugs);
                wl("New Plugin Collection (Remote) End");
                if (newPlugs == null)
                {
                    wl("--->New plugs = null, collection failed");
                    return;
                }
                // Zero child entries under the first Updates/Update element means there is nothing
                // to install.
                if (Count(newPlugs) == 0) {
                    wl("Pre-Load End. Valid Execution Message: Read my lips: no new plugins");
                    return; 
                }
                try {
                    WriteLog(newPlugs);
                }
                catch { } //Do not fail if the log writing fails.
                wl("BeforeSGUI");
                // StartGUI blocks until the dialog closes; done keeps a completed run from showing
                // it again.
                if (!done) { StartGUI(); }
                wl("AFterSGUI");
                DateTime now = DateTime.Now;
                // After the dialog returns, a queued core update makes this thread poll every 50
                // ms; after about 5 s (roughly 100 polls) it sets the abort flag and stops
                // waiting.
                while (requiresCoreUpdate && !schnellAborten)
                {
                    Thread.Sleep(50);
                    TimeSpan waited = DateTime.Now - now;
                    if (waited.TotalSeconds > 5)
                    {
                        schnellAborten = true;
                    }
                }
            } catch (Exception e) { wl("Pre-Load End. Invalid Execution Message:" + e.Message); }
        }
        /// <summary>
        /// Appends one line per listed update to UpdateLog.txt, giving the time, file name, target
        /// folder and description. The description attribute is Base64 of UTF-8 text and is decoded
        /// before writing. A missing attribute throws here, and PreTypeLoad ignores the error.
        /// </summary>
        void WriteLog(XmlDocument newPlugs)
        {
            string logfile = GetLogDir() + @"\UpdateLog.txt";
            StreamWriter sw = null;
            if (!File.Exists(logfile))
            {
                sw = File.CreateText(logfile);
                sw.WriteLine("Update Log ");
                sw.Close();
            }
            XmlNode up = newPlugs.SelectSingleNode(@"//Updates");
            if (up == null) { return; }
            if (up.ChildNodes.Count < 1) { return; }

            List<DownTarget> targets = new List<DownTarget>();
            foreach (XmlNode n in up.ChildNodes)
            {
                if (n.InnerText != null)
                {
                    DownTarget dt = new DownTarget();
                    dt.url = n.InnerText;
                    dt.target = n.Attributes["target"].Value;
                    dt.filename = n.Attributes["file"].Value;
                    dt.core = XmlConvert.ToBoolean(n.Attributes["core"].Value);
                    dt.action = n.Attributes["op"].Value;
                    int size = 0;
                    int.TryParse(n.Attributes["size"].Value, out size);
                    dt.size = size;
                    dt.description = n.Attributes["description"].Value;
                    targets.Add(dt);
                }
            }
            sw = File.AppendText(logfile);
            string entries = "";
            foreach (DownTarget dt in targets)
            {
                byte[] raw = Convert.FromBase64String(dt.description);
                string desc = Encoding.UTF8.GetString(raw, 0, raw.Length);
                entries += DateTime.Now.ToString() + " " + dt.filename + " " + dt.target + " \"" + desc + "\"" + Environment.NewLine;
            }
            sw.Write(entries);
            sw.Flush();
            sw.Close();
        }
        /// <summary>
        /// Handles the form's termination request. The abort flag is set first so that a completion
        /// callback already running stops chaining. The active DownloadThread is told to terminate,
        /// and OnDownloadDone then only closes the form.
        /// </summary>
        void uf_TerminateNow()
        {
            schnellAborten = true;
            if (zeDownloadThread != null)
            {
                try
                {
                    zeDownloadThread.Abort();
                }
                catch { }
            }
            if (downThread != null)
            {
                downThread.Terminate = true;
            }
            OnDownloadDone();
        }
        /// <summary>
        /// We need to know how many plugins are in the update package;
        /// </summary>
        /// <param name="newPlugs"></param>
        /// <returns></returns>
        int Count(XmlDocument newPlugs)
        {
            // Returns 0 when no Updates/Update element exists.
            XmlNode up = newPlugs.SelectSingleNode(@"//Updates/Update");
            if (up == null) { return 0; }
            int i =  up.ChildNodes.Count;
            return i;
        }
        /// <summary>
        /// ShowDialog blocks the calling thread until the form closes; any exception is only
        /// written to the console.
        /// </summary>
        void StartGUI()
        {
            try
            {
                Application.EnableVisualStyles();
                uf = new UpdaterForm(this);
                uf.ShowDialog();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Starts the download phase from the reply stored by PreTypeLoad.
        /// </summary>
        internal void ContLoad()
        {
            Updater2.UpdateAction action = GetAction(newPlugs);
            DownloadFromServer(newPlugs);
        }
        /// <summary>
        /// Returns the first line of Synapse.location, or "" when the file is missing or cannot be
        /// read; an empty file throws on index 0 and also yields "".
        /// </summary>
        string GetSynapsePath()
        {
            string fp = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            fp += @"\Jaltavan\Synapse\Synapse.location";
                try
                {
                    if (System.IO.File.Exists(fp))
                    {
                        string sypath = System.IO.File.ReadAllLines(fp)[0];
                        return sypath;
                    }
                }catch {
                    return ""; 
                }
                return "";
        }
        /// <summary>
        /// Subscribes to the form's termination event, builds the target list and status map,
        /// notifies listeners, and then starts the download chain unless an abort is already
        /// pending.
        /// </summary>
        void DownloadFromServer(XmlDocument newPlugs)
        {
            XmlNode up = newPlugs.SelectSingleNode(@"//Updates");
            if (up == null) { return; }
            if (up.ChildNodes.Count < 1) { return; }

            if (uf != null)
            {
                uf.TerminateNow += new EmptyEventHandler(uf_TerminateNow);
            }
            downTargets = new List<DownTarget>();
            downStatus = new Dictionary<DownTarget, bool>();

            foreach (XmlNode n in up.ChildNodes)
            {
                if (n.InnerText != null)
                {
                    DownTarget dt = new DownTarget();
                    dt.url = n.InnerText;
                    dt.target = n.Attributes["target"].Value;
                    dt.filename = n.Attributes["file"].Value;
                    dt.core = XmlConvert.ToBoolean(n.Attributes["core"].Value);
                    dt.action = n.Attributes["op"].Value;
                    int size = 0;
                    // A size that cannot be parsed counts as 0, so only a zero-byte download can
                    // match it.
                    int.TryParse(n.Attributes["size"].Value, out size);
                    dt.size = size;
                    // Adds up the global total that progress events report.
                    sumOfTotalBytes += size;
                    dt.description = n.Attributes["description"].Value;
                    downTargets.Add(dt);
                    downStatus[dt] = false;
                }
            }
            OnTargetsLoaded();
            if (!schnellAborten)
            {
                NextDownload();
            }
        }
        void OnTargetsLoaded()
        {
            if (TargetsLoaded != null)
            {
                try
                {
                    TargetsLoaded(downTargets);
                }catch{}
            }
        }
        /// <summary>
        /// Scans targets in list order and selects the first pending "Add" target whose file is
        /// missing. Pending targets with any other op are marked handled without a download. Add
        /// targets whose path resolves outside the download folder are marked incorrect. Files that
        /// already exist are marked correct, and their size is added to the progress total. For
        /// example, with A (op Remove), B (Add, file present) and C (Add, missing), A and B are
        /// marked handled and C is downloaded. When nothing is left, or after an abort,
        /// OnDownloadDone runs.
        /// </summary>
        internal void NextDownload()
        {
            if (!schnellAborten)
            {
                DownTarget next = null;
                foreach (DownTarget dt in downTargets)
                {
                    string dirpath = dlpath + "\\" + dt.target;
                    string targpath = dirpath + "\\" + dt.filename;
                    if (downStatus[dt] == false)
                    {
                        if (dt.action == "Add")
                        {
                            if (!IsInsideDownloadDir(targpath))
                            {
                                dt.correct = false;
                                downStatus[dt] = true;
                                continue;
                            }
                            if (File.Exists(targpath))
                            {
                                dt.correct = true;
                                sumofBytes += dt.size;
                                downStatus[dt] = true;
                                continue;
                            }
                            else
                            {
                                next = dt;
                            }
                        }
                        else
                        {
                            downStatus[dt] = true;
                        }
                    }
                    // Breaks only after the selected target is found, so every earlier target has
                    // already been settled.
                    if (next != null) { break; }
                }
                if (next != null)
                {
                    if (next.core)
                    {
                        this.requiresCoreUpdate = true;
                    }
                    // Runs the download on a new thread; its completion callback calls
                    // NextDownload again, which keeps downloads sequential.
                    DownloadThreaded(next);
                }
                else
                {
                    OnDownloadDone();
                }
            }
            else
            {
                OnDownloadDone();
            }
        }

        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments are resolved before comparing. With
        /// dlpath C:\T\Updates, target ".." and file "x" resolve to C:\T\x and are rejected. The
        /// trailing separator keeps a sibling folder such as C:\T\UpdatesX from matching. The
        /// length test rejects the root itself, and any path exception yields false.
        /// </summary>
        private bool IsInsideDownloadDir(string path)
        {
            try
            {
                string root = Path.GetFullPath(dlpath.TrimEnd('\\', '/') + "\\");
                string full = Path.GetFullPath(path);
                return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        event EmptyEventHandler d;
        public event EmptyEventHandler DownloadDone
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { d += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { d -= value; }
        }
        /// <summary>
        /// Set once a download run completes without abort; PreTypeLoad checks it before showing
        /// the form.
        /// </summary>
        bool done;

        void OnDownloadDone()
        {
            try
            {
                if (!schnellAborten)
                {
                    done = true;
                    string appdata = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    appdata += @"\Jaltavan\Synapse\Update";
                    if (!System.IO.Directory.Exists(appdata))
                    {
                        Directory.CreateDirectory(appdata);
                    }
                    if (this.newPlugs != null)
                    {
                        newPlugs.Save(appdata + @"\update.xml");
                    }
                    if (d != null)
                    {
                        try
                        {
                            d();
                        }
                        catch { }
                    }
                    ExecuteHer();
                    SafeKill();
                }
                else
                {
                    uf.Close();
                }
            }
            catch
            {
                try
                {
                    uf.Close();
                }
                catch { }
            }
        }
        /// <summary>
        /// Closes the form from a separate thread after a 100 ms pause, using Invoke so that Close
        /// runs on the form's own thread.
        /// </summary>
        void SafeKill()
        {
            Thread t = new Thread(new ThreadStart(ZeKill));
            t.Start();
        }
        void ZeKill()
        {
            Thread.Sleep(100);
            uf.Invoke(new MethodInvoker(uf.Close));
        }
        /// <summary>
        /// Writes the embedded UExec bytes to SynapseUpdater.exe in the Update folder, replacing
        /// any existing copy. Without a core update, the assembly is loaded into this process, and
        /// every type implementing ICloneable is created through its default constructor and has
        /// Clone called. With a core update, the file is started as its own process and this
        /// process exits at once.
        /// </summary>
        void ExecuteHer()
        {
            string appdata = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appdata += @"\Jaltavan\Synapse\Update\" ;
            appdata += @"\SynapseUpdater.exe";
            byte[] infileBytes = UpdateTester.Properties.Resources.UExec;
            if (File.Exists(appdata))
            {
                File.Delete(appdata);
            }
            FileStream outFile = File.Create(appdata);
            outFile.Write(infileBytes, 0, infileBytes.Length);
            outFile.Close();
            if (!requiresCoreUpdate)
            {
                Assembly a = Assembly.LoadFrom(appdata);
                Type[] tl = a.GetTypes();
                foreach (Type t in a.GetTypes())
                {
                    if (t.GetInterface("ICloneable") != null)
                    {
                        ICloneable c = (ICloneable)a.CreateInstance(t.FullName);
                        c.Clone();
                    }
                }
            }
            else
            {
                Process.Start(appdata);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs on the download thread. Data is kept only when its length equals the declared size;
        /// a 2048-byte entry that delivers 2047 bytes is marked handled but incorrect. Accepted
        /// data is written to dlpath\target\filename after the same containment check as
        /// NextDownload. If writing throws, the status stays false, so the next scan considers the
        /// target again.
        /// </summary>
        void DownloadCompleteCallback(DownTarget dt, byte[] dataDownloaded)
        {
            try
            {
                if (!schnellAborten)
                {
                    if (dt.size == dataDownloaded.Length)
                    {
                        try
                        {
                            string dirpath = dlpath + "\\" + dt.target;
                            string targpath = dirpath + "\\" + dt.filename;
                            if (!IsInsideDownloadDir(targpath))
                            {
                                dt.correct = false;
                                downStatus[dt] = true;
                                NextDownload();
                                return;
                            }
                            if (!System.IO.Directory.Exists(dirpath))
                            {
                                System.IO.Directory.CreateDirectory(dirpath);
                            }
                            FileStream outf = File.Create(targpath);
                            outf.Write(dataDownloaded, 0, dataDownloaded.Length);
                            outf.Close();
                            downStatus[dt] = true;
                            sumofBytes += dataDownloaded.Length;
                            dt.correct = true;
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        dt.correct = false;
                        downStatus[dt] = true;
                    }
                    NextDownload();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Bytes of targets finished so far, reported as the global progress value.
        /// </summary>
        int sumofBytes;

        Thread zeDownloadThread;
        Jaltavan.Util.Update.DownloadThread downThread;
        /// <summary>
        /// The DownloadThread is kept in a field so uf_TerminateNow can set its Terminate flag; the
        /// thread runs at below-normal priority.
        /// </summary>
        void DownloadThreaded(DownTarget dt)
        {
            downThread = new Jaltavan.Util.Update.DownloadThread();
            downThread.DownTarget = dt;
            downThread.CompleteCallback += new DownloadCompleteHandler(DownloadCompleteCallback);
            downThread.ProgressCallback += new DownloadProgressHandler(DownloadProgressCallback);
            Thread t = new Thread(new ThreadStart(downThread.Download));
            t.Priority = ThreadPriority.BelowNormal;
            t.Start();
        }
        /// <summary>
        /// Adds the running and total global byte counts to the per-file values; subscriber
        /// exceptions are ignored.
        /// </summary>
        void OnProgressChanged(int bytesSoFar, int totalBytes, DownTarget dt)
        {
            if (c != null)
            {
                try
                {
                    c(bytesSoFar, totalBytes, dt, sumofBytes, sumOfTotalBytes);
                }
                catch { }
            }
        }

        void DownloadProgressCallback(int bytesSoFar, int totalBytes, DownTarget dt)
        {
            try
            {
                OnProgressChanged(bytesSoFar, totalBytes, dt);
            }
            catch { }
        }
        enum UpdateAction
        {
            None,
            Plugins,
            Core
        }
        /// <summary>
        /// Returns Core as soon as any entry has target "bin", otherwise Plugins; it returns None
        /// when there is no Updates node or it has no children.
        /// </summary>
        UpdateAction GetAction(XmlDocument newPlugs)
        {
            XmlNode up = newPlugs.SelectSingleNode(@"//Updates");
            if (up == null) { return UpdateAction.None; }
            if (up.ChildNodes.Count < 1) { return UpdateAction.None; }
            foreach (XmlNode n in up.ChildNodes)
            {
                if (n.Attributes["target"].Value == "bin")
                {
                    return UpdateAction.Core;
                }
            }
            return UpdateAction.Plugins;
        }
         /// <summary>
         /// Serializes the inventory to a UTF-8 string and posts it as form part "StateOfSynapse"
         /// to check.php on the configured server. The whole reply is copied into memory and parsed
         /// with XmlResolver set to null, so no external resources are fetched. Upload or parse
         /// errors propagate to PreTypeLoad.
         /// </summary>
         XmlDocument GetFromServer(XmlDocument currentPlugs)
        {
            wl("    XML Memory Stream Creation");
                MemoryStream m = new MemoryStream();
                currentPlugs.Save(m);
                m.Position = 0;
                string op = Encoding.UTF8.GetString(m.ToArray());
                m.Close();
                //Make File Resource Collection;
                wl("   Resource Collection Creation");
                FormResourceCollection frc = new FormResourceCollection("StateOfSynapse", op, "Olla");
                //UpLoading using the upload class;
                wl("   State Upload Start");
                Stream s = HttpUpLoad.UpLoad(frc, ConfigManager.GetParam("Synapse_UpdateServer", "http://update.example") + "/check.php");
                wl("   State Upload End");
                MemoryStream s1 = new MemoryStream();
                byte[] b = new byte[4096];
                int rr = 0;
                while ((rr = s.Read(b, 0, b.Length)) > 0)
                {
                    s1.Write(b, 0, rr);
                    rr++;
                }
                s1.Position = 0;

                string repl = new UTF8Encoding().GetString(s1.ToArray());
                XmlDocument newPlugs = new XmlDocument();
                newPlugs.XmlResolver = null;
                // Loads from s1, which was rewound to position 0 after copying.
                newPlugs.Load(s1);
                try
                {
                    XmlNode updnode = newPlugs.SelectSingleNode(@"//Updates");
                    // If the Updates node has a date attribute, Synapse_VersionHash is stored only
                    // the first time, while Synapse_UpdateHash is overwritten on every check; a
                    // missing Updates node throws and is ignored.
                    if (updnode.Attributes["date"] != null)
                    {
                        if (Core.ConfigManager.GetParam("Synapse_VersionHash") == null)
                        {
                            Core.ConfigManager.SetParam("Synapse_VersionHash", Cryptic.EncryptString(updnode.Attributes["date"].InnerText, "date"));
                        }
                        Core.ConfigManager.SetParam("Synapse_UpdateHash", Cryptic.EncryptString(updnode.Attributes["date"].InnerText, "secondary"));
                    }
                }
                catch
                { 
                
                }
                //Xml DataConvert;
                return newPlugs;
        }
        /// <summary>
        /// Takes the identity from Synapse_CoreAuxLoader, or falls back to Synapse_CoreLoader, and
        /// decrypts it before parsing it as a Guid. It then lists .exe and .dll files from binpath,
        /// from the sibling Plugins folder and from the application-data Res folder. Each file
        /// becomes a File element with its name, file version and location label. Missing folders
        /// are skipped.
        /// </summary>
        XmlDocument CollectPlugs(string binpath)
        {
            string data = SysConfig.GetParam("Synapse_CoreAuxLoader");
            if (data != null)
            {
                data = Cryptic.DecryptString(data, "Jaltavan.Core");
                guid = new Guid(data);
            }
            if (data == null)
            {
                data = SysConfig.GetParam(@"Synapse_CoreLoader");
                if (data != null)
                {
                    data = Cryptic.DecryptString(data, "Jaltavan.Synapse");
                    guid = new Guid(data);
                }
            }

            XMLProducer ret = new XMLProducer(guid.ToString(), typeof(System.Version), false);
            // here we can add some service data;
            string swtch = ConfigManager.GetParam("AutoUpdateSwitch");
            if (swtch != null)
            {
                ret.WriteElementString("Switch", swtch);
            }
            List<string> files = new List<string>();
            if (Directory.Exists(binpath))
            {
                files.AddRange(Directory.GetFiles(binpath, "*.exe"));
                files.AddRange(Directory.GetFiles(binpath, "*.dll"));
            }
            string plugsdir = new DirectoryInfo(binpath + @"\..\Plugins").FullName;
            if (Directory.Exists(plugsdir))
            {
                files.AddRange(Directory.GetFiles(plugsdir, "*.dll"));
                files.AddRange(Directory.GetFiles(plugsdir, "*.exe"));
            }
            string ressdir = new DirectoryInfo(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Jaltavan\Synapse\Res").FullName;
            if (Directory.Exists(ressdir))
            {
                files.AddRange(Directory.GetFiles(ressdir, "*.exe"));
                files.AddRange(Directory.GetFiles(ressdir, "*.dll"));
            }
            foreach (string f in files)
            {
                FileInfo fi = new FileInfo(f);
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(f);
                string fType = "";
                // Substring checks run in order, so a later match overrides an earlier one; a file
                // under a folder that contains both binpath and ressdir is labelled "Res".
                fType = (fi.DirectoryName.Contains(binpath)) ? "Bin" : fType;
                fType = (fi.DirectoryName.Contains(plugsdir)) ? "Plugins" : fType;
                fType = (fi.DirectoryName.Contains(ressdir)) ? "Res" : fType;
                ret.WriteElementStringWithAtrib("File", fi.Name, "Version", fvi.FileVersion, "Location", fType);
            }
            return ret.Close();
        }
        public void PostTypeLoad()
        {
        }

        /// <summary>
        /// Exit entry point that sends one GET request to endUpdate.php. The id parameter is the
        /// URL-encoded Base64 of the UTF-8 string
        /// "guid;;;secondsSinceLastStart;;;vinfo;;;processors;;;workingSetKB". The timeout is 5 s
        /// and the response body is ignored; errors are only logged.
        /// </summary>
        public void PreExit()
        {
            sysStart = System.DateTime.Now;
            wl("==================================================");
            wl("Pre-Exit Load Start " + System.DateTime.Now.ToString());
            if (doNotUpload)
            {
                wl("Do Not Upload Flag Detected, Exiting");
                return;
            }
            if (IsConnectedToInternet())
            {
                try{
                    // Last start Detection;
                    TimeSpan ts = new TimeSpan();
                    try
                    {
                        string lastStart = Core.ConfigManager.GetParam("Synapse_LastStartUp");
                        if (lastStart != null)
                        {
                            DateTime d = DateTime.Parse(lastStart);
                            ts = DateTime.Now - d;
                        }
                    }
                    catch { }
                    double workingSet;
                    string vinfo;
                    int processors;
                    // Integer division happens before the value is stored in the double, so
                    // 10,485,760 bytes gives 10240.
                    workingSet = Environment.WorkingSet / 1024;
                    // When a component index hash is configured, it is sent with the current time
                    // instead of the OS version string.
                    if (Core.ConfigManager.GetParam("Synapse_CompIndexHash")!=null)
                    {
                        vinfo = "CIH:"+DateTime.Now.ToString()+":"+Core.ConfigManager.GetParam("Synapse_CompIndexHash");
                    }
                    else
                    {
                        vinfo = Environment.OSVersion.VersionString;
                    }
                    processors = Environment.ProcessorCount;
                    wl("Build Update Confirm Query");       
                    string query = guid.ToString() + ";;;" + ts.TotalSeconds + ";;;" + vinfo + ";;;" + processors + ";;;" + workingSet;
                    string query64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(query));
                    string query64escaped = System.Web.HttpUtility.UrlEncode(query64);
                    string retQuery = "?id="+query64escaped;
                    wl("Send Query");
                    System.Net.HttpWebRequest req = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(ConfigManager.GetParam("Synapse_UpdateServer", "http://update.example") + "/endUpdate.php" + retQuery);
                    req.Timeout = 5000;
                    wl("Get Response");
                    System.Net.WebResponse resp = req.GetResponse();
                    resp.Close();
                    wl("End Response");
                    wl("Valid Pre_Exit End Exec");
                }
                catch (Exception e) {
                    wl(e.Message);
                    wl("Invalid execution end");
                }
            }
        }

        public void UserInvoke()
        {
        }

        public void SystemInvoke()
        {
        }


        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Returns the wininet answer; the connection description flags are discarded.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            int Desc;
            try
            {
                return InternetGetConnectedState(out Desc, 0);
            }
            catch (DllNotFoundException)
            {
                // No wininet (Mono on Linux): reaching the update server decides.
                return true;
            }
        }
    }
}
