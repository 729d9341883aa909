/*
 * Shows a topmost debug window with up to four named value rows above a scrolling log. Callers
 * fill rows by position through c0 to c3 or by name through the indexer, and add log lines with
 * Append.
 */
using System.Windows.Forms;

namespace Jaltavan.Core
{
    public partial class DebugFrame : Form
    {
        /// <summary>
        /// Names the rows in order from cats. Names past the fourth are ignored, and rows without a
        /// name keep the designer label text.
        /// </summary>
        public DebugFrame( params string[] cats)
        {
            InitializeComponent();
            if (cats.Length > 0) cat0name.Text = cats[0];
            if (cats.Length > 1) cat1name.Text = cats[1];
            if (cats.Length > 2) cat2name.Text = cats[2];
            if (cats.Length > 3) cat3name.Text = cats[3];
        }
        public void Append(string s)
        {
            textBox1.AppendText(s + "\r\n");
        }
        #region adders
        public string c0
        {
            get { return cat0str.Text; }
            set { cat0str.Text = value; }
        }
        public string c1
        {
            get { return cat1str.Text; }
            set { cat1str.Text = value; }
        }
        public string c2
        {
            get { return cat2str.Text; }
            set { cat2str.Text = value; }
        }
        public string c3
        {
            get { return cat3str.Text; }
            set { cat3str.Text = value; }
        }
        /// <summary>
        /// Matches cat against the row labels. Get returns the first matching row's text, or an
        /// empty string if none match. Set writes every matching row and does nothing when none
        /// match; for DebugFrame("err", "time"), this["time"] = "3" fills the second row.
        /// </summary>
        public string this[string cat]
        {
            get
            {
                if (cat0name.Text == cat)
                    return cat0str.Text;
                if (cat1name.Text == cat)
                    return cat1str.Text;
                if (cat2name.Text == cat)
                    return cat2str.Text;
                if (cat3name.Text == cat)
                    return cat3str.Text;
                return "";
            }
            set
            {
                if (cat0name.Text == cat)
                    cat0str.Text = value;
                if (cat1name.Text == cat)
                    cat1str.Text = value;
                if (cat2name.Text == cat)
                    cat2str.Text = value;
                if (cat3name.Text == cat)
                    cat3str.Text = value;
            }
        }
        #endregion

    }
}
