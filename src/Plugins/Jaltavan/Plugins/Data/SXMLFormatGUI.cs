namespace Jaltavan.Plugins.Data
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Jaltavan.Core;
    using Jaltavan.Data;

    /// <summary>
    /// The Synapse XML format with its wizard, <see cref="SXMLControl"/>, where the file and the
    /// unit to import are picked.
    /// </summary>
    public class SXMLFormatGUI : SXMLFormat, GInputFormat
    {
        public event AnyEventHandler FinishedLoading;

        /// <summary>
        /// Called by the wizard once a unit is selected; tells the host to load it.
        /// </summary>
        public void OnFinishedLoading(bool success)
        {
            if (FinishedLoading != null)
                FinishedLoading(this, new AnyEventArgs(success));
        }

        public override Type GetBaseType()
        {
            return typeof(SXMLFormat);
        }

        public Control Wizard
        {
            get { return new SXMLControl(this); }
        }

        /// <summary>
        /// A blank placeholder.
        /// </summary>
        public Image Icon
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
