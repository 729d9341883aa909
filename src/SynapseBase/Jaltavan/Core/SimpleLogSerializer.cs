/*
 * Appends each report's tab-separated ToString line to a text file, Log.txt by default, but only
 * while Active.
 */
using System.IO;

namespace Jaltavan.Core
{
    public class SimpleLogSerializer : LogSerializer
    {
        private const string defPath = "Log.txt";
        private string path;
    
        public SimpleLogSerializer():this(defPath)
        {
           
        }

        /// <param name="path"></param>
        public SimpleLogSerializer(string path)
            : base()
        {
           
            // A null path leaves the serializer inactive, so WriteLog writes nothing.
            if( path!= null)
                this.path = path;
            else
            {
                path = defPath;
                Active = false;
            }
        }

        /// <summary>
        /// Write the log message to the file...
        /// </summary>
        /// <param name="log"></param>
        public override void WriteLog(ReportErrorEventArgs log)
        {
            if (Active)
            {
                // AppendText creates the file if needed; opening per call holds no handle between
                // writes.
                using (StreamWriter w = File.AppendText(path))
                {
                    w.WriteLine(log.ToString());
                    w.Flush();
                }
            }
        }
    }
}
