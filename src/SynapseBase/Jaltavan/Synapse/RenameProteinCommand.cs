/*
 * Renames a structure as an undoable step, capturing the old name when the command is built, so
 * UnExecute restores the name held at construction rather than at Execute.
 */
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
    public class RenameProteinCommand : StructureCommand
    {
        protected string name;
        protected string oldname;
        public RenameProteinCommand(Structure s, string name) : base(s)
        {
            this.name = name;
            this.oldname = s.Name;
        }
        public override void Execute()
        {
            structure.Name = name;
        }
        public override void UnExecute()
        {
            structure.Name = oldname;
        }
    }
}
