/*
 * Dialog that edits a SOM settings object through a property-grid style browser. The constructor
 * binds the browser to the object it is given. Reset swaps in a fresh default object and binds the
 * browser to that instead. Ok can write every value to ConfigManager as defaults when the checkbox
 * is ticked, then marks the dialog as not cancelled and closes it. After the dialog closes,
 * callers read Cancel and Settings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Settings;
using Jaltavan.Core;
namespace Jaltavan.Visualizers
{
        /// <summary>
        /// Summary description for SOptions.
        /// </summary>
        public class SOptions : System.Windows.Forms.Form
        {
                private System.Windows.Forms.Button okButton;
                private System.Windows.Forms.Button cancelButton;
                /// <summary>
                /// Required designer variable.
                /// </summary>
                private System.ComponentModel.IContainer components;
                private Jaltavan.Settings.SettingBrowserRetro settingsBrowser;
                private System.Windows.Forms.Button resetButton;
                private System.Windows.Forms.CheckBox defaultCheck;

                /// <summary>
                /// The default instance gives the parameterless constructor something to hold. It
                /// is replaced by the other constructor or by Reset.
                /// </summary>
                private SomSettingsGui settings = new SomSettingsGui();
                /// <summary>
                /// Starts true, so closing the window any way other than Ok reports the dialog as
                /// cancelled.
                /// </summary>
                private bool cancel = true;
                public SOptions()
                {
                        //
                        // Required for Windows Form Designer support
                        //
                        InitializeComponent();
                }
                /// <summary>
                /// Keeps the given object, binds it to the browser and clears its Reboot flag.
                /// </summary>
                public SOptions(SomSettingsGui settings) : this()
                {
                        this.settings = settings;
                        settingsBrowser.SetObjects(new SettingProvider[] {new SettingCaplsule(ref settings)});
                        this.settings.Reboot = false;
                }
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

                #region Windows Form Designer generated code
                /// <summary>
                /// Required method for Designer support - do not modify
                /// the contents of this method with the code editor.
                /// </summary>
                private void InitializeComponent()
                {
                        this.okButton = new System.Windows.Forms.Button();
                        this.cancelButton = new System.Windows.Forms.Button();
                        this.settingsBrowser = new Jaltavan.Settings.SettingBrowserRetro();
                        this.resetButton = new System.Windows.Forms.Button();
                        this.defaultCheck = new System.Windows.Forms.CheckBox();
                        this.SuspendLayout();
                        //
                        // okButton
                        //
                        this.okButton.Location = new System.Drawing.Point(3, 321);
                        this.okButton.Name = "okButton";
                        this.okButton.Size = new System.Drawing.Size(75, 23);
                        this.okButton.TabIndex = 0;
                        this.okButton.Text = "Ok";
                        this.okButton.UseVisualStyleBackColor = true;
                        this.okButton.Click += new System.EventHandler(this.okButton_Click);
                        //
                        // cancelButton
                        //
                        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.cancelButton.Location = new System.Drawing.Point(95, 321);
                        this.cancelButton.Name = "cancelButton";
                        this.cancelButton.Size = new System.Drawing.Size(75, 23);
                        this.cancelButton.TabIndex = 1;
                        this.cancelButton.Text = "Cancel";
                        this.cancelButton.UseVisualStyleBackColor = true;
                        this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
                        //
                        // settingsBrowser
                        //
                        this.settingsBrowser.BackColor = System.Drawing.SystemColors.ControlLight;
                        this.settingsBrowser.CommandsDisabledLinkColor = System.Drawing.SystemColors.ControlLight;
                        this.settingsBrowser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                        this.settingsBrowser.HelpBackColor = System.Drawing.SystemColors.ControlLight;
                        this.settingsBrowser.LineColor = System.Drawing.SystemColors.ControlLight;
                        this.settingsBrowser.Location = new System.Drawing.Point(3, 1);
                        this.settingsBrowser.Name = "settingsBrowser";
                        this.settingsBrowser.PropertySort = System.Windows.Forms.PropertySort.Categorized;
                        this.settingsBrowser.Size = new System.Drawing.Size(269, 291);
                        this.settingsBrowser.TabIndex = 2;
                        this.settingsBrowser.ToolbarVisible = false;
                        this.settingsBrowser.UseCompatibleTextRendering = true;
                        //
                        // resetButton
                        //
                        this.resetButton.Location = new System.Drawing.Point(187, 321);
                        this.resetButton.Name = "resetButton";
                        this.resetButton.Size = new System.Drawing.Size(75, 23);
                        this.resetButton.TabIndex = 3;
                        this.resetButton.Text = "Reset";
                        this.resetButton.UseVisualStyleBackColor = true;
                        this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
                        //
                        // defaultCheck
                        //
                        this.defaultCheck.AutoSize = true;
                        this.defaultCheck.Location = new System.Drawing.Point(3, 298);
                        this.defaultCheck.Name = "defaultCheck";
                        this.defaultCheck.Size = new System.Drawing.Size(125, 17);
                        this.defaultCheck.TabIndex = 4;
                        this.defaultCheck.Text = "Set values as default";
                        this.defaultCheck.UseVisualStyleBackColor = true;
                        //
                        // SOptions
                        //
                        this.AcceptButton = this.okButton;
                        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                        this.CancelButton = this.cancelButton;
                        this.ClientSize = new System.Drawing.Size(274, 350);
                        this.Controls.Add(this.defaultCheck);
                        this.Controls.Add(this.resetButton);
                        this.Controls.Add(this.settingsBrowser);
                        this.Controls.Add(this.cancelButton);
                        this.Controls.Add(this.okButton);
                        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                        this.Name = "SOptions";
                        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                        this.Text = "SOM Options";
                        this.ResumeLayout(false);
                        this.PerformLayout();

                }
                #endregion

                /// <summary>
                /// Backed by its own field, separate from settings.Reboot. Nothing in this form
                /// sets it.
                /// </summary>
                public bool Reboot
                {
                        get {return reboot;}
                        set {reboot = value;}
                }
                private bool reboot;
                private void okButton_Click(object sender, System.EventArgs e)
                {

                        // Defaults are written before the form closes, and only when the checkbox
                        // is ticked.
                        if(defaultCheck.Checked) SaveAsDefault();
                        cancel = false;
                        this.Close();
                }
                /// <summary>
                /// Each setting is stored under its own ConfigManager key. The three colormaps are
                /// stored by their Name, not as objects.
                /// </summary>
                private void SaveAsDefault()
                {
                        ConfigManager.SetParam("SOMView_ei",settings.Ei);
                        ConfigManager.SetParam("SOMView_ef",settings.Ef);
                        ConfigManager.SetParam("SOMView_Tmax",settings.Tmax);
                        ConfigManager.SetParam("SOMVIEW_isf",settings.Isf);
                        ConfigManager.SetParam("SOMVIEW_fsf",settings.Fsf);
                        ConfigManager.SetParam("SOMView_gtmax",settings.GTMax);
                        ConfigManager.SetParam("SOMView_gli",settings.Gli);
                        ConfigManager.SetParam("SOMView_glf",settings.Glf);
                        ConfigManager.SetParam("SOMVIEW_gei",settings.Gei);
                        ConfigManager.SetParam("SOMVIEW_gef",settings.Gef);
                        ConfigManager.SetParam("SOMVIEW_MCM",settings.MainColormap.Name);
                        ConfigManager.SetParam("SOMVIEW_UCM",settings.UColormap.Name);
                        ConfigManager.SetParam("SOMVIEW_CCM",settings.ClusterColormap.Name);
                        ConfigManager.SetParam("SOMVIEW_UINVERT",settings.InvertUC);
                        ConfigManager.SetParam("SOMVIEW_MINVERT",settings.InvertMC);
                        ConfigManager.SetParam("SOMVIEW_CINVERT",settings.InvertCC);
                        ConfigManager.SetParam("SOMVIEW_MAPLETWIDTH",settings.MapletWidth);
                        ConfigManager.SetParam("SOMVIEW_MAPLETLIMIT",settings.ComponentLimit);
                        ConfigManager.SetParam("SOMVIEW_SHOWCL",settings.ShowClusters);
                        ConfigManager.SetParam("SOMVIEW_SHOWUM",settings.ShowUmatrix);
                        ConfigManager.SetParam("SOMVIEW_SHOWCO",settings.ShowComponents);
                }

                /// <summary>
                /// Read by the caller after closing. It is false only when Ok was pressed.
                /// </summary>
                public bool Cancel
                {
                        get {return cancel;}
                        set {cancel = value;}
                }

                public SomSettingsGui Settings
                {
                        get {return settings;}
                        set {settings=value;}
                }

                /// <summary>
                /// Reset replaces the field with a new default-constructed object. The object
                /// passed to the constructor is left as it was, so after a reset the caller must
                /// read the Settings property to get the values shown.
                /// </summary>
                private void resetButton_Click(object sender, System.EventArgs e)
                {
                        this.settings=new SomSettingsGui();
                        settingsBrowser.SetObjects(new SettingProvider[] {new SettingCaplsule(ref this.settings)});
                }

                /// <summary>
                /// The button's DialogResult already closes the form. The handler only makes sure
                /// the flag reads cancelled.
                /// </summary>
                private void cancelButton_Click(object sender, System.EventArgs e)
                {
                        cancel = true;
                }
        }
}
