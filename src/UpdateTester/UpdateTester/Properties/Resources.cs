using System.IO;

namespace UpdateTester.Properties {
    /// <summary>
    ///   The files the updater carries: UExec, the program that applies a downloaded update. The
    ///   build embeds UExec.exe into this assembly under the name read here.
    /// </summary>
    internal class Resources {

        internal static byte[] UExec {
            get {
                using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("UpdateTester.Properties.Resources.UExec.exe")) {
                    byte[] b = new byte[s.Length];
                    s.Read(b, 0, b.Length);
                    return b;
                }
            }
        }
    }
}
