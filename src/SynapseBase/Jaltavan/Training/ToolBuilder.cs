/*
 * Turns an array of DelegatedButton into an Office XP styled toolbar, led by a label showing the
 * given image.
 */
using System;
using Jaltavan.GLib.Gui;
using DevComponents.DotNetBar;

namespace Jaltavan.Training
{
	public class ToolBuilder
	{
		public ToolBuilder()
		{
			
		}
		public static Bar Build(DelegatedButton[] buttons, System.Drawing.Image img)
		{
			Bar bar=new Bar();
			bar.Style=DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
			LabelItem li=new LabelItem();
			li.Text=" ";
			li.Image=img;
			bar.Items.Add(li);
			// An empty array leaves only the image label on the bar.
			foreach (DelegatedButton b in buttons)
			{
				ButtonItem but =new ButtonItem();
				but.Image=b.ButtonImage;
				but.Tooltip=b.Tooltip;
				// Each click is routed straight to its own DelegatedButton's HandleClick.
				but.Click+=new System.EventHandler(b.HandleClick);
				bar.Items.Add(but);
			}
			bar.Name="OptimBar";
			bar.Text="OptimBar";
			return bar;
		}
	}
}
