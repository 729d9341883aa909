/*
 * A settings and progress panel for an XPropPanelHost. SyncGui pulls the host's elapsed time,
 * position and settings into the controls, and the event handlers push user changes back to the
 * host. The old* fields remember the values last written to the text boxes and the mode box, so
 * SyncGui rewrites those only when the host value has changed. Text boxes commit on Enter or on
 * losing focus, and revert to the host value on Escape or on text that doesn't parse.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.ControlSystems{
	/// <summary>
	/// What the panel shows and sets of the control system it belongs to, StaticXPropGUI or
	/// DynamicXPropGUI.
	/// </summary>
	public interface XPropPanelHost : ControlSystem{
		int BatchLength{get; set;}
		int MinBatchLength{get;}
		ModusOperandi Mode{get; set;}
		int CrossValidationIntervall{get; set;}
		bool DisableBackPassOnNoLearing{get; set;}
		bool DisableBackPass{get; set;}
		bool BootStrap{get; set;}
		bool ResetMemories{get; set;}
		void ReCalc();
		void debchain();
	}

	public partial class Gui : UserControl, DeSynced{
		int rep;
		/// <summary>
		/// Starting at -100 makes the first SyncGui fill each box unless the host value is itself
		/// -100.
		/// </summary>
		int oldBatch = -100, oldEpoch = -100, oldXvl = -100;
		ModusOperandi oldMode = (ModusOperandi)(-1);
		XPropPanelHost host;

		public Gui(XPropPanelHost host){
			this.host = host;
			this.InitializeComponent();
			// Enum.GetNames orders names by value, so an item's index equals its enum value only
			// if ModusOperandi runs 0, 1, 2… SyncGui and modeBox_SelectedIndexChanged both rely on
			// that.
			modeBox.Items.AddRange(Enum.GetNames(host.Mode.GetType()));
			host.ReCalc();
		}

		/// <summary>
		/// Builds the layout only; host stays null.
		/// </summary>
		public Gui(){
			this.InitializeComponent();
		}

		public void ReDraw(){
		}

		public void SyncGui(){
			int    temp;
			string tempStr;
			// host.Time is scaled by 10000 ticks per millisecond.
			TimeSpan time = TimeSpan.FromTicks(host.Time * 10000);
			tempStr = time.ToString();
			// Keeps two second digits, the dot and three fraction digits: "00:01:05.1234567" has
			// its last ':' at 5, so 12 characters give "00:01:05.123". A string without a fraction
			// is shorter than that and is kept whole.
			this.time.Text = "" + (((temp = tempStr.LastIndexOf(':') + 7) < tempStr.Length) ? tempStr.Substring(0, temp) : tempStr);
			// For sample 40, batch 10 and 500 samples this shows "40-50 of 500".
			sample.Text = "" + (temp = Math.Max(host.CurrentSample, 0)) + "-" + (temp + host.BatchLength) + " of " + host.SamplesInEpoch;
			epoch.Text = "" + host.CurrentEpoch + (host.MaxEpochs < 1 ? "" : " of " + host.MaxEpochs);
			if(host.MaxEpochs != oldEpoch && (!epoch.Focused || Int32.TryParse(epoch.Text, out temp) && oldEpoch == temp))    epochs.Text = "" + (oldEpoch = host.MaxEpochs);
			if(host.BatchLength != oldBatch && (!batch.Focused || Int32.TryParse(batch.Text, out temp) && oldBatch == temp))  batch.Text  = "" + (oldBatch = host.BatchLength);
			// Minimum and Maximum are updated before Value, and Value is capped at Maximum, so the
			// slider never gets a value above its range.
			if(batchSlide.Minimum != host.MinBatchLength) batchSlide.Minimum = host.MinBatchLength;
			if(batchSlide.Maximum != host.SamplesInEpoch) batchSlide.Maximum = host.SamplesInEpoch;
			batchSlide.Value = Math.Min(host.BatchLength, batchSlide.Maximum);
			// Setting SelectedIndex raises modeBox_SelectedIndexChanged, which writes the same
			// mode back to the host.
			if(oldMode != host.Mode){modeBox.SelectedIndex = (int)(oldMode = host.Mode); xvalf.Enabled = oldMode == ModusOperandi.TrainingAndValidation;}
			if(oldXvl != host.CrossValidationIntervall) xvalf.Text = "" + (oldXvl = host.CrossValidationIntervall);
			updateOn.Checked = !host.NoUpdate;
			disableBackIfNoUpdate.Checked = host.DisableBackPassOnNoLearing;
			disableBackPass.Checked = host.DisableBackPass;
			bootStrap.Checked = host.BootStrap;
			resetMems.Checked = host.ResetMemories;
			
			progressBar.Minimum = 0;
			progressBar.Maximum = host.MaxEpochs > 0 ? host.MaxEpochs : 1;
			// With no epoch limit the bar has Maximum 1, and rep cycles 1…9, 0 across calls. It
			// reads full for rep 6 to 9, so the bar blinks.
			progressBar.Value   = 
				host.MaxEpochs > 0 
				? (host.CurrentEpoch < 1 ? 0 : (host.CurrentEpoch > progressBar.Maximum ? progressBar.Maximum : host.CurrentEpoch)) 
				: ((this.rep = ++this.rep % 10) > 5 ? 1 : 0);
		}

		private void button1_Click(object sender, EventArgs e){
			host.debchain();
		}

		private void batchSlide_ValueChanged(object sender, EventArgs e){
			if(batchSlide.Value != oldBatch) host.BatchLength = batchSlide.Value;			
		}

		private void updateOn_Click(object sender, EventArgs e){
			host.NoUpdate = !updateOn.Checked;
			// Backpass can be toggled unless learning is off while Lock is checked.
			disableBackPass.Enabled = !host.NoUpdate || !host.DisableBackPassOnNoLearing;
		}

		private void disableBackIfNoUpdate_Click(object sender, EventArgs e){
			host.DisableBackPassOnNoLearing = disableBackIfNoUpdate.Checked;
			disableBackPass.Enabled = !host.NoUpdate || !host.DisableBackPassOnNoLearing;
		}

		private void disableBackPass_Click(object sender, EventArgs e){
			host.DisableBackPass = disableBackPass.Checked;
		}

		private void bootStrap_Click(object sender, EventArgs e){
			host.BootStrap = bootStrap.Checked;
		}

		private void resetMems_Click(object sender, EventArgs e){
			host.ResetMemories = resetMems.Checked;
		}

		private void modeBox_SelectedIndexChanged(object sender, EventArgs e){
			host.Mode = (ModusOperandi)modeBox.SelectedIndex;
		}
  
		private void batch_KeyUp(object sender, KeyEventArgs e){
			if(e.KeyCode == Keys.Enter)    ParseBatch();
			else if(e.KeyCode == Keys.Escape)    batch.Text = "" + (oldBatch = host.BatchLength);
		}
		
		private void batch_Leave(object sender, EventArgs e){
			ParseBatch();
		}
		
		/// <summary>
		/// Writes only a changed value and leaves range checks to the host.
		/// </summary>
		void ParseBatch(){
			int temp;
			if(int.TryParse(batch.Text, out temp)){
				if(host.BatchLength != temp){
					host.BatchLength = temp;
					
				}
			}
			else	batch.Text = "" + (oldBatch = host.BatchLength);
		}
		
		private void xValf_KeyUp(object sender, KeyEventArgs e){
			if(e.KeyCode == Keys.Enter)    ParseXvalf();
			else if(e.KeyCode == Keys.Escape)    xvalf.Text = "" + (oldXvl = host.CrossValidationIntervall);
		}
		
		private void xValf_Leave(object sender, EventArgs e){
			ParseXvalf();
		}
		
		void ParseXvalf(){
			int temp;
			if(int.TryParse(xvalf.Text, out temp)){
				if(host.CrossValidationIntervall != temp){
					host.CrossValidationIntervall = temp;
					
				}
			}
			else	xvalf.Text = "" + (oldXvl = host.CrossValidationIntervall);
		}
		
		private void epochs_KeyUp(object sender, KeyEventArgs e){
			if(e.KeyCode == Keys.Enter)    ParseEpoch();
			else if(e.KeyCode == Keys.Escape)    epochs.Text = "" + (oldEpoch = host.MaxEpochs);
		}
		
		private void epochs_Leave(object sender, EventArgs e){
			ParseEpoch();
		}
		
		void ParseEpoch(){
			int temp;
			if(int.TryParse(epochs.Text, out temp)){
				// Accepts -1 or more. A value equal to the current one, or below -1, just restores
				// the box.
				if(host.MaxEpochs != temp && temp >= -1){
					host.MaxEpochs = temp;
					
				}
				else	epochs.Text = "" + (oldEpoch = host.MaxEpochs);
			}
			else	epochs.Text = "" + (oldEpoch = host.MaxEpochs);
		}
	}
}
