using System.IO;
using System.Drawing;
using System.Data.OleDb;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Plugins.Data.Res;

namespace Jaltavan.Plugins.Data
{
    public class SQLFormatGUI : SQLFormat, GInputFormat, IPlugin
    {    
        public event AnyEventHandler FinishedLoading;

        public SQLFormatGUI()
        {
			// Validation share comes from the "Formats_ValidationPercent" setting, a fraction as
			// for CSV files (0.15 when it is absent); SQLFormat counts it in percent.
			ValPercent = 100 * ConfigManager.GetParam("Formats_ValidationPercent", 0.15);
		}

		public void OnFinishedLoading(bool success)
		{
			// Any exception a listener throws is swallowed, so one failing handler cannot break
			// the loading code that raises this.
			try
			{
				if (FinishedLoading != null)
					FinishedLoading(this, new AnyEventArgs(new object[] { success }));
			}
			catch
			{ }
		}
		
		public Control Wizard
		{
			get
			{
				// Each read builds a fresh Dconfig wizard bound to this instance.
				return new Dconfig(this);
			}
		}		

		public IODataType IOType
		{
			get
			{
				return IODataType.File;
			}
		}
		
		public Image Icon
		{
			get
			{
				return res.sql32;
			}
		}
    }
}
