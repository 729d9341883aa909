/*
 * Lets the user tick which of a data unit's feature names serve as input or as output, keeping the
 * parent stage's matching selection list and its WButtonState[2] in step with every tick. The
 * constructor seeds the ticks from that list. The select, deselect and invert buttons change ticks
 * one item at a time, so each change passes through the ItemCheck handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Data;
using Jaltavan.GLib.Gui;

namespace Jaltavan.ProtoWizard
{
    public partial class SelectFeatures : UserControl
    {
        public SelectFeatures()
        {
            InitializeComponent();
        }
        bool input = true;
        LoadDataStage daddy;

        /// <summary>
        /// daddy and input are stored before items are added, since the ItemCheck handler reads
        /// both. An item starts ticked when its name is already in the chosen list.
        /// </summary>
        public SelectFeatures(LoadDataStage daddy, DataUnit du, bool input)
        {
            this.daddy = daddy;
            this.input = input;
            InitializeComponent();
            SetMode(input);

            string[] feats = du.Info.GetNames();
            List<string> ssel = input ? daddy.SelectedInputFeatures : daddy.SelectedOutputFeatures;

            foreach (string s in feats)
            {
                featureCheck.Items.Add(s, ssel.Contains(s));
            }
        }

        private void SetMode(bool input)
        {
            if (input)
            {
                questonLabel.Text = "Which of these features do you wish to use as input?";
            }
            else
            {
                questonLabel.Text = "Which of these features do you wish to use as output?";
            }
        }

        private void selAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < featureCheck.Items.Count; i++)
                featureCheck.SetItemChecked(i, true);
        }

        private void deselAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < featureCheck.Items.Count; i++)
                featureCheck.SetItemChecked(i, false);
        }

        private void invertButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < featureCheck.Items.Count; i++)
                featureCheck.SetItemChecked(i, !featureCheck.GetItemChecked(i));
        }

        private void sortButton_Click(object sender, EventArgs e)
        {
            featureCheck.Sorted = !featureCheck.Sorted;
        }

        /// <summary>
        /// ItemCheck fires before the tick changes, so e.NewValue is the coming state. The name is
        /// added or removed only when needed, which keeps the list free of duplicates, and
        /// WButtonState[2] becomes true only while at least one feature is selected.
        /// </summary>
        private void featureCheck_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            List<string> ssel = input ? daddy.SelectedInputFeatures : daddy.SelectedOutputFeatures;

            if (e.NewValue == CheckState.Checked && !ssel.Contains((string)featureCheck.Items[e.Index]))
            {
                ssel.Add((string)featureCheck.Items[e.Index]);
            }
            else if (e.NewValue == CheckState.Unchecked
                && ssel.Contains((string)featureCheck.Items[e.Index]))
            {
                ssel.Remove((string)featureCheck.Items[e.Index]);
            }
            daddy.WButtonState[2] = (ssel.Count > 0);
            daddy.OnButtonModeChangeEvent();
        }
    }
}
