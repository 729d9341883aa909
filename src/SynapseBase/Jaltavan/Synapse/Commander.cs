using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// Carries out the edits of one work area on its structure. Every change goes through Invoke
	/// as an UndoableCommand and is kept on the work area's CommandStack, so Undo and Redo step
	/// through it; selection changes are not recorded. All canvases of a work area share its
	/// commander.
	/// </summary>
	public class Commander
	{
		WorkArea workArea;
		Structure structure;
		CommandStack stack = new CommandStack();

		public Commander(WorkArea workArea, Structure structure)
		{
			this.workArea = workArea;
			this.structure = structure;
		}

		public WorkArea WorkArea { get { return workArea; } }
		public Structure Structure { get { return structure; } }

		#region Commands
		/// <summary>
		/// Executes the command and pushes it on the undo stack, which drops any undone commands.
		/// </summary>
		public void Invoke(UndoableCommand command)
		{
			command.Execute();
			stack.Push(command);
		}

		public void Undo()
		{
			stack.Undo();
		}

		public void Redo()
		{
			stack.Redo();
		}

		/// <summary>
		/// Adds a new box for the plug, with the default rules and propagator, centred on p and
		/// selects it.
		/// </summary>
		public void AddPlug(GuiPlug plug, Vector p)
		{
			GPlugBox box = new GPlugBox(plug, structure);
			box.Defaultify();
			box.Location = p - box.Size / 2;
			Invoke(new AddGroupCommand(structure, box));
			Select(false, box);
		}

		/// <summary>
		/// Adds a copy of the other work area's network, without its In and Out couplings, at p.
		/// A work area is not copied into itself.
		/// </summary>
		public void AddSubArea(WorkArea area, Vector p)
		{
			if (area == workArea)
				return;
			List<Group> groups = new List<Group>(area.Structure.Groups);
			GPlugBox In, Out;
			if (area.Structure.InOut(out In, out Out))
			{
				groups.Remove(In);
				groups.Remove(Out);
			}
			if (groups.Count > 0)
				AddCopy(area.Structure.FormSnippet(groups.ToArray()), p);
		}

		/// <summary>
		/// Adds a copy of the snippet's groups and links, placed so that the snippet's pivot lies
		/// at p, and selects them. The snippet itself is left as it was, so it can be dropped
		/// again.
		/// </summary>
		public void AddCopy(Snippet snip, Vector p)
		{
			snip.Pivot = p;
			Snippet copy = new Snippet(snip.ToXml(), structure);
			Group[] groups = copy.Groups;
			foreach (Group g in groups)
				g.Location += snip.Offset;
			Invoke(new AddGroupCommand(groups, copy.Links, structure));
			Select(false, groups);
		}

		/// <summary>
		/// Links output fromPort of from to input toPort of to.
		/// </summary>
		public void GLink(GPlugBox from, int fromPort, GPlugBox to, int toPort)
		{
			Invoke(new AddGlinkCommand(structure, new GLink(from, fromPort, to, toPort)));
		}

		public void MoveSelected(Vector distance)
		{
			if (structure.Selected.IsGroupSelection && !structure.Selected.IsEmpty)
				Invoke(new MoveCommand(structure, distance, structure.Selected.Groups));
		}

		/// <summary>
		/// Removes the selected groups, or the selected links, and clears the selection.
		/// </summary>
		public void RemoveSelected()
		{
			StructureSelection sel = structure.Selected;
			if (sel.IsEmpty)
				return;
			if (sel.IsGroupSelection)
				Invoke(new RemoveGroupCommand(structure, sel.Groups));
			else
				Invoke(new RemoveGlinkCommand(structure, sel.GLinks));
			structure.UnselectAll();
		}

		public void GroupSelected()
		{
			if (structure.Selected.IsGroupSelection && structure.Selected.Groups.Length > 1)
				Invoke(new GroupCommand(structure, structure.Selected.Groups));
		}

		public void UnGroupSelected()
		{
			if (structure.Selected.IsGroupSelection && !structure.Selected.IsEmpty)
				Invoke(new UnGroupCommand(structure, structure.Selected.Groups));
		}

		/// <summary>
		/// The test button of the tool bar: validates the structure, which reports its errors.
		/// </summary>
		public void Anything()
		{
			structure.Validate();
		}
		#endregion

		#region Clipboard
		public void CopySelected()
		{
			workArea.Copy();
		}

		public void CutSelected()
		{
			workArea.Copy();
			RemoveSelected();
		}

		public void Paste(PasteStyle style)
		{
			workArea.Paste(style);
		}
		#endregion

		#region Selection
		/// <summary>
		/// Selects the groups; with add they join the current group selection.
		/// </summary>
		public void Select(bool add, params Group[] groups)
		{
			if (add && structure.Selected.IsGroupSelection)
				structure.Select(structure.Selected.Groups, groups);
			else
				structure.Select(groups);
		}

		/// <summary>
		/// Selects the links; with add they join the current link selection.
		/// </summary>
		public void Select(bool add, GLink[] links)
		{
			if (add && !structure.Selected.IsGroupSelection)
				structure.Select(structure.Selected.GLinks, links);
			else
				structure.Select(links);
		}

		public void SelectAll()
		{
			structure.Select(structure.Groups);
		}

		public void UnselectAll()
		{
			structure.UnselectAll();
		}
		#endregion

		#region Menu handlers
		public void CutSelected(object sender, EventArgs e)
		{
			CutSelected();
		}

		public void CopySelected(object sender, EventArgs e)
		{
			CopySelected();
		}

		/// <summary>
		/// Pastes where the context menu was opened.
		/// </summary>
		public void PasteAtPointer(object sender, EventArgs e)
		{
			ToolStripItem item = sender as ToolStripItem;
			Point p = item != null && item.Owner != null ? item.Owner.Bounds.Location : Control.MousePosition;
			workArea.Paste(p);
		}

		public void PastePreview(object sender, EventArgs e)
		{
			workArea.Paste(PasteStyle.Preview);
		}

		public void RemoveSelected(object sender, EventArgs e)
		{
			RemoveSelected();
		}

		public void Group(object sender, EventArgs e)
		{
			GroupSelected();
		}

		public void UnGroup(object sender, EventArgs e)
		{
			UnGroupSelected();
		}
		#endregion
	}
}
