/*
 * Declares a handler taking a CodeControl sender and an argument, returning a bool and passing
 * feedback back by ref.
 */
using System ;
using System.Windows.Forms ;
using Jaltavan.Core ;
using Jaltavan.GLib ;
using SString = System.String ;
using IOException = System.IO.IOException ;
using Type = System.Type ;


namespace Jaltavan.Extras {
	public delegate bool AcceptEventHandler<ARG, FEEDBACK>(CodeControl sender, ARG arg, ref FEEDBACK back) ;
}
