using System;
using System.Windows.Forms;

namespace Jaltavan.Settings.Controls
{
    /// <summary>
    /// Similar to the TextBoxWithbutton where the button triggers a folder selection box. 
    /// Good for finding paths :)
    /// </summary>
    public class PathBrowser : TextBoxWithbutton
    {
        /// <summary>
        /// A method group can't be passed to the base constructor before this object exists, so
        /// null goes in and the handler is set just after.
        /// </summary>
        public PathBrowser () : base ("...",null)
        {
            asButtonClick = new  SettingCallBackEventHandler<string> (AsBClick);
        }
        
        private void AsBClick(Setting<string> s)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            fbd.ShowNewFolderButton = true;
            // The setting only changes on OK; cancelling leaves the path as it was.
            if ( fbd.ShowDialog() == DialogResult.OK )
            {
                s.Value = fbd.SelectedPath ;
            }
        }
    }
}
