using System;
using System.Collections.Generic;
using System.IO;

namespace Jaltavan.Core
{
    /// <summary>
    /// Example class for a log file writer
    /// </summary>
    public class LogFileWriter : LogSerializer
    {
        /// <summary>
        /// Path variable
        /// </summary>
        string path;
        /// <summary>
        /// File name variable
        /// </summary>
        string filename;
        /// <summary>
        /// Fie path variable
        /// </summary>
        string filepath;
        /// <summary>
        /// The users StreamWriter
        /// </summary>
        StreamWriter sw;
        /// <summary>
        /// How many logs should be logged at the time, Can be used for increasing performance at the loss of comfort
        /// </summary>
        int writeinterval = 1;
        /// <summary>
        /// How many logfiles should be kept in the folder
        /// </summary>
        int maxlogs = 10;
        /// <summary>
        /// The buffer where all logs are kept prior to being written.
        /// </summary>
        List<string> buffer = new List<string>();
        

        /// <summary>
        /// Constructor
        /// </summary>
        public LogFileWriter()
        {
            path = ConfigManager.GetParam("Synapse_AppDataPath") + "\\Logs";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e) { System.Console.WriteLine(e); }
            }

            LoadSettings();           
            ConfigManager.GlobalConfigChanged+= new EmptyEventHandler(LoadSettings);
            // Colons and slashes from the current culture's date text are replaced so the name is
            // a valid file name.
            filename = "SynapseLog - " + System.DateTime.Now.ToString().Replace(':', '.').Replace('/', '.') + ".txt";

            filepath = path +"\\" + filename;                
            try
            {
                string[] files;
                // Oldest-by-listing files are removed until fewer than maxlogs - 1 remain; any
                // other files in the folder count too, and a failed delete ends the cleanup.
                while ((files = Directory.GetFiles(path)).Length >= maxlogs - 1)// Make room for the new logfile.
                {
                    File.Delete(files[0]);
                }
            }
            catch (Exception e) { System.Console.WriteLine(e); }

            try
            {                    
                // If creation fails sw stays null and WriteLog then discards every entry.
                sw = File.CreateText(filepath);
                sw.WriteLine(System.DateTime.Now.ToString() + " Synapse Core Boot");
                sw.WriteLine(System.DateTime.Now.ToString() + " Synapse Logging Started");
                sw.WriteLine(sw.NewLine);
                sw.WriteLine("Time\tMsgStyle\tAlertLevel\tType\tMessage\tOrigin\tReference");
                sw.Flush();
            }
            catch (Exception e) { System.Console.WriteLine(e); }
        }

        /// <summary>
        /// Reads the log file settings
        /// </summary>
        private void LoadSettings()
        {
            writeinterval = ConfigManager.GetParam("LogFileWriter_WriteInterval", writeinterval);
            maxlogs = ConfigManager.GetParam("LogFileWriter_MaxLogs", maxlogs);
            // Active is read from config on every global config change, taking its current value
            // as the default.
            Active = ConfigManager.GetParam("LogFileWriter_Active", Active);
        }
        /// <summary>
        /// Log writing function
        /// </summary>
        /// <param name="log"></param>
        override public void WriteLog(ReportErrorEventArgs log)
        {
            if (sw == null)
            {
                return;
            }

            string time = log.TimeStamp.ToString();
            string style = log.ReportStyle.ToString();
            string reportLevel = log.AlertLevel.ToString();
            string type = log.ErrorType;
            string message = log.Description;
            string origin = log.Origin;
            // A missing reference is written as an empty column so every line keeps seven
            // tab-separated fields.
            string reference = log.Reference != null ? log.Reference.GUID : "";
            string toWrite = time + "\t" + style + "\t" + reportLevel + "\t" + type + "\t" + message + "\t" + origin + "\t" + reference;
            buffer.Add(toWrite);

            // IO is slow, we chose to write at intervals to save time.
            if (buffer.Count % writeinterval == 0)
            {
                foreach (string s in buffer)
                {
                    sw.WriteLine(s);
                }
                sw.Flush();
                buffer.Clear();
            }
        }
    }
}
