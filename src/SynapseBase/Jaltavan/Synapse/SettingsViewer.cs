/*
 * Hosts a SettingBrowserRetro that fills the control and chooses which objects it edits: the
 * structure itself when nothing is selected, otherwise the selected groups or links. Edits made in
 * the browser run validation on the last structure seen and are then re-raised through
 * SettingChanged. A global config change, or a solution being loaded or closed, passes null to the
 * browser.
 */
using System.Windows.Forms;
using Jaltavan.Settings;
using Jaltavan.Core;
namespace Jaltavan.Synapse
{
    public class SettingsViewer : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		SettingBrowserRetro sb;
		/// <summary>
		/// Event dándose cuando el valor de un setting propio cambia
		/// </summary>
		public event SingleEventHandler<Setting> SettingChanged;
		Structure stru;
		/// <summary>
		/// If both GLinks and Groups are non-null, Groups wins because it is assigned second. If a
		/// non-empty selection has neither, the browser keeps its previous objects.
		/// </summary>
		public void Structure_SelectionEvent(Structure str,StructureSelection sel)
		{
			SettingProvider[] total=null;
			this.stru=str;
			if (sel.IsEmpty)
			{
				total=new SettingProvider[]{str};
			}
			else
			{
				if (sel.GLinks!=null)
				{
					total=sel.GLinks;
				}
				if (sel.Groups!=null)
				{
					total=sel.Groups;
				}
			}

			if (total!=null)
			{
				sb.SetObjects(total);
			}
		
		}
		public SettingsViewer()
		{
			InitializeComponent();
            sb = new SettingBrowserRetro();
			sb.Dock=DockStyle.Fill;
            this.Controls.Add(sb);
            sb.SettingChanged += new SingleEventHandler<Setting>(sb_SettingChanged);
            ConfigManager.GlobalConfigChanged += new EmptyEventHandler(ConfigManager_GlobalConfigChanged);

		}
        public void DirectSet(params SettingProvider[] settings)
        {
            this.sb.SetObjects(settings);
        }
		public void Structure_ChangedEvent(Structure sender,StructureChangedEventArgs e)
		{
			// Only changes that StructureProcessor counts as permanent refresh the browser.
			if (StructureProcessor.PermanentChange(e))
			{
				sb.Refresh();
			}

		
		
		}

        void sb_SettingChanged(Setting p)
        {
            // stru is set only by Structure_SelectionEvent, so no validation runs before the first
            // selection event.
            if (this.stru != null)
            {
                stru.Validate();
			}
            if (SettingChanged != null)
            {
                // Exceptions from subscribers are swallowed so a failing listener does not
                // propagate back into the browser's change handling.
                try
                {
                    SettingChanged(p);
                }
                catch 
                {

                }
            }
        }

        void ConfigManager_GlobalConfigChanged()
        {
            // Passes null in place of any objects, the same as on solution load or close.
            this.sb.SetObjects(null);
        }

		
	
		internal void SolutionChangedHandler(Solution sol,SolutionChangedEventArgs argg)
		{
			SolutionChangedReason reason=argg.Reason;
			if (reason==SolutionChangedReason.SolutionClosed||reason==SolutionChangedReason.SolutionLoaded)
			{
				this.sb.SetObjects(null);
			}

		}
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
	}
}
