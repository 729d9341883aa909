/*
 * Shows one set of a data unit in an editable grid and turns the user's edits into filters on that
 * unit. Fill copies the chosen set's selected rows into a DataTable, and the Data setter binds
 * that table to the grid and hooks its row events. The table's int Row key holds each row's index
 * in the set. Those row events record pending work in three collections keyed by Row: added rows,
 * changed rows and deleted original rows. A query typed as filter | sort is kept in queer once
 * Keep or Remove has narrowed the table. Apply, Keep Selected and Remove Selected turn the
 * selection or the pending work into filters, add them to the unit and call
 * FlattenAndDeployFilters, while Reset, a set change or an outside selection change discard it and
 * refill the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Plugins.Data;
using Jaltavan.Plugins.GridVisualizer.Properties;
using Jaltavan.Plugins.VisualizerFilters;
using Jaltavan.Visualizers;

namespace Jaltavan.Plugins.GridVisualizer {
  /// <summary>
  /// Through Accept it refuses data units whose channel count or total sample count is above the
  /// configured limits.
  /// </summary>
  public class GridView : FundamentalVisualizer, UnitVisualizerLimiter {
    private DataGridView grid;
    private DataTable table;
    /// <summary>
    /// Holds the last Keep or Remove query as filter, sort and "keep" (or null for Remove);
    /// apply_Click only turns it into a select filter when no row edits were pending, and most
    /// actions reset it to null.
    /// </summary>
    private string[] queer = null;
    /// <summary>
    /// Set by Attach; while true, the next OnSelectionChanged only clears it and returns, leaving
    /// the grid and pending edits as they are.
    /// </summary>
    private bool prima;
    /// <summary>
    /// Rows added in the grid, keyed by the Row value assigned in table_RowChanged; keys lie above
    /// every original index, so the sorted order is the order of adding.
    /// </summary>
    private SortedList<int, object[]> newRows = new SortedList<int, object[]>();
    /// <summary>
    /// Changed original rows, keyed by Row; each later edit to the same row replaces the stored
    /// values.
    /// </summary>
    private SortedList<int, object[]> modRows = new SortedList<int, object[]>();
    /// <summary>
    /// Row values of original rows deleted in the grid; deleting a pending new row only removes it
    /// from newRows.
    /// </summary>
    private List<int> deadRows = new List<int>();
    /// <summary>
    /// Column widths by column name, so a rebuilt table keeps the widths the user set.
    /// </summary>
    private Dictionary<string, int> widths = new Dictionary<string, int>();
    private IContainer components;
    private ToolStrip toolStrip1;
    private ToolStripLabel toolStripLabel1;
    private ToolStripComboBox setTool;
    private ToolStripDropDownButton toolStripDropDownButton1;
    private ToolStripMenuItem filtersToolStripMenuItem;
    private ToolStripMenuItem keepSelectedToolStripMenuItem1;
    private ToolStripMenuItem localKeep;
    private ToolStripMenuItem globalToolStripMenuItem2;
    private ToolStripMenuItem removeSelectedToolStripMenuItem1;
    private ToolStripMenuItem localRem;
    private ToolStripMenuItem globalToolStripMenuItem3;
    private ToolStripMenuItem purgeLocal;
    private ToolStripMenuItem applyLocalAsGlobal;
    private ToolStripMenuItem sortToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStrip toolStrip2;
    private ToolStripLabel toolStripLabel2;
    private ToolStripTextBox toolStripTextBox1;
    private ToolStripButton select;
    private ToolStripButton keep;
    private ToolStripButton remove;
    private ToolStripButton undoLast;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripButton apply;
    private ToolStripButton reset;
    /// <summary>
    /// Set just before OnSelectionChanged refills the grid, so the SelectionChanged that follows is
    /// not flagged to the unit as a manual selection.
    /// </summary>
    private bool falseSelection = false;

    /// <summary>Creates a new GridVisualizer</summary>
    public GridView() {
      InitializeComponent();
      Name = "Grid View";
      RequiredVersion = new Version(2, 3);
      Description =
@"Shows your data in a grid. " +
@"You may reorder, change, add or remove rows and columns " +
@"and can later permanent the effects by applying them " +
@"as a filter to the filter stack of the Data Unit.";

      // Takes the print button, the local Keep/Remove entries, Purge Local, Apply Local as Global
      // and Sort off the toolbar and menus.
      defaultToolStrip.Items.Remove(printToolStripButton);
      removeSelectedToolStripMenuItem1.DropDownItems.Remove(localRem);
      keepSelectedToolStripMenuItem1.DropDownItems.Remove(localKeep);
      filtersToolStripMenuItem.DropDownItems.Remove(purgeLocal);
      filtersToolStripMenuItem.DropDownItems.Remove(applyLocalAsGlobal);
      toolStripDropDownButton1.DropDownItems.Remove(sortToolStripMenuItem);
      AttachEvent += new SingleEventHandler<bool>(Attach);
      grid.SelectionChanged += new EventHandler(grid_SelectionChanged);
      grid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
      // Nothing is pending until the table is edited or queried.
      apply.Enabled = false;
      reset.Enabled = false;
      undoLast.Enabled = false;
    }

    private void Attach(bool attach) {
      prima = attach;
    }

    private static void PaintNewRow(DataGridViewRow row) {
      row.DefaultCellStyle.BackColor = Color.LightYellow;
      row.HeaderCell.Value = "+";
      row.HeaderCell.Style.ForeColor = Color.DarkRed;
    }

    private static void PaintModRow(DataGridViewRow row) {
      row.DefaultCellStyle.BackColor = Color.WhiteSmoke;
      row.HeaderCell.Value = "!";
      row.HeaderCell.Style.ForeColor = Color.DarkRed;
    }

    private void table_RowChanged(object sender, DataRowChangeEventArgs e) {
      // The key is the Row column that Fill creates and makes the primary key.
      DataColumn index = table.PrimaryKey[0];
      if (e.Row.IsNull(index)) {
        // A null Row marks a row the user just added. It gets one past the highest pending new
        // index, or the shown set's row count if there is none. With 100 rows in the shown set and
        // no new rows it gets 100, and the next one 101.
        int indexValue = (newRows.Count > 0 ?
          newRows.Keys[newRows.Count - 1] :
          IncommingData[(SetType)setTool.SelectedItem].Rows - 1) + 1;
        // The stored array is taken before Row gets its value; any later change to this row
        // replaces it through the else branch below.
        newRows[indexValue] = e.Row.ItemArray;
        // Temoraly set ReadOnly to false.
        index.ReadOnly = false;
        e.Row[index] = indexValue;
        // and back to true.
        index.ReadOnly = true;
        // Only the grid's first selected row is repainted, and only if it is the row that changed.
        if (((DataRowView)grid.SelectedRows[0].DataBoundItem).Row == e.Row) {
          PaintNewRow(grid.SelectedRows[0]);
        }
      } else {
        int indexValue = (int)e.Row[index];
        // An edit to a row added in this session keeps it in newRows, so it is still applied as an
        // added row and not as a modification.
        if (newRows.ContainsKey(indexValue)) {
          newRows[indexValue] = e.Row.ItemArray;
        }
        else {
          modRows[indexValue] = e.Row.ItemArray;
          if (((DataRowView)grid.SelectedRows[0].DataBoundItem).Row == e.Row) {
            PaintModRow(grid.SelectedRows[0]);
          }
        }
      }
      // Any recorded change makes Apply and Reset available.
      apply.Enabled = true;
      reset.Enabled = true;
    }

    protected DataTable Data {
      get { return table; }
      set {
        // The old table's handlers are removed first, so a replaced table can no longer add
        // entries to the pending collections.
        if (table != null) {
          table.RowDeleted -= table_RowDeleted;
          table.TableNewRow -= table_TableNewRow;
          table.RowChanged -= table_RowChanged;
          table.RowDeleting -= table_RowDeleting;
        }

        table = value;

        if (table != null) {
          table.RowDeleted += table_RowDeleted;
          table.TableNewRow += table_TableNewRow;
          table.RowChanged += table_RowChanged;
          table.RowDeleting += table_RowDeleting;
        }

        SuspendLayout();
        grid.SuspendLayout();
        while (1 < grid.ColumnCount) {
          grid.Columns.RemoveAt(1);
        }
        grid.DataSource = table;
        // The Row column is tinted, sized to its header and frozen, so it stays visible while the
        // data columns scroll.
        grid.Columns["Row"].DefaultCellStyle.BackColor = Color.Wheat;
        grid.Columns["Row"].AutoSizeMode =
          DataGridViewAutoSizeColumnMode.ColumnHeader;
        grid.Columns["Row"].Frozen = true;
        int cWidth;
        // Each data column gets its remembered width, or 80; a column "x" last resized to 120
        // comes back at 120.
        for (int i = 1; i < grid.ColumnCount; i++) {
          grid.Columns[i].Width =
            widths.TryGetValue(grid.Columns[i].Name, out cWidth) ?
            cWidth : 80;
        }
        grid.ResumeLayout();
        ResumeLayout();
      }
    }

    private void table_TableNewRow(object sender, DataTableNewRowEventArgs e) {
      int max = e.Row.ItemArray.Length;
      // Every column of the new row, Row included, starts at 0, because the data columns do not
      // accept nulls.
      for (int i = 0; i < max; e.Row[i++] = 0) ;
      // A null Row marks the row as user-added; table_RowChanged detects it and then assigns the
      // index, which works because Fill allows nulls in Row.
      e.Row["Row"] = DBNull.Value;
    }

    private void grid_ColumnWidthChanged(object sender,
      DataGridViewColumnEventArgs e) {
      // Read back by the Data setter whenever a table is rebound.
      widths[e.Column.Name] = e.Column.Width;
    }

    private void table_RowDeleted(object sender, DataRowChangeEventArgs e) {
    }

    private void table_RowDeleting(object sender, DataRowChangeEventArgs e) {
      // RowDeleting runs before the delete, so the row's Row value can still be read here.
      int indexValue = (int)e.Row["Row"];
      // A deleted row's pending modification no longer matters and is dropped.
      modRows.Remove(indexValue);

      // A new row that was never applied has nothing to drop in the unit, so it only leaves
      // newRows; an original row's index goes to deadRows.
      if (newRows.ContainsKey(indexValue)) {
        newRows.Remove(indexValue);
      }
      else {
        deadRows.Add(indexValue);
      }
      apply.Enabled = true;
      reset.Enabled = true;
    }

    private void grid_SelectionChanged(object sender, EventArgs e) {
      DataGridViewSelectedRowCollection selection = grid.SelectedRows;
      if (selection.Count > 0) {
        // Only original rows count: the add-row placeholder has no bound item, and rows with a
        // null Row or a key in newRows do not exist in the unit.
        List<int> realRowSelected = new List<int>();
        int iIndex = Data.PrimaryKey[0].Ordinal;
        foreach (DataGridViewRow row in selection) {
          if (row.DataBoundItem != null) {
            object value = ((DataRowView)row.DataBoundItem).Row[iIndex];
            if (value != DBNull.Value) {
              int indexValue = (int)value;
              if (!newRows.ContainsKey(indexValue)) {
                realRowSelected.Add(indexValue);
              }
            }
          }
        }
        // The grid lists selected rows in click order, so the indices are sorted before
        // RowRange.From turns them into ranges.
        realRowSelected.Sort();
        Selection sel = new Selection();
        sel.Add(RowRange.From(realRowSelected));
        // A selection caused by a refill from OnSelectionChanged (falseSelection true) is passed
        // on without FlagNextSelectManual, and the flag is reset for the next change.
        if (!falseSelection) {
          DataUnit.FlagNextSelectManual();
        }
        falseSelection = false;
        DataUnit.SetSelection((SetType)setTool.SelectedItem, sel);
      }
    }

    /// <summary>
    /// Builds delimited text that starts at index 1 of both the grid columns and the row values, so
    /// the Row index column is left out; with ", " and no quotes, columns a and b give the header
    /// "a, b" and rows such as "1.5, 2".
    /// </summary>
    private string ToCSV(string delim, bool quoteHeads) {
      StringBuilder sb = new StringBuilder();
      string qouteString = quoteHeads ? "\"" : "";

      // Data header
      sb.Append(qouteString + grid.Columns[1].Name + qouteString);
      for (int i = 2; i < grid.Columns.Count; i++) {
        sb.Append(delim + qouteString + grid.Columns[i].Name + qouteString);
      }
      sb.AppendLine();

      // Data body
      DataGridViewSelectedRowCollection selected = grid.SelectedRows;
      // When rows are selected (and the first is not the placeholder), only those are written, in
      // selection order; otherwise every table row is.
      if (selected.Count > 0 && selected[0].DataBoundItem != null) {
        foreach (DataGridViewRow row in selected) {
          object[] values = ((DataRowView)row.DataBoundItem).Row.ItemArray;
          // The R format writes doubles in round-trip form, so saved values read back unchanged.
          sb.AppendFormat("{0:R}", values[1]);
          for (int i = 2; i < values.Length; i++) {
            // Argument 1 is the delimiter, placed before each value after the first.
            sb.AppendFormat("{1}{0:R}", values[i], delim);
          }
          sb.AppendLine();
        }
      }
      else {
        foreach (DataRow row in Data.Rows) {
          object[] values = row.ItemArray;
          sb.AppendFormat("{0:R}", values[1]);
          for (int i = 2; i < values.Length; i++) {
            sb.AppendFormat("{1}{0:R}", values[i], delim);
          }
          sb.AppendLine();
        }
      }
      return sb.ToString();
    }

    protected override void OnDataChanged(IndexedDataUnit unit,
      DataUnitChangedEventArgs e) {
      base.OnDataChanged(unit, e);
      if (e.HasErrors) { return; }
      // Keeps the set shown in the combo box if the unit still has it, otherwise uses the unit's
      // preferred set.
      SetType prefered = 
        setTool.SelectedItem == null ? 
         unit.PreferedSet : (SetType)setTool.SelectedItem;
      if (unit[prefered] == null) {
        prefered = unit.PreferedSet;
      }
      setTool.Items.Clear();
      // The three sets a unit holds: SetType's other names repeat them, and None is no set.
      foreach (SetType set in new SetType[] { SetType.Training, SetType.Validation, SetType.Testing }) {
        if (unit[set] != null) {
          setTool.Items.Add(set);
        }
      }
      // Selecting the set in the combo box just refilled raises SelectedIndexChanged, whose
      // handler clears pending edits and rebuilds the table.
      setTool.SelectedItem = prefered;
    }

    protected override void OnSelectionChanged(IndexedDataUnit unit, bool[] e) {
      // The first selection change after Attach is skipped once.
      if (prima) {
        prima = false;
        return;
      }
      // An outside selection change makes every pending edit and query void, since the rows they
      // refer to are refilled.
      Clear(true, true);
      base.OnSelectionChanged(unit, e);
      falseSelection = true;
      // The bool array is indexed by the set's int value; the table is refilled only if the shown
      // set's selection changed.
      if (e[(int)(SetType)setTool.SelectedItem]) {
        Data = Fill(unit, (SetType)setTool.SelectedItem);
      }
    }

    protected override void OnHelpRequested(HelpEventArgs hevent) {
      MessageBox.Show(@"Select Syntax
Expressions should evaluate to True or False. It resembles SQL
	SELECT: ""Column1 = 8 AND Column3 > Avg(Column7)""

Operators: AND, OR, NOT, <, >, <=, >=, <>, =, +, -, *, /, %.
Functions: Sum() Avg() Min() Max() Count() StDev() Var() 
More: 
	ISNULL(expr, Replacement)
	IIF(expr, ifTrue, ifFalse)
Characters that must be escaped with [ ] in column names
	 \r, \n, \t, ~, (, ), #, \, /, =, <, >, +, -, *, %, &, |, ^, ', "", [, ].

The Constant Row is reserved for row index. ""Row < 5"" will give the first 4 rows.
", "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    protected override void copyToolStripButton_Click(object sender,
      EventArgs e) {
      // Copies the selected rows, or all rows, as comma-and-space text without quoted headers.
      Clipboard.SetText(ToCSV(", ", false), TextDataFormat.Text);
    }

    protected override void saveToolStripButton_Click(object sender,
      EventArgs e) {
      SaveFileDialog diag = new SaveFileDialog();
      diag.CheckPathExists = true;
      diag.DefaultExt = "csv";
      diag.OverwritePrompt = true;
      diag.SupportMultiDottedExtensions = true;
      diag.Title = "Save CSV";
      diag.ValidateNames = true;
      diag.Filter = "Comma Separated Value  (csv)|*.csv|" +
        "CSV with ';' (Microsoft) (csv)|*.ms.csv|Text (txt)|*.txt|" + 
        "All files (*.*)|*.*";
      if (diag.ShowDialog() == DialogResult.OK && diag.FileName != "") {
        try {
          System.IO.StreamWriter file = System.IO.File.CreateText(diag.FileName);
          // FilterIndex counts from 1, so 2 is the ';' choice, which also quotes the header names;
          // every other choice writes comma-and-space text.
          if (diag.FilterIndex == 2) {
            file.Write(ToCSV(";", true));
          }
          else {
            file.Write(ToCSV(", ", false));
          }
          file.Flush();
          file.Close();
        }
        catch (Exception err) {
          MessageBox.Show(err.Message, "Error",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    public override Image Image {
      get { return Resources.GridView; }
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        // Detaches the handler added in the constructor before the components are disposed.
        grid.SelectionChanged -= grid_SelectionChanged;
        if (components != null) { components.Dispose(); }
      }
      base.Dispose(disposing);
    }

    private DataTable Fill(IndexedDataUnit unit, SetType set) {
      DataTable tbl = new DataTable();
      // This is the excluding row which uniquely identifies a row
      // in the whole data set
      DataColumn rowIndex = tbl.Columns.Add("Row", typeof(int));
      // Row is read-only so that cell edits in the grid cannot change a row's identity; code that
      // must write it turns this off briefly.
      rowIndex.ReadOnly = true;
      rowIndex.Caption = "row";
      // One non-null double column per column of the unit; edited values therefore arrive as
      // doubles in the pending item arrays.
      foreach (ColumnInfo info in unit.Info) {
        tbl.Columns.Add(info.Name, typeof(double)).AllowDBNull = false;
      }
      tbl.PrimaryKey = new DataColumn[] { rowIndex };
      // Setting PrimaryKey makes the key column non-nullable, so nulls are allowed again
      // afterwards for rows added in the grid, which start with a null Row.
      rowIndex.AllowDBNull = true;

      Selection sel = unit.GetSelection(set);
      // With no selection, or an empty one, the table keeps its columns and has no rows.
      if (sel != null && !sel.IsEmpty) {
        Matrix data = unit[set].Data;
        int cols = data.Columns;
        foreach (RowRange r in sel.Rows) {
          // AfterLast is exclusive: a range with Row 3 and AfterLast 6 adds rows 3, 4 and 5, each
          // with Row set to its index in the set.
          for (int i = r.Row; i < r.AfterLast; i++) {
            DataRow row = tbl.NewRow();
            row[0] = i;
            for (int j = 0; j < cols; j++) {
              row[j + 1] = data[i, j];
            }
            tbl.Rows.Add(row);
          }
        }
      }
      return tbl;
    }

    /// <summary>
    /// Creates the grid and both tool strips; toolStrip1 is placed just right of the inherited
    /// defaultToolStrip, and toolStrip2 holds the query box and the Keep, Remove and Undo buttons.
    /// </summary>
    private void InitializeComponent() {
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 =
        new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 =
        new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 =
        new System.Windows.Forms.DataGridViewCellStyle();
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof(GridView));
      this.grid = new System.Windows.Forms.DataGridView();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.toolStripDropDownButton1 =
        new System.Windows.Forms.ToolStripDropDownButton();
      this.filtersToolStripMenuItem =
        new System.Windows.Forms.ToolStripMenuItem();
      this.keepSelectedToolStripMenuItem1 =
        new System.Windows.Forms.ToolStripMenuItem();
      this.localKeep = new System.Windows.Forms.ToolStripMenuItem();
      this.globalToolStripMenuItem2 =
        new System.Windows.Forms.ToolStripMenuItem();
      this.removeSelectedToolStripMenuItem1 =
        new System.Windows.Forms.ToolStripMenuItem();
      this.localRem = new System.Windows.Forms.ToolStripMenuItem();
      this.globalToolStripMenuItem3 =
        new System.Windows.Forms.ToolStripMenuItem();
      this.purgeLocal = new System.Windows.Forms.ToolStripMenuItem();
      this.applyLocalAsGlobal = new System.Windows.Forms.ToolStripMenuItem();
      this.sortToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
      this.setTool = new System.Windows.Forms.ToolStripComboBox();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.apply = new System.Windows.Forms.ToolStripButton();
      this.reset = new System.Windows.Forms.ToolStripButton();
      this.toolStrip2 = new System.Windows.Forms.ToolStrip();
      this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
      this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
      this.select = new System.Windows.Forms.ToolStripButton();
      this.keep = new System.Windows.Forms.ToolStripButton();
      this.remove = new System.Windows.Forms.ToolStripButton();
      this.undoLast = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripContainer1.ContentPanel.SuspendLayout();
      this.toolStripContainer1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
      this.toolStrip1.SuspendLayout();
      this.toolStrip2.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStripContainer1.ContentPanel
      // 
      this.toolStripContainer1.ContentPanel.Controls.Add(this.grid);
      this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(700, 480);
      this.toolStripContainer1.Size = new System.Drawing.Size(700, 530);
      this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
      this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.toolStrip2);
      // 
      // grid
      // 
      this.grid.AutoSizeColumnsMode =
        System.Windows.Forms.DataGridViewAutoSizeColumnsMode.None;
      this.grid.AllowUserToResizeColumns = true;
      this.grid.BackgroundColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle5.Alignment =
        System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif",
        8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle5.ForeColor =
        System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle5.NullValue = null;
      dataGridViewCellStyle5.SelectionBackColor =
        System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle5.SelectionForeColor =
        System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle5.WrapMode =
        System.Windows.Forms.DataGridViewTriState.True;
      this.grid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
      dataGridViewCellStyle6.Alignment =
        System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif",
        8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.ControlText;
      dataGridViewCellStyle6.NullValue = null;
      dataGridViewCellStyle6.SelectionBackColor =
        System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle6.SelectionForeColor =
        System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle6.WrapMode =
        System.Windows.Forms.DataGridViewTriState.False;
      this.grid.DefaultCellStyle = dataGridViewCellStyle6;
      this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.grid.Location = new System.Drawing.Point(0, 0);
      this.grid.Name = "grid";
      this.grid.ReadOnly = false;
      dataGridViewCellStyle7.Alignment =
        System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
      dataGridViewCellStyle7.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle7.Font = new System.Drawing.Font("Microsoft Sans Serif",
        8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle7.ForeColor =
        System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle7.Format = "N0";
      dataGridViewCellStyle7.NullValue = null;
      dataGridViewCellStyle7.SelectionBackColor =
        System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle7.SelectionForeColor =
        System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle7.WrapMode =
        System.Windows.Forms.DataGridViewTriState.True;
      this.grid.RowHeadersDefaultCellStyle = dataGridViewCellStyle7;
      this.grid.RowTemplate.Resizable =
        System.Windows.Forms.DataGridViewTriState.True;
      this.grid.SelectionMode =
        System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.grid.Size = new System.Drawing.Size(700, 480);
      this.grid.TabIndex = 0;
      this.grid.Text = "Grid";
      this.grid.ColumnWidthChanged +=
        new System.Windows.Forms.DataGridViewColumnEventHandler(this.grid_ColumnWidthChanged);
      // 
      // toolStrip1
      // 
      this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
      System.Windows.Forms.ToolStripItemCollection items =
        this.toolStrip1.Items;
      items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButton1,
            this.toolStripLabel1,
            this.setTool,
            this.toolStripSeparator2,
            this.apply,
            this.reset});
      this.toolStrip1.Location = new System.Drawing.Point(this.defaultToolStrip.Right, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(287, 25);
      this.toolStrip1.TabIndex = 2;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // toolStripDropDownButton1
      // 
      this.toolStripDropDownButton1.DisplayStyle =
        System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      System.Windows.Forms.ToolStripItemCollection dropDownItems =
        this.toolStripDropDownButton1.DropDownItems;
      dropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filtersToolStripMenuItem,
            this.sortToolStripMenuItem});
      this.toolStripDropDownButton1.Image =
        ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
      this.toolStripDropDownButton1.ImageTransparentColor =
        System.Drawing.Color.Magenta;
      this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
      this.toolStripDropDownButton1.ShowDropDownArrow = false;
      this.toolStripDropDownButton1.Size = new System.Drawing.Size(48, 22);
      this.toolStripDropDownButton1.Text = "Options";
      // 
      // filtersToolStripMenuItem
      // 
      System.Windows.Forms.ToolStripItemCollection dropDownItems1 =
        this.filtersToolStripMenuItem.DropDownItems;
      dropDownItems1.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.keepSelectedToolStripMenuItem1,
            this.removeSelectedToolStripMenuItem1,
            this.purgeLocal,
            this.applyLocalAsGlobal});
      this.filtersToolStripMenuItem.Name = "filtersToolStripMenuItem";
      this.filtersToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
      this.filtersToolStripMenuItem.Text = "Filters";
      // 
      // keepSelectedToolStripMenuItem1
      // 
      this.keepSelectedToolStripMenuItem1.Name =
        "keepSelectedToolStripMenuItem1";
      this.keepSelectedToolStripMenuItem1.Size = new System.Drawing.Size(185, 22);
      this.keepSelectedToolStripMenuItem1.Text = "Keep Selected";
      this.keepSelectedToolStripMenuItem1.Click +=
        new System.EventHandler(this.KeepGlobal_Click);
      // 
      // removeSelectedToolStripMenuItem1
      // 
      this.removeSelectedToolStripMenuItem1.Name =
        "removeSelectedToolStripMenuItem1";
      this.removeSelectedToolStripMenuItem1.Size = new System.Drawing.Size(185, 22);
      this.removeSelectedToolStripMenuItem1.Text = "Remove Selected";
      this.removeSelectedToolStripMenuItem1.Click +=
        new System.EventHandler(this.RemoveGlobal_Click);
      // 
      // purgeLocal
      // 
      this.purgeLocal.Name = "purgeLocal";
      this.purgeLocal.Size = new System.Drawing.Size(185, 22);
      this.purgeLocal.Text = "Purge Local";
      this.purgeLocal.Click +=
        new System.EventHandler(this.purgeLocalToolStripMenuItem1_Click);
      // 
      // applyLocalAsGlobal
      // 
      this.applyLocalAsGlobal.Name = "applyLocalAsGlobal";
      this.applyLocalAsGlobal.Size = new System.Drawing.Size(185, 22);
      this.applyLocalAsGlobal.Text = "Apply Local as Global";
      this.applyLocalAsGlobal.Click +=
        new System.EventHandler(this.applyLocalAsGlobalToolStripMenuItem_Click);
      // 
      // sortToolStripMenuItem
      // 
      this.sortToolStripMenuItem.Name = "sortToolStripMenuItem";
      this.sortToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
      this.sortToolStripMenuItem.Text = "Sort";
      this.sortToolStripMenuItem.Click +=
        new System.EventHandler(this.sortToolStripMenuItem_Click);
      // 
      // toolStripLabel1
      // 
      this.toolStripLabel1.Name = "toolStripLabel1";
      this.toolStripLabel1.Size = new System.Drawing.Size(23, 22);
      this.toolStripLabel1.Text = "Set";
      // 
      // setTool
      // 
      this.setTool.DropDownStyle =
        System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.setTool.Name = "setTool";
      this.setTool.Size = new System.Drawing.Size(121, 25);
      this.setTool.SelectedIndexChanged +=
        new System.EventHandler(this.setTool_SelectedIndexChanged);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
      // 
      // apply
      // 
      this.apply.DisplayStyle =
        System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.apply.Image = ((System.Drawing.Image)(resources.GetObject("update.Image")));
      this.apply.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.apply.Name = "Apply";
      this.apply.Size = new System.Drawing.Size(46, 22);
      this.apply.Text = "Apply";
      this.apply.Click += new System.EventHandler(this.apply_Click);
      // 
      // reset
      // 
      this.reset.DisplayStyle =
        System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.reset.Image = ((System.Drawing.Image)(resources.GetObject("update.Image")));
      this.reset.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.reset.Name = "Reset";
      this.reset.Size = new System.Drawing.Size(46, 22);
      this.reset.Text = "Reset";
      this.reset.Click += new System.EventHandler(this.reset_Click);
      // 
      // toolStrip2
      // 
      this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
      System.Windows.Forms.ToolStripItemCollection items1 =
        this.toolStrip2.Items;
      items1.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.toolStripTextBox1,
            this.select,
            this.toolStripSeparator3,
            this.keep,
            this.remove,
            this.toolStripSeparator4,
            this.undoLast});
      this.toolStrip2.Location = new System.Drawing.Point(0, 0);
      this.toolStrip2.Name = "toolStrip2";
      this.toolStrip2.Size = new System.Drawing.Size(412, 25);
      this.toolStrip2.TabIndex = 1;
      this.toolStrip2.Text = "toolStrip2";
      // 
      // toolStripLabel2
      // 
      this.toolStripLabel2.Name = "toolStripLabel2";
      this.toolStripLabel2.Size = new System.Drawing.Size(36, 22);
      this.toolStripLabel2.Text = "Select";
      // 
      // toolStripTextBox1
      // 
      this.toolStripTextBox1.Name = "toolStripTextBox1";
      this.toolStripTextBox1.Size = new System.Drawing.Size(250, 25);
      this.toolStripTextBox1.TextBox.MinimumSize = new System.Drawing.Size(250, 0);
      this.toolStripTextBox1.TextChanged +=
        new System.EventHandler(this.toolStripTextBox1_TextChanged);
      // 
      // select
      // 
      this.select.AutoToolTip = false;
      this.select.DisplayStyle =
        System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.select.Font = new System.Drawing.Font("Tahoma", 9.75F,
        System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.select.ForeColor = System.Drawing.Color.Black;
      this.select.Image = ((System.Drawing.Image)(resources.GetObject("select.Image")));
      this.select.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.select.Name = "select";
      this.select.Size = new System.Drawing.Size(23, 22);
      this.select.Text = "!";
      this.select.ToolTipText = "Run Query";
      this.select.Click += new System.EventHandler(this.select_Click);
      // 
      // keep
      // 
      this.keep.AutoToolTip = false;
      this.keep.DisplayStyle =
        System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.keep.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(1)))),
        ((int)(((byte)(67)))), ((int)(((byte)(7)))));
      this.keep.Image = ((System.Drawing.Image)(resources.GetObject("keep.Image")));
      this.keep.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.keep.Name = "keep";
      this.keep.Size = new System.Drawing.Size(35, 22);
      this.keep.Text = "Keep";
      this.keep.ToolTipText = "Extract rows that match the expresion.";
      this.keep.Click += new System.EventHandler(this.keep_Click);
      // 
      // remove
      // 
      this.remove.AutoToolTip = false;
      this.remove.DisplayStyle =
        System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.remove.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(57)))),
        ((int)(((byte)(11)))), ((int)(((byte)(12)))));
      this.remove.Image = ((System.Drawing.Image)(resources.GetObject("remove.Image")));
      this.remove.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.remove.Name = "remove";
      this.remove.Size = new System.Drawing.Size(50, 22);
      this.remove.Text = "Remove";
      this.remove.ToolTipText = "Remove rows that match the expresion.";
      this.remove.Click += new System.EventHandler(this.remove_Click);
      // 
      // undoLast
      // 
      this.undoLast.AutoToolTip = false;
      this.undoLast.DisplayStyle =
        System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.undoLast.Image = Resources.undo;
      this.undoLast.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.undoLast.Name = "remove";
      this.undoLast.Size = new System.Drawing.Size(23, 22);
      this.undoLast.Text = "Undo";
      this.undoLast.ToolTipText = "Undo last select";
      this.undoLast.Click += new System.EventHandler(this.undoLast_Click);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
      // 
      // GridView
      // 
      this.Name = "GridView";
      this.Size = new System.Drawing.Size(700, 530);
      this.toolStripContainer1.ContentPanel.ResumeLayout(false);
      this.toolStripContainer1.ResumeLayout(false);
      this.toolStripContainer1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.toolStrip2.ResumeLayout(false);
      this.toolStrip2.PerformLayout();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Undoes a Keep or Remove query by rebuilding the set from IncommingData and replaying the
    /// pending row edits on it.
    /// </summary>
    private void undoLast_Click(object sender, EventArgs e) {
      queer = null;
      DataTable tbl = Fill(IncommingData, (SetType)setTool.SelectedItem);
      DataColumn rowIndex = tbl.PrimaryKey[0];
      // Row must be writable because the stored item arrays include the Row value.
      rowIndex.ReadOnly = false;
      if (modRows.Count > 0) {
        foreach (KeyValuePair<int, object[]> mRow in modRows) {
          // Edits are replayed before Data = tbl, while tbl has no handlers attached, so the
          // replay adds nothing new to the pending collections.
          tbl.Rows.Find(mRow.Key).ItemArray = mRow.Value;
        }
      }
      // New rows are appended after the original rows, so their grid rows start at this count.
      int rowCount = tbl.Rows.Count;
      if (newRows.Count > 0) {
        foreach (KeyValuePair<int, object[]> nRow in newRows) {
          DataRow row = tbl.NewRow();
          row.ItemArray = nRow.Value;
          tbl.Rows.Add(row);
        }
      }
      rowIndex.ReadOnly = true;
      Data = tbl;
      DataGridViewRowCollection dgvrc = grid.Rows;
      if (newRows.Count > 0) {
        for (int i = 0; i < newRows.Count; i++) {
          // Assumes grid rows follow table order: with 50 original rows, the second new row is
          // painted at grid index 51.
          PaintNewRow(dgvrc[rowCount + i]);
        }
      }
      if (modRows.Count > 0) {
        foreach (KeyValuePair<int, object[]> mRow in modRows) {
          PaintModRow(dgvrc[tbl.Rows.IndexOf(tbl.Rows.Find(mRow.Key))]);
        }
      }
      // Rows are looked up by their Row value and collected before any removal.
      DataRow[] newR = new DataRow[deadRows.Count];
      for (int i = 0; i < newR.Length; i++) {
        newR[i] = tbl.Rows.Find(deadRows[i]);
      }
      // Rows.Remove raises RowDeleting, and the handler would add each index to deadRows a second
      // time.
      tbl.RowDeleting -= table_RowDeleting;
      foreach (DataRow row in newR) {
        tbl.Rows.Remove(row);
      }
      tbl.RowDeleting += table_RowDeleting;
      undoLast.Enabled = false;

      // Apply and Reset stay enabled while any replayed edit is still pending.
      if (newRows.Count == 0 && modRows.Count == 0 && deadRows.Count == 0) {
        apply.Enabled = false;
        reset.Enabled = false;
      }
    }

    /// <summary>
    /// Turns pending work into filters in a fixed order: dropped rows, then added rows, then
    /// modified rows, each scoped to the set shown; a query only becomes a filter when none of
    /// these were pending.
    /// </summary>
    private void apply_Click(object sender, EventArgs e) {
      bool haveSmth = false;
      if (deadRows.Count > 0) {
        haveSmth = true;
        DropRowFilter dropFilter = new DropRowFilter(this);
        dropFilter[(SetType)setTool.SelectedItem] = deadRows.ToArray();
        DataUnit.AddFilter(dropFilter);
        deadRows.Clear();
      }
      if (newRows.Count > 0) {
        haveSmth = true;
        AddRowFilter addFilter = new AddRowFilter(this);
        // One matrix row per new row, in ascending key order, without the Row column: two new rows
        // over three data columns give a 2 by 3 matrix.
        Matrix newRow = new Matrix(newRows.Count, Data.Columns.Count - 1);
        int i = -1;
        foreach (object[] row in newRows.Values) {
          i++;
          for (int f = 0; f < newRow.Columns; f++) {
            // The cast holds because all data columns are non-null double columns.
            newRow[i, f] = (double)row[f + 1];
          }
        }
        addFilter[(SetType)setTool.SelectedItem] = newRow;
        DataUnit.AddFilter(addFilter);
        newRows.Clear();
      }
      if (modRows.Count > 0) {
        haveSmth = true;
        ModRowFilter modFilter = new ModRowFilter(this);
        int max = Data.Columns.Count - 1;
        SortedList<int, Matrix> modify = new SortedList<int, Matrix>();
        // Each changed row becomes a one-row matrix of its data values, keyed by its original
        // index.
        foreach (KeyValuePair<int, object[]> row in modRows) {
          double[] olRow = new double[max];
          Array.Copy(row.Value, 1, olRow, 0, max);
          modify[row.Key] = new Matrix(olRow);
        }
        modFilter[(SetType)setTool.SelectedItem] = modify;
        DataUnit.AddFilter(modFilter);
        modRows.Clear();
      }

      if (queer != null && !haveSmth) {
        SelectFilterGUI select = new SelectFilterGUI();
        select.Select = queer[0];
        select.Sort = queer[1];
        // A Testing set leaves both Training and Validation false.
        select.Training = (SetType)setTool.SelectedItem == SetType.Training;
        select.Validation =
          (SetType)setTool.SelectedItem == SetType.Validation;
        select.Mode =
          queer[2] == "keep" ? SelectFilter.OpMode.Keep : 
            SelectFilter.OpMode.Remove;
        DataUnit.AddFilter(select);
      }
      queer = null;
      apply.Enabled = false;
      reset.Enabled = false;
      undoLast.Enabled = false;
      // After the filters are added they are deployed on the incoming data in one step.
      IncommingData.FlattenAndDeployFilters();
    }

    private void reset_Click(object sender, EventArgs e) {
      Clear(true, true);
      Data = Fill(IncommingData, (SetType)setTool.SelectedItem);
    }

    /// <summary>
    /// indexed drops the pending row edits and select drops the query; Apply and Reset are disabled
    /// only when neither kind remains, so Clear(false, true) with a deleted row still pending
    /// leaves them on.
    /// </summary>
    public void Clear(bool indexed, bool select) {
      if (indexed) {
        newRows.Clear();
        deadRows.Clear();
        modRows.Clear();
      }
      if (select) {
        queer = null;
        undoLast.Enabled = false;
      }
      if (queer == null && newRows.Count == 0 && deadRows.Count == 0 &&
        modRows.Count == 0) {
        apply.Enabled = false;
        reset.Enabled = false;
      }
    }

    /// <summary>
    /// Selects the grid rows that match the filter part of the query, which in turn sends that
    /// selection to the unit through grid_SelectionChanged; the sort part has no effect here.
    /// </summary>
    private void select_Click(object sender, EventArgs e) {
      try {
        string qry, sort;
        if (SplitQry(out qry, out sort)) { return; }
        DataRow[] selection = table.Select(qry, sort);
        grid.SuspendLayout();
        grid.ClearSelection();
        // Grid column index of Row, read from the first grid row, which exists at least as the
        // add-row placeholder.
        int rindex = grid.Rows[0].Cells["Row"].ColumnIndex;
        int max = grid.Rows.Count;
        // Scanning stops once every match is marked, and before the last grid row, the placeholder
        // whose Row cell has no value to cast.
        for (int found = selection.Length, i = 0; (found > 0 && i < max - 1); i++) {
          if (Contains(selection, (int)grid[rindex, i].Value)) {
            grid.Rows[i].Selected = true;
            found--;
          }
        }
        grid.ResumeLayout(true);
      }
      catch (Exception error) {
        MessageBox.Show(error.Message, "Error", MessageBoxButtons.OK,
          MessageBoxIcon.Error);
      }
    }

    private void toolStripTextBox1_TextChanged(object sender, EventArgs e) {
    }

    protected override void printToolStripButton_Click(object sender,
      EventArgs e) {
    }

    private void setTool_SelectedIndexChanged(object sender, EventArgs e) {
      // Switching sets discards all pending edits and the query before the new set is loaded.
      Clear(true, true);
      Data = Fill(IncommingData, (SetType)setTool.SelectedItem);
    }

    private void KeepLocal_Click(object sender, EventArgs e) {
      keepSelected();
      applyLocaly();
    }

    /// <summary>
    /// Any exception from these steps is caught and dropped without a message.
    /// </summary>
    private void KeepGlobal_Click(object sender, EventArgs e) {
      try {
        keepSelected();
        applyLocaly();
        IncommingData.FlattenAndDeployFilters();
      }
      catch { }
    }

    private void RemoveLocal_Click(object sender, EventArgs e) {
      removeSelected();
      applyLocaly();
    }

    private void RemoveGlobal_Click(object sender, EventArgs e) {
      try {
        removeSelected();
        applyLocaly();
        IncommingData.FlattenAndDeployFilters();
      }
      catch { }
    }

    private void purgeLocalToolStripMenuItem1_Click(object sender,
      EventArgs e) {
      IList<UnitFilter> filters = IncommingData.Filters;
      bool allOwn = true;
      int max, cIndex;
      // Walks the filter list from its end toward its start.
      cIndex = max = filters.Count;
      while (--cIndex >= 0) {
        // Each filter created by this grid sets allOwn to whether it sits right below the previous
        // such filter found, the first one being compared with the list end; the value left is the
        // one from the lowest-indexed such filter. If only the last two of three filters are this
        // grid's, index 2 gives 3 == 3 and index 1 gives 2 == 2, so allOwn stays true.
        if (filters[cIndex] is VisualizerFilter &&
          ((VisualizerFilter)(UnitFilter)filters[cIndex]).Creator == this) {
          allOwn = max == (max = cIndex) + 1;
        }
      }
      if (!allOwn) {
        DialogResult result = MessageBox.Show(
          "There are local filters not only from this grid. Continue?",
          "Purge Local Filters?", MessageBoxButtons.YesNo,
          MessageBoxIcon.Question);
        if (result != DialogResult.Yes) {
          return;
        }
      }

      // Clears every filter in the list, not only this grid's, then recalculates.
      IncommingData.Filters.Clear();
      IncommingData.ReCalc(false);
    }

    private void applyLocalAsGlobalToolStripMenuItem_Click(object sender,
      EventArgs e) {
      if (IncommingData.Filters.Count > 0) {
        IncommingData.FlattenAndDeployFilters();
      }
    }

    private void sortToolStripMenuItem_Click(object sender, EventArgs e) {
    }

    private void keep_Click(object sender, EventArgs e) {
      filter(true);
    }

    private void remove_Click(object sender, EventArgs e) {
      filter(false);
    }

    private void removeSelected() {
      queer = null;
      deadRows.Clear();
      modRows.Clear();
      // Builds deadRows from the selection alone: earlier deletions, modifications and the query
      // are dropped, so apply_Click adds only a drop filter.
      DataGridViewSelectedRowCollection selection = grid.SelectedRows;
      int iIndex = Data.PrimaryKey[0].Ordinal;
      foreach (DataGridViewRow row in selection) {
        if (row.DataBoundItem != null) {
          int indexValue = (int)((DataRowView)row.DataBoundItem).Row[iIndex];
          // Pending new rows are not in the unit, so they are left out, and newRows is cleared
          // only after the loop, which needs it for this check.
          if (!newRows.ContainsKey(indexValue)) {
            deadRows.Add(indexValue);
          }
        }
      }
      newRows.Clear();
      apply_Click(null, null);
    }

    private void keepSelected() {
      DataGridViewSelectedRowCollection selection = grid.SelectedRows;
      List<int> realRowSelected = new List<int>(selection.Count);
      // Shadows the field; the field is read through this.newRows below.
      SortedList<int, object[]> newRows =
        new SortedList<int, object[]>();
      SortedList<int, object[]> changedRows =
        new SortedList<int, object[]>();
      object[] o;
      int iIndex = Data.PrimaryKey[0].Ordinal;
      // Splits the selection into pending new rows, pending changed rows and untouched original
      // rows, each handled by its own filter.
      foreach (DataGridViewRow row in selection) {
        if (row.DataBoundItem != null) {
          int indexValue = (int)((DataRowView)row.DataBoundItem).Row[iIndex];
          if (this.newRows.TryGetValue(indexValue, out o)) {
            newRows[indexValue] = o;
          }
          else if (modRows.TryGetValue(indexValue, out o)) {
            changedRows[indexValue] = o;
          }
          else {
            realRowSelected.Add(indexValue);
          }
        }
      }

      if (newRows.Count > 0) {
        AddRowFilter newFilter = new AddRowFilter(this);
        Matrix nRow = new Matrix(newRows.Count, Data.Columns.Count - 1);
        int i = -1;
        foreach (object[] row in newRows.Values) {
          i++;
          for (int f = 0; f < nRow.Columns; f++) {
            nRow[i, f] = (double)row[f + 1];
          }
        }
        newFilter[(SetType)setTool.SelectedItem] = nRow;
        DataUnit.AddFilter(newFilter);
        newRows = null;
      }

      if (changedRows.Count > 0) {
        ModRowFilter modFilter = new ModRowFilter(this);
        int max = Data.Columns.Count - 1;
        SortedList<int, Matrix> modify = new SortedList<int, Matrix>();
        foreach (KeyValuePair<int, object[]> row in changedRows) {
          double[] v = new double[max];
          Array.Copy(row.Value, 1, v, 0, max);
          modify[row.Key] = new Matrix(v);
        }
        modFilter[(SetType)setTool.SelectedItem] = modify;
        DataUnit.AddFilter(modFilter);
        changedRows = null;
      }

      // Original rows are kept by index, through one KeepRowFilter for the shown set.
      if (realRowSelected.Count > 0) {
        KeepRowFilter filter = new KeepRowFilter(this);
        filter[(SetType)setTool.SelectedItem] = realRowSelected.ToArray();
        DataUnit.AddFilter(filter);
      }
      // All pending work is then cleared, so edits to rows that were not selected are discarded.
      this.newRows.Clear();
      this.modRows.Clear();
      this.deadRows.Clear();
      queer = null;
      apply.Enabled = false;
      reset.Enabled = false;
    }

    private void applyLocaly() {
    }

    private void filter(bool keep) {
      string qry, sort;
      if (SplitQry(out qry, out sort)) { return; }
      
      // A query result cannot hold index-based edits, so pending ones must first be applied or
      // discarded.
      bool stack = 
        newRows.Count > 0 || deadRows.Count > 0 || modRows.Count > 0;
      if (stack) {
        DialogResult res = MessageBox.Show(
          "You have made index based modifications. They can be applied or" +
          " discarded.\r\nDo you whish to apply them?",
          "Apply modifications?", 
          MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (res == DialogResult.Cancel) { return; }
        if (res == DialogResult.No) {
          Clear(true, true);
          Data = Fill(IncommingData, (SetType)setTool.SelectedItem);
        }
        else {
          apply_Click(null, null);
        }
      }
      try {
        // Remove selects the complement of the query: "x > 3" becomes "NOT (x > 3)".
        DataRow[] selection = table.Select(
          keep ? qry :
          qry == "" ? "NOT" : "NOT (" + qry + ")",
          sort);

        // Clone copies the schema and key, and nulls in Row are allowed again, as in Fill, so rows
        // added in the grid can start with a null Row.
        DataTable newTable = Data.Clone();
        newTable.PrimaryKey[0].AllowDBNull = true;
        foreach (DataRow row in selection) {
          newTable.Rows.Add(row.ItemArray);
        }
        // The query is only recorded here; it reaches the unit when Apply is pressed, and Undo
        // restores the full set.
        queer = new string[3] { qry, sort, keep ? "keep" : null };
        apply.Enabled = true;
        reset.Enabled = true;
        undoLast.Enabled = true;
        Data = newTable;
      }
      catch (Exception err) {
        MessageBox.Show("Selection failed\r\n\r\n" + err.Message, "Error",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private bool Contains(DataRow[] rows, int value) {
      // Linear scan over the matched rows by their Row value.
      if (rows.Length == 0) { return false; }
      int index = Data.PrimaryKey[0].Ordinal;
      foreach (DataRow row in rows) {
        if ((int)row[index] == value) { return true; }
      }
      return false;
    }

    /// <summary>
    /// Returns true when the query must not run; "Column1 &gt; 2 | Column1 DESC" gives the filter
    /// "Column1 &gt; 2" and the sort "Column1 DESC".
    /// </summary>
    private bool SplitQry(out string qry, out string sort) {
      string[] strs = toolStripTextBox1.Text.Split('|');
      qry = strs[0].Trim();
      sort = strs.Length < 2 ? "" : strs[1].Trim();
      switch (strs.Length) {
        case 1:
          // An empty box makes the text a prompt and stops the query; with two parts, only an
          // empty filter and an empty sort together stop it.
          if (qry == "") {
            toolStripTextBox1.Text = "Write somthing here first.";
            return true;
          }
          break;
        case 2:
          if (qry == "" && sort == "") {
            toolStripTextBox1.Text = "Write somthing here first.";
            return true;
          }
          break;
        default:
          MessageBox.Show(@"Too many arguments.

You may use at most 2 arguments.
Syntax: FilterString [| SortString]
Separate Arguments with |", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return true;
      }
      return false;
    }

    /// <summary>
    /// ConfigManager supplies the limits, with 1000 and 120000 given alongside the names.
    /// </summary>
    public bool Accept(DataUnit d) {
      if (d.Channels > ConfigManager.GetParam(
        "GridView_MaxFeatures", 1000)) { 
        return false;
      }
      int[] size = d.Size;
      // Sums the three entries of d.Size: 80000 + 20000 + 30000 = 130000 is refused against a
      // limit of 120000.
      int samples = size[0] + size[1] + size[2];
      if (samples > ConfigManager.GetParam("GridView_MaxSamples", 120000)) { 
        return false; 
      }
      return true;
    }
  }
}
