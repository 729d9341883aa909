using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Plugins;

namespace Jaltavan.Plugins.PostProcessing
{
	public partial class InputBoxWorld : UserControl
	{
        #region Event
		internal event SomeEventHandler<string,double> ValueChanged;
        #endregion
        #region Cluster
		internal class Cluster
		{
			private Label lab;
			private TrackBar track;
			private TextBox text;

			public Cluster(Label lab, TextBox text, TrackBar track)
			{
				this.lab = lab;
				this.text = text;
				this.track = track;
			}

			public TextBox Text {
				get { return text; }
				set { text = value; }
			}

			public TrackBar Track {
				get { return track; }
				set { track = value; }
			}

			public Label Lab {
				get { return lab; }
				set { lab = value; }
			}
		}
		#endregion
        #region Properties
		public double this[string featurename] {
			get { return GetValue(featurename);}
			set { fMap[featurename].Text.Text = "" + value;	}
		}
        private Dictionary<string, Cluster> fMap;
		internal string[] featurenames;
		internal string Datasource {
			get { return datasource; }
			set { datasource = value; }
		}
        private string datasource;
        #endregion
        #region Constructors
		public InputBoxWorld()
		{
			InitializeComponent();
		}
		public InputBoxWorld(string[] names, Matrix featureLimits)
		{
			InitializeComponent();
			CreateTable(names, featureLimits);
		}
        #endregion
        #region Methods

        /// <summary>
        /// Create the table for displaying features			
        /// </summary>
        /// <param name="featurenames"></param>
        /// <param name="featureLimits"></param>
        private void CreateTable(string[] featurenames, Matrix featureLimits)
        {
            this.SuspendLayout();
            this.featurenames = featurenames;
            int numRows = featurenames.Length;
            fMap = new Dictionary<string, Cluster>();
            TableLayoutPanel tlp = new TableLayoutPanel();
            tlp.AutoScroll = true;
            tlp.RowCount = numRows;
            tlp.ColumnCount = 3;
            foreach (TableLayoutStyle tls in tlp.ColumnStyles)
            {
                tls.SizeType = SizeType.AutoSize;
            }
            foreach (TableLayoutStyle tls in tlp.RowStyles)
            {
                tls.SizeType = SizeType.AutoSize;
            }
            Label[] lbl = new Label[numRows];
            TextBox[] tb = new TextBox[numRows];
            TrackBar[] tackb = new TrackBar[numRows];
            for (int i = 0; i < featurenames.Length; i++)
            {
                lbl[i] = new Label();
                lbl[i].Text = featurenames[i];
                tlp.Controls.Add(lbl[i], 0, i);

                tb[i] = new TextBox();
                tb[i].Tag = featurenames[i];
                tb[i].TextChanged += new EventHandler(BoxWorld_TextChanged);
                tlp.Controls.Add(tb[i], 1, i);
                tb[i].TabIndex = 0;

                tackb[i] = new TrackBar();
                tackb[i].AutoSize = false;
                tackb[i].Height = tb[0].Height;
                tackb[i].TickStyle = TickStyle.None;
                tackb[i].Tag = featurenames[i];
                SetLimit(ref tackb[i], featureLimits[false, i], featurenames[i]);
                tackb[i].ValueChanged += new EventHandler(BoxWorld_ValueChanged);
                tlp.Controls.Add(tackb[i], 2, i);

                Cluster cluster = new Cluster(lbl[i], tb[i], tackb[i]);
                fMap[featurenames[i]] = cluster;
            }
            tlp.Dock = DockStyle.Fill;
            this.Controls.Add(tlp);
            this.ResumeLayout();
        }

        private void BoxWorld_ValueChanged(object sender, EventArgs e)
        {
            if ((sender is TrackBar) && ((sender as TrackBar).Tag is NamedSignal))
            {
                string fname = ((sender as TrackBar).Tag as NamedSignal).ColumnDescriptors[0];
                Matrix MM = ((sender as TrackBar).Tag as NamedSignal).Data;
                Cluster cluster = fMap[fname];
                ScaleInfo SI = new ScaleInfo(0, 100, MM[0, 0], MM[1, 0]);
                double minIn = 0;
                double maxIn = 100;
                double minOut = MM[0, 0];
                double maxOut = MM[1, 0];
                double val = (sender as TrackBar).Value;
                val = Scale(minIn, maxIn, minOut, maxOut, val);
                cluster.Text.Text = "" + val;
            }
        }

        private double Scale(double minIn, double maxIn, double minOut, double maxOut, double val)
        {
            return (val - minIn) * ((maxOut - minOut) / (maxIn - minIn)) + minOut;

        }

        private void SetLimit(ref TrackBar trackBar, Matrix matrix, string fname)
        {
            double min = matrix[0, 0];
            double max = matrix[1, 0];
            trackBar.Tag = new NamedSignal(matrix, new string[] { fname });
            if (min == max)
            {
                trackBar.Enabled = false;
                return;
            }
            trackBar.Minimum = 0;
            trackBar.Maximum = 100;
        }

        private void BoxWorld_TextChanged(object sender, EventArgs e)
		{
			if (sender is TextBox)
			{
				string featureName = (sender as TextBox).Tag as string;
				double value = GetValue(featureName);
				SetTrackBarValue(fMap[featureName], value);
				OnValueChanged(featureName, value);
			}
		}

		private void SetTrackBarValue(Cluster cluster, double val)
		{
			TrackBar track = cluster.Track;
            if (track.Tag is NamedSignal)
			{
				double minIn;
				double maxIn;
				double minOut;
				double maxOut;
				double newVal;
				Jaltavan.Maths.Matrix mm = (track.Tag as NamedSignal).Data;
				minIn = mm[0, 0];
                maxIn = (track.Tag as NamedSignal).Data[1, 0];
				if (minIn == maxIn)
				{
					return;
				}
				if (val < minIn)
				{
					val = minIn;
				}
				if (val > maxIn)
				{
					val = maxIn;
				}
				minOut = 0;
				maxOut = 100;

				newVal = Scale(minIn, maxIn, minOut, maxOut, val);
                track.ValueChanged -= new EventHandler(BoxWorld_ValueChanged);
                track.Value = (int)newVal;
                track.ValueChanged += new EventHandler(BoxWorld_ValueChanged);
			}
		}

		private double GetValue(string featurename)
		{
			double val = 0;
			try
			{
				double.TryParse(fMap[featurename].Text.Text, out val);
			}
			catch {}
			return val;
		}

		protected void OnValueChanged(string featureName, double value) 
		{
			if (ValueChanged != null)
			{
                try
                {
                    ValueChanged(featureName, value);
                }
                catch
                { }
			}
		}

		public bool Uses(string ds, string[] fnames)
		{
			if (ds != datasource)
				return false;
			if (fnames.Length != featurenames.Length)
				return false;
			for (int i = 0; i < featurenames.Length; i++)
				if (fnames[i] != featurenames[i])
					return false;
			return true;
		}

		#endregion	




	}
}
