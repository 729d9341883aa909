using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.Extras {
	/// <summary>
	/// A code editor: the code in a text box, an Accept button that hands it to the Accept
	/// handler, and the handler's feedback below.
	/// </summary>
	public class CodeControl : UserControl {
		private TextBox code = new TextBox() ;
		private TextBox feedback = new TextBox() ;
		private Button accept = new Button() ;

		/// <summary>Called with the code when Accept is pressed; its feedback is shown.</summary>
		public event AcceptEventHandler<string, string> Accept ;

		public CodeControl() {
			code.Multiline = feedback.Multiline = true ;
			code.AcceptsTab = code.AcceptsReturn = true ;
			code.ScrollBars = feedback.ScrollBars = ScrollBars.Both ;
			code.WordWrap = false ;
			code.Font = new Font(FontFamily.GenericMonospace, 9f) ;
			code.Dock = DockStyle.Fill ;
			feedback.ReadOnly = true ;
			feedback.Height = 80 ;
			feedback.Dock = DockStyle.Bottom ;
			accept.Text = "Accept" ;
			accept.Dock = DockStyle.Bottom ;
			accept.Click += delegate { OnAccept() ; } ;
			Controls.Add(code) ;
			Controls.Add(accept) ;
			Controls.Add(feedback) ;
		}

		public string Code {
			get { return code.Text ; }
			set { code.Text = value ; }
		}

		public string Feedback {
			get { return feedback.Text ; }
		}

		/// <summary>
		/// Returns whether the handler accepted the code; with no handler nothing is accepted.
		/// </summary>
		public bool OnAccept() {
			string back = "" ;
			bool ok = Accept != null && Accept(this, Code, ref back) ;
			feedback.Text = back ;
			return ok ;
		}
	}
}
