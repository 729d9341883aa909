/*
 * Builds a settings table from a MergerGUI's current Inputs and Outputs, rebuilding it on each
 * GetSettings call. The port entries register Eh, which writes edits back to the target.
 */
using Jaltavan;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins
{
    public class MergerSettings : SettingProvider
    {
        private SettingTable settings;
        private MergerGUI target;

        public MergerSettings(MergerGUI target)
        {
            this.target = target;
        }

        public SettingTable GetSettings()
        {
            settings = new SettingTable();

            settings["Layout", "Ports"] = new SettingInt
                (target.Inputs.Length, "Number of input ports",
                new Jaltavan.Core.SomeEventHandler<string, Setting<int>>(Eh));

            // Only Outputs[0] is read, so Outputs needs at least one element, and with no handler
            // here, edits reach no code in this class.
            settings["Layout", "Outputs"] = new SettingInt
                (target.Outputs[0], "Number of outputs");

            for (int port = 0; port < target.Inputs.Length; port++)
            {
                settings["Port Layout", "Inputs " + port] =
                    new SettingInt
                    (target.Inputs[port], "Number of inputs on port " + port,
                    new Jaltavan.Core.SomeEventHandler<string, Setting<int>>(Eh));
            }

            return settings;
        }

        private void Eh(string name, Setting<int> setting)
        {
            if (name == "Ports")
            {
                target.SetPorts(setting.Value);
            }
            else if (name.IndexOf("Inputs ")!=-1)
            {
                string s = name.Replace("Inputs ", "");
                int i = int.Parse(s);
                target.Inputs[i] = setting.Value;
            }
        }
    }
}
