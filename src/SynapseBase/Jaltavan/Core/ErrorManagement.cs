using Jaltavan.Core;
using System.Drawing;


namespace Jaltavan.Core
{
	/// <summary>
	/// Class enabling easy assesment on how to display errors to users.
	/// <para>look for implementors...: <see cref="ErrorShower"/>.</para>
	/// </summary>
	public class ErrorManagement
	{

		/// <summary>
		/// Reference to the default error endpoint.
		/// </summary>
		public static ErrorShower ErrorGUI = null;


		/// <summary>
		/// Returns a defined color for each of the Error Alerts
		/// </summary>
		/// <param name="alert"></param>
		/// <returns></returns>
		public static Color GetErrorColor(ErrorAlert alert)
		{
			switch (alert)
			{
				case ErrorAlert.Wise: return Color.LightGreen; 
				case ErrorAlert.Message: return Color.LightBlue; 
				case ErrorAlert.Warning: return Color.LightYellow; 
				case ErrorAlert.Error: return Color.Orange; 
				case ErrorAlert.Critical: return Color.Red; 
				// Any alert value not listed falls back to yellow.
				default: return Color.Yellow;
			}
		}
	}
}
