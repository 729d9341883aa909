/*
 * Undoable edit commands for the structure editor, each pairing Execute with an UnExecute that
 * reverses it. Several subclasses (RemoveGroupCommand, SeverWorkarea, UnGroupCommand) run their
 * base class backwards by swapping the two methods. CommandFrame bundles commands into one step.
 * The add, group and sever commands store what the Structure or WorkArea returns on UnExecute
 * (links, in/out plug boxes, group info) and replay it on the next Execute. Their calls must
 * therefore alternate, starting with the Execute that matches the command's direction. Move and
 * resize change group locations and sizes with Vector arithmetic and raise a cosmetic update.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Synapse;

namespace Jaltavan.Synapse {
  /// <summary>
  /// Undo runs in reverse order, so a command that depends on an earlier one's result is undone
  /// before that earlier one.
  /// </summary>
  public class CommandFrame : UndoableCommand {
    UndoableCommand[] c;
    public CommandFrame(params UndoableCommand[] cmds) {
      c = cmds;
    }
    public void Execute() {
      for (int i = 0; i < c.Length; i++) c[i].Execute();
    }
    public void UnExecute() {
      for (int i = c.Length - 1; i >= 0; i--) c[i].UnExecute();
    }
  }

  public abstract class StructureCommand : UndoableCommand {
    protected Jaltavan.Core.Structure structure;
    public abstract void Execute();
    public abstract void UnExecute();
    public StructureCommand(Jaltavan.Core.Structure s) {
      structure = s;
    }
  }

  public class AddGroupCommand : StructureCommand {
    //undone units and the link between units
    protected GLink[] links;
    //all the undone units
    protected Group[] groups;

    internal AddGroupCommand(Group[] groups, GLink[] links, Structure s) : base(s) {
      this.groups = groups;
      this.links = links;
    }

    /// <summary>
    /// Filters the groups before storing them. It drops the structure's In and Out plug boxes and
    /// any group with either of them among its lowest-level plug boxes. Each visible plug box whose
    /// component is both a SignalReciever and a SignalEmitter is wrapped in a new Container.
    /// </summary>
    internal AddGroupCommand(Structure s, Group[] groups, GLink[] links) : base(s) {
      this.groups = groups;
      this.links = links;

      List<Group>  tmpGroups = new List<Group>(groups);
      GPlugBox In, Out;
      bool wInOut = s.InOut(out In, out Out);
      for (int i = 0; i < tmpGroups.Count; i++) {
        if (wInOut)
          if (tmpGroups[i] == In || tmpGroups[i] == Out) {
            // The decrement keeps i on the element that moved into the removed slot, so no element
            // is skipped.
            tmpGroups.RemoveAt(i--);
            continue;
          }
        GPlugBox pb = tmpGroups[i] as GPlugBox;
        if (pb != null) {
          if (!pb.IsHidden && pb.Component is SignalReciever && pb.Component is SignalEmitter)
            tmpGroups[i] = new Container(s, pb);
        } else if (wInOut) {
          foreach (GPlugBox lpb in tmpGroups[i].GetLowestLevel())
            if (lpb == In || lpb == Out) {
              tmpGroups.RemoveAt(i--);
              break;
            }
        }
      }
      this.groups = tmpGroups.ToArray();
    }

    /// <summary>
    /// Links start as null, so the first Execute adds only the groups. The links come into play
    /// only after an UnExecute has captured them.
    /// </summary>
    public AddGroupCommand(Structure s, params Group[] group)
      : this(s, group, null) {
    }

    public override void Execute() {
      structure.Add(groups);
      if (links != null && links.Length > 0) structure.Add(links);
    }
    public override void UnExecute() {
      // Remove returns the links cut along with the groups, and they are kept so the next Execute
      // restores them.
      links = structure.Remove(groups);
    }
  }

  /// <summary>
  /// Its first Execute removes the groups and records their links, so undo puts back both the
  /// groups and those links.
  /// </summary>
  public class RemoveGroupCommand : AddGroupCommand {
    public RemoveGroupCommand(Structure s, params Group[] group)
      : base(s, group) {
    }
    public override void Execute() { base.UnExecute(); }
    public override void UnExecute() { base.Execute(); }
  }

  /// <summary>
  /// In, Out and links are filled only by UnExecute. The first Execute therefore passes MakeSubArea
  /// the values they hold at construction, which are null, and adds no links.
  /// </summary>
  public class SubdueWorkarea : UndoableCommand {
    protected WorkArea workArea;
    protected GLink[] links;
    protected GPlugBox In, Out;

    public SubdueWorkarea(WorkArea wa) {
      workArea = wa;
    }

    public virtual void Execute() {
      workArea.MakeSubArea(In, Out);
      if (links != null && links.Length > 0) workArea.Structure.Add(links);
    }
    public virtual void UnExecute() {
      // Sever gives back the cut links and the in/out plug boxes that a later Execute needs to
      // rebuild the sub-area.
      links = workArea.Sever(out In, out Out);
    }
  }

  public class SeverWorkarea : SubdueWorkarea {
    public SeverWorkarea(WorkArea wa) : base(wa) { }
    public override void Execute() { base.UnExecute(); }
    public override void UnExecute() { base.Execute(); }
  }
  
  /// <summary>
  /// The first Execute merges the groups into one and replaces the array with that single group.
  /// UnExecute ungroups it and saves GroupInfo, so later Executes rebuild from info rather than
  /// calling Group(group) again.
  /// </summary>
  public class GroupCommand : StructureCommand {
    protected Group[] group;
    protected Structure.GroupInfo[]  info;
    public GroupCommand(Structure s, params Group[] groups) : base(s) {
      group = groups;
    }
    public override void Execute() {
      if (info == null)
        group = new Group[] { structure.Group(group) };
      else
        structure.Group(info);
    }
    public override void UnExecute() {
      info = structure.UnGroup(group);
    }
  }

  /// <summary>
  /// Its first Execute ungroups and saves info, so undo regroups through structure.Group(info).
  /// </summary>
  public class UnGroupCommand : GroupCommand {
    public UnGroupCommand(Structure s, params Group[] group) : base(s, group) { }
    public override void Execute() { base.UnExecute(); }
    public override void UnExecute() { base.Execute(); }
  }

  public class ResizeCommand : UndoableCommand {
    Structure structure;
    Vector offset, strech;
    Vector orig;
    Group[] groups;
    /// <summary>
    /// Throws ArgumentException on a null or empty group list. orig folds every group's location
    /// through Vector.UL, starting from the first, and serves as the fixed point for stretching.
    /// </summary>
    public ResizeCommand(Structure s, Vector offset, Vector strech, params Group[] group) {
      structure = s;
      if (group == null || group.Length == 0) throw new ArgumentException();
      orig = group[0].Location;
      foreach (Group g in group)
        orig = Vector.UL(orig, g.Location);

      this.offset = offset; 
      this.strech = strech;
      groups = group;
    }
    public virtual void Execute() {
      foreach (Jaltavan.Core.Group g in groups) {
        // Each location is stretched member-wise relative to orig, then shifted by offset. Each
        // size is stretched by the same factors.
        g.Location = orig + offset + strech.MembWiseProd(g.Location - orig);
        g.Size = g.Size.MembWiseProd(strech);
        structure.OnCosmeticUpdate();
      }
    }
    public virtual void UnExecute() {
      foreach (Jaltavan.Core.Group g in groups) {
        // This inverts Execute. It solves L' = orig + offset + strech*(L - orig) for L, which
        // gives L = (L' - offset - orig + strech*orig) / strech, member-wise.
        g.Location = (g.Location - offset - orig + strech.MembWiseProd(orig)).MembWiseDiv(strech);
        g.Size = g.Size.MembWiseDiv(strech);
        structure.OnCosmeticUpdate();
      }
    }
  }

  public class MoveCommand : UndoableCommand {
    Structure structure;
    Vector d;
    Group[] group;
    public MoveCommand(Structure s, Vector distance, params Group[] group) {
      structure = s;
      d = distance;
      this.group = group;
    }
    public void Execute() {
      // Undo subtracts the same d, so repeated do/undo returns each group to its starting
      // location.
      foreach (Group g in group) g.Location += d;
      structure.OnCosmeticUpdate();
    }
    public void UnExecute() {
      foreach (Group g in group) g.Location -= d;
      structure.OnCosmeticUpdate();
    }
  }
}
