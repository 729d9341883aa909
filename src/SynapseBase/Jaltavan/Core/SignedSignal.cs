#region # USING DIRECTIVES

using Jaltavan.Maths;
using Jaltavan.Util;
#endregion


namespace Jaltavan.Core
{
    /// <summary>
    /// A Signal tagged with the object it came from. The sender is only stored here, never
    /// inspected.
    /// </summary>
    public class SignedSignal : Signal
    {

        #region # PROPERTIES #

        ///<summary>An 'id' of the origin of the signed data. Might be an identifier of a device or
        ///a a user - might also be null!</summary>
        public object Sender {
			get { return sender; }
			set { sender=value; }
		}

        #endregion

        #region # FIELDS #

        private object sender;
        
        #endregion

        #region # CTORS #
        /// <summary>
        /// The sender is kept as given, and null is allowed.
        /// </summary>
        public SignedSignal( Matrix data, object sender ) : base( data) {
            this.sender = sender;
        }
                     
        #endregion

    }

}
