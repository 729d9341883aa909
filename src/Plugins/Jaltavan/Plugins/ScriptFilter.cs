using System;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Extras;
using Jaltavan.Settings;
using Jaltavan.Plugins.Data.Properties;

namespace Jaltavan.Plugins {
	/// <summary>
	/// The script filter of the filter bank: the code of a filter written in C#, compiled when it
	/// is accepted in the code window.
	/// </summary>
	public class ScriptFilter : ScriptFilterL, GUnitFilter, SettingProvider, DescribedItem {
		/// <summary>The code a new script starts from: a filter that changes nothing.</summary>
		public const string Template =
@"using System;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.OnTheFly
{
    public class Script : CoreUnitFilter
    {
        public override void Apply(DataUnit du)
        {
            foreach (Signal s in du.OutputBuffer)
            {
                if (s == null)
                    continue;
                Matrix m = s.Data;
                // Change m here.
                s.Data = m;
            }
        }
    }
}
" ;

		public ScriptFilter() {
			name = "Script Filter" ;
		}

		public string Category { get { return "Basic" ; } }

		public string Description { get { return "A filter written in C#, compiled at run time." ; } }

		public Image GetSmallIcon() { return Resources.script16 ; }
		public Image GetMediumIcon() { return Resources.script32 ; }
		public Image GetLargeIcon() { return Resources.script64 ; }

		public SettingTable GetSettings() {
			return new ScriptSettings(this).GetSettings() ;
		}

		/// <summary>
		/// Compiles the code; on success it becomes the filter's code and the filter has changed.
		/// Returns "ok." or the compiler's errors.
		/// </summary>
		public string Compile(string code) {
			string back = Comopile(code) ;
			if (back == "ok.") {
				Code = code ;
				OnFilterChanged() ;
			}
			return back ;
		}

		public void ShowCodeWindow() {
			Form f = new Form() ;
			f.Text = Name ;
			f.Size = new Size(640, 520) ;
			CodeControl cc = new CodeControl() ;
			cc.Dock = DockStyle.Fill ;
			cc.Code = Code ?? Template ;
			cc.Accept += delegate(CodeControl sender, string code, ref string back) {
				back = Compile(code) ;
				return back == "ok." ;
			} ;
			f.Controls.Add(cc) ;
			f.Show() ;
		}
	}
}
