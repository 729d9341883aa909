/*
 * Builds a form for editing an SQLFormatGUI's connection, query, string handling and date
 * conversion. Row lays the controls out top to bottom, and the constructor then copies the
 * format's current values into them. Enable rules tie the controls together: integrated
 * authentication disables user and password, the date box enables mode and interval, and
 * ModeChanged enables the reference picker. Finish copies every control back into the format,
 * builds a date converter for the chosen mode and calls OnFinishedLoading(true) before closing the
 * host. Cancel writes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.Plugins.Data
{
    /// <summary>
    /// The wizard of the SQL input format: server, login, database, query, the handling of string
    /// columns and the conversion of dates. Finish stores the settings in the format and tells it
    /// that loading is finished; Cancel closes the host without telling it.
    /// </summary>
    public class Dconfig : UserControl
    {
        /// <summary>
        /// The format being edited. The constructor reads it and only Finish writes it.
        /// </summary>
        private SQLFormatGUI d;
        private TextBox serverTbox = new TextBox();
        private CheckBox wauthCbox = new CheckBox();
        private TextBox userTbox = new TextBox();
        private TextBox pwdTbox = new TextBox();
        private TextBox dbaseTbox = new TextBox();
        private TextBox queryTbox = new TextBox();
        private ComboBox stringsCombo = new ComboBox();
        private CheckBox datesCbox = new CheckBox();
        private ComboBox modeCombo = new ComboBox();
        private ComboBox intervalCombo = new ComboBox();
        private DateTimePicker referencePicker = new DateTimePicker();
        private Button finishButton = new Button();
        private Button cancelButton = new Button();

        public Dconfig(SQLFormatGUI d)
        {
            this.d = d;
            // Top edge of the next row. Row advances it, and afterwards it places the buttons and
            // sets the control's height.
            int y = 12;
            Row("Server:", serverTbox, ref y);
            wauthCbox.Text = "Windows integrated authentication";
            wauthCbox.CheckedChanged += delegate { userTbox.Enabled = pwdTbox.Enabled = !wauthCbox.Checked; };
            Row("", wauthCbox, ref y);
            Row("User:", userTbox, ref y);
            pwdTbox.PasswordChar = '*';
            Row("Password:", pwdTbox, ref y);
            Row("Database:", dbaseTbox, ref y);
            queryTbox.Multiline = true;
            queryTbox.ScrollBars = ScrollBars.Vertical;
            queryTbox.Height = 80;
            // queryTbox gets its 80-pixel height before Row runs, because Row advances y by the
            // control's height plus 8, here 88.
            Row("Query:", queryTbox, ref y);
            stringsCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            // The items are enum names, so selecting by ToString here and Enum.Parse in Finish
            // both go through the same text.
            stringsCombo.Items.AddRange(Enum.GetNames(typeof(StringHandle)));
            Row("String columns:", stringsCombo, ref y);
            datesCbox.Text = "Convert dates to numbers";
            // Toggling dates also rechecks the reference picker, which depends on both this box
            // and the mode.
            datesCbox.CheckedChanged += delegate { modeCombo.Enabled = intervalCombo.Enabled = datesCbox.Checked; ModeChanged(); };
            Row("", datesCbox, ref y);
            modeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            modeCombo.Items.AddRange(Enum.GetNames(typeof(ConversionMode)));
            modeCombo.SelectedIndexChanged += delegate { ModeChanged(); };
            Row("Date mode:", modeCombo, ref y);
            intervalCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            intervalCombo.Items.AddRange(Enum.GetNames(typeof(TimeInterval)));
            Row("Interval:", intervalCombo, ref y);
            referencePicker.Format = DateTimePickerFormat.Custom;
            referencePicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            Row("Reference:", referencePicker, ref y);

            finishButton.Text = "&Finish";
            finishButton.Location = new Point(384, y + 12);
            finishButton.Click += finishButton_Click;
            cancelButton.Text = "Can&cel";
            cancelButton.Location = new Point(120, y + 12);
            cancelButton.Click += cancelButton_Click;
            Controls.Add(finishButton);
            Controls.Add(cancelButton);
            // The height leaves room for the buttons, which sit 12 pixels below the last row.
            Size = new Size(488, y + 50);

            serverTbox.Text = d.Server;
            wauthCbox.Checked = d.IntegratedAuthentication;
            userTbox.Text = d.UserID;
            pwdTbox.Text = d.Password;
            dbaseTbox.Text = d.InitialDatabase;
            queryTbox.Text = d.SelectString;
            stringsCombo.SelectedItem = d.Options.ToString();
            modeCombo.SelectedItem = d.DateMode.ToString();
            GeneralConverter gc = d.DateConverter as GeneralConverter;
            // A converter that isn't a GeneralConverter, including none, shows Millisecond as the
            // interval.
            intervalCombo.SelectedItem = (gc != null ? gc.Interval : TimeInterval.Millisecond).ToString();
            // DateTimePicker throws on a Value below MinDate, so a reference that isn't after it
            // is replaced by 1970-01-01.
            referencePicker.Value = gc != null && gc.Reference > referencePicker.MinDate ? gc.Reference : new DateTime(1970, 1, 1);
            datesCbox.Checked = d.ParseDates;
            // Setting Checked fires CheckedChanged only when the value changes, so the enable
            // states and ModeChanged are applied directly here as well.
            modeCombo.Enabled = intervalCombo.Enabled = d.ParseDates;
            ModeChanged();
        }

        /// <summary>
        /// Places a 100-pixel label at x 26, three pixels lower so it lines up with the control's
        /// text, and the control at x 130 with width 330. It then moves y past the control plus an
        /// 8-pixel gap. An empty label still takes its place, so check boxes line up with the other
        /// inputs.
        /// </summary>
        private void Row(string label, Control c, ref int y)
        {
            Label l = new Label();
            l.Text = label;
            l.Location = new Point(26, y + 3);
            l.Size = new Size(100, 16);
            c.Location = new Point(130, y);
            c.Width = 330;
            Controls.Add(l);
            Controls.Add(c);
            y += c.Height + 8;
        }

        private void ModeChanged()
        {
            // Only the relative mode counts from a reference date.
            referencePicker.Enabled = datesCbox.Checked && (string)modeCombo.SelectedItem == ConversionMode.Relative.ToString();
        }

        /// <summary>
        /// Copies every field back, including user and password even when integrated authentication
        /// has disabled them. A new converter is built on each Finish from the chosen interval.
        /// Only Relative takes the picker's reference date, and a DateMode that matches no case
        /// leaves the old converter in place.
        /// </summary>
        private void finishButton_Click(object sender, EventArgs e)
        {
            d.Server = serverTbox.Text;
            d.IntegratedAuthentication = wauthCbox.Checked;
            d.UserID = userTbox.Text;
            d.Password = pwdTbox.Text;
            d.InitialDatabase = dbaseTbox.Text;
            d.SelectString = queryTbox.Text;
            d.Options = (StringHandle)Enum.Parse(typeof(StringHandle), (string)stringsCombo.SelectedItem);
            d.ParseDates = datesCbox.Checked;
            d.DateMode = (ConversionMode)Enum.Parse(typeof(ConversionMode), (string)modeCombo.SelectedItem);
            TimeInterval iv = (TimeInterval)Enum.Parse(typeof(TimeInterval), (string)intervalCombo.SelectedItem);
            switch (d.DateMode)
            {
                case ConversionMode.Absolute:
                    d.DateConverter = new AbsoluteConverter(iv);
                    break;
                case ConversionMode.Relative:
                    d.DateConverter = new RelativeConverter(referencePicker.Value, iv);
                    break;
                case ConversionMode.Direct:
                    d.DateConverter = new DirectConverter(iv);
                    break;
                case ConversionMode.Periodic:
                    d.DateConverter = new PeriodicConverter(iv);
                    break;
            }
            // d is told before the host is hidden and disposed, which also disposes this control.
            d.OnFinishedLoading(true);
            Parent.Hide();
            try
            {
                Parent.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the host without touching d, so the format keeps its earlier settings.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            Parent.Hide();
            try
            {
                Parent.Dispose();
            }
            catch
            {
            }
        }
    }
}
