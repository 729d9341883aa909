/*
 * Abstract wizard stage that also holds a Structure, exposed read-write through the Structure
 * property.
 */
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.GLib
{
    public abstract class EndStage: WizardStage
    {

        public Structure Structure
        {
            get { return structure; }
            set { structure = value; }
        }

        protected Structure structure;
    }
}
