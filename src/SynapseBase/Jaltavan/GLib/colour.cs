/*
 * Named opaque ARGB colours: each value's top byte is 0xFF, so the unchecked casts turn these
 * literals into negative int enum values, for example Red, 0xFFFF0000, is -65536.
 */
using System.Windows.Forms;

namespace Jaltavan.GLib
{	
	public enum Colour
	{
        SeaGreen      = unchecked ((int) 0xFF00E1E1),
        BabyBlue      = unchecked ((int) 0xFF0080FF),
        SuperGreen    = unchecked ((int) 0xFF3CEC00),
		Green         = unchecked ((int) 0xFF008000),
		Pink          = unchecked ((int) 0xFFFF00FF),
		DarkBlue      = unchecked ((int) 0xFF000080),
		DarkRed       = unchecked ((int) 0xFFA00000),
		Desert        = unchecked ((int) 0xFFEFB505),
		Blue          = unchecked ((int) 0xFF0000FF),
		Red           = unchecked ((int) 0xFFFF0000),				
		Lilac         = unchecked ((int) 0xFF800080),
	}						
}
