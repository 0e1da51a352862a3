/*
 * Stands in for SourceGrid2 / SourceLibrary, which no registry serves. The grid control: a table of
 * cells drawn at their columns' widths and rows' heights, with fixed header rows and columns that
 * stay in place, its own scroll bars, stretching columns, rows as high as their content, clicks on
 * links and check boxes, in-place text editing on double click, cell tool tips and HTML export.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2.Cells;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

namespace SourceGrid2 {

  public class Grid: Control {
    // Narrowest width a stretching column is given.
    private const int MinStretchWidth = 40;
    // Rows scrolled by one notch of the mouse wheel.
    private const int WheelRows = 3;
    private static readonly Bitmap measureBitmap = new Bitmap(1, 1);

    private readonly List<CellBase[]> cells = new List<CellBase[]>();
    private readonly VScrollBar vbar = new VScrollBar();
    private readonly HScrollBar hbar = new HScrollBar();
    private readonly EditBox editor = new EditBox();
    private readonly ToolTip toolTip = new ToolTip();
    private bool showV, showH;
    private int fixedRows, fixedColumns;
    // The cell being edited in place and where it stands; null when no editor is open.
    private Cells.Real.Cell editCell;
    private int editRow, editCol;
    // The cell whose tool tip is set.
    private CellBase tipCell;

    public Grid() {
      SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
        ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
        ControlStyles.Selectable, true);
      BackColor = SystemColors.Window;
      Columns = new ColumnInfoCollection();
      Rows = new RowInfoCollection(this);
      vbar.Visible = false;
      hbar.Visible = false;
      editor.Visible = false;
      vbar.ValueChanged += Scrolled;
      hbar.ValueChanged += Scrolled;
      editor.KeyDown += EditorKeyDown;
      editor.LostFocus += delegate { EndEdit(true); };
      Controls.Add(vbar);
      Controls.Add(hbar);
      Controls.Add(editor);
    }

    public ColumnInfoCollection Columns { get; private set; }
    public RowInfoCollection Rows { get; private set; }

    // Columns leave the grid from the right and come in empty.
    public int ColumnsCount {
      get { return Columns.Count; }
      set {
        Columns.Resize(value);
        for(int r = 0; r < cells.Count; r++) {
          CellBase[] row = cells[r];
          for(int c = value; c < row.Length; c++) {
            Detach(row[c]);
          }
          Array.Resize(ref row, value);
          cells[r] = row;
        }
        LayoutGrid(false);
      }
    }

    // Rows leave the grid from the bottom and come in empty.
    public int RowsCount {
      get { return cells.Count; }
      set {
        while(cells.Count > value) {
          foreach(CellBase cell in cells[cells.Count - 1]) {
            Detach(cell);
          }
          cells.RemoveAt(cells.Count - 1);
        }
        while(cells.Count < value) {
          cells.Add(new CellBase[ColumnsCount]);
        }
        Rows.Resize(value);
        LayoutGrid(false);
      }
    }

    /// <summary>
    /// The cell at a place; setting one makes this grid its Grid, and the one it replaces loses
    /// its grid.
    /// </summary>
    public CellBase this[int row, int col] {
      get { return cells[row][col]; }
      set {
        Detach(cells[row][col]);
        cells[row][col] = value;
        if(value != null) {
          value.Grid = this;
        }
        Invalidate();
      }
    }

    // Rows at the top that stay in place when the grid scrolls, drawn as headers.
    public int FixedRows {
      get { return fixedRows; }
      set { fixedRows = value; LayoutGrid(false); }
    }

    // Columns at the left that stay in place when the grid scrolls horizontally.
    public int FixedColumns {
      get { return fixedColumns; }
      set { fixedColumns = value; LayoutGrid(false); }
    }

    // When set, stretching columns fill the width again whenever the grid is resized.
    public bool AutoStretchColumnsToFitWidth { get; set; }

    // Kept only; the grid does not sort.
    public bool CustomSort { get; set; }

    // Makes the rows set to EnableAutoSize as high as their content.
    public new void AutoSize() {
      AutoSizeRows(true);
    }

    // Gives the EnableStretch columns, in equal parts, the width the other columns leave.
    public void StretchColumnsToFitWidth() {
      LayoutGrid(true);
    }

    public void ExportHTML(HTMLExport export) {
      export.Export(this);
    }

    /// <summary>
    /// What a single click on a cell does: a Link calls OnClick, a CheckBox flips its Value and
    /// calls OnValueChanged; other cells do nothing.
    /// </summary>
    public void ClickCell(int row, int col) {
      CellBase cell = this[row, col];
      if(cell != null) {
        cell.Click(new PositionEventArgs(new Position(row, col), cell));
        Invalidate();
      }
    }

    /// <summary>
    /// What ending an in-place edit with Enter does: converts the text through the cell's data
    /// model, sets Value and calls OnEditEnded. Returns false, leaving the value as it was, when the
    /// cell is read-only or the text does not convert.
    /// </summary>
    public bool EditCell(int row, int col, string text) {
      Cells.Real.Cell cell = this[row, col] as Cells.Real.Cell;
      object value;
      if(cell == null || cell.DataModel == null || !cell.DataModel.TryStringToValue(text, out value)) {
        return false;
      }
      cell.Value = value;
      cell.OnEditEnded(new PositionCancelEventArgs(new Position(row, col), cell));
      // OnEditEnded may have rebuilt the grid, so the row is sized only if the cell is still there.
      if(row < RowsCount && col < ColumnsCount && cells[row][col] == cell &&
        Rows[row].AutoSizeMode == AutoSizeMode.EnableAutoSize) {
        using(Graphics g = Graphics.FromImage(measureBitmap)) {
          SizeRow(g, row);
        }
        LayoutGrid(false);
      }
      return true;
    }

    internal void AutoSizeRows(bool useAutoSizeMode) {
      SizeRows(useAutoSizeMode);
      LayoutGrid(false);
    }

    protected override void Dispose(bool disposing) {
      if(disposing) {
        toolTip.Dispose();
      }
      base.Dispose(disposing);
    }

    private static void Detach(CellBase cell) {
      if(cell != null) {
        cell.Grid = null;
      }
    }

    private int ScrollX => showH ? hbar.Value : 0;

    private int ScrollY => showV ? vbar.Value : 0;

    private int ViewWidth =>
      ClientSize.Width - (showV ? SystemInformation.VerticalScrollBarWidth : 0);

    private int ViewHeight =>
      ClientSize.Height - (showH ? SystemInformation.HorizontalScrollBarHeight : 0);

    private int ColumnsWidth(int from, int to) {
      int w = 0;
      for(int c = from; c < Math.Min(to, ColumnsCount); c++) {
        w += Columns[c].Width;
      }
      return w;
    }

    private int RowsHeight(int from, int to) {
      int h = 0;
      for(int r = from; r < Math.Min(to, RowsCount); r++) {
        h += Rows[r].Height;
      }
      return h;
    }

    private void SizeRows(bool onlyAutoSize) {
      using(Graphics g = Graphics.FromImage(measureBitmap)) {
        for(int r = 0; r < RowsCount; r++) {
          if(!onlyAutoSize || Rows[r].AutoSizeMode == AutoSizeMode.EnableAutoSize) {
            SizeRow(g, r);
          }
        }
      }
    }

    // Makes a row as high as its highest cell at the cell's column width, and at least one line.
    private void SizeRow(Graphics g, int r) {
      int h = Font.Height + 2 * Common.Padding;
      for(int c = 0; c < ColumnsCount; c++) {
        if(cells[r][c] != null) {
          h = Math.Max(h, cells[r][c].MeasureHeight(g, Font, Columns[c].Width));
        }
      }
      Rows[r].Height = h;
    }

    // Sets the stretching columns' widths for a view width; true when a width changed.
    private bool Stretch(int width) {
      int count = 0;
      int rest = width;
      for(int c = 0; c < ColumnsCount; c++) {
        if(Columns[c].AutoSizeMode == AutoSizeMode.EnableStretch) {
          count++;
        } else {
          rest -= Columns[c].Width;
        }
      }
      bool changed = false;
      for(int c = 0; c < ColumnsCount && count > 0; c++) {
        int w = Math.Max(MinStretchWidth, rest / count);
        if(Columns[c].AutoSizeMode == AutoSizeMode.EnableStretch && Columns[c].Width != w) {
          Columns[c].Width = w;
          changed = true;
        }
      }
      return changed;
    }

    /// <summary>
    /// Stretches the columns (when asked or AutoStretchColumnsToFitWidth is set), sizing the
    /// auto-size rows again when a width changed, decides which scroll bars are needed and places
    /// them. A shown scroll bar narrows the view, so this is settled in a few passes.
    /// </summary>
    private void LayoutGrid(bool stretch) {
      stretch |= AutoStretchColumnsToFitWidth;
      for(int pass = 0; pass < 3; pass++) {
        if(stretch && Stretch(ViewWidth)) {
          SizeRows(true);
        }
        bool h = ColumnsWidth(0, ColumnsCount) > ViewWidth;
        bool v = RowsHeight(0, RowsCount) >
          ClientSize.Height - (h ? SystemInformation.HorizontalScrollBarHeight : 0);
        bool settled = h == showH && v == showV;
        showH = h;
        showV = v;
        if(settled) {
          break;
        }
      }
      int fixedW = ColumnsWidth(0, fixedColumns);
      int fixedH = RowsHeight(0, fixedRows);
      PlaceBar(vbar, showV,
        new Rectangle(ViewWidth, 0, SystemInformation.VerticalScrollBarWidth, ViewHeight),
        RowsHeight(fixedRows, RowsCount), ViewHeight - fixedH);
      PlaceBar(hbar, showH,
        new Rectangle(0, ViewHeight, ViewWidth, SystemInformation.HorizontalScrollBarHeight),
        ColumnsWidth(fixedColumns, ColumnsCount), ViewWidth - fixedW);
      Invalidate();
    }

    // Shows or hides a scroll bar over content pixels of which page fit in the view.
    private static void PlaceBar(ScrollBar bar, bool show, Rectangle bounds, int content, int page) {
      page = Math.Max(1, page);
      // The value is set only when it has to change, since a change ends an open edit.
      int value = Math.Max(0, Math.Min(bar.Value, content - page));
      if(bar.Value > value) {
        bar.Value = value;
      }
      if(show) {
        bar.Bounds = bounds;
        bar.Maximum = Math.Max(0, content - 1);
        bar.LargeChange = page;
        bar.SmallChange = 20;
      }
      bar.Visible = show;
    }

    private void Scrolled(object sender, EventArgs e) {
      EndEdit(true);
      Invalidate();
    }

    // The cell's place on the screen, with the scrolled rows and columns moved by the scroll bars.
    private Rectangle CellRectangle(int row, int col) {
      int x = ColumnsWidth(0, col) - (col >= fixedColumns ? ScrollX : 0);
      int y = RowsHeight(0, row) - (row >= fixedRows ? ScrollY : 0);
      return new Rectangle(x, y, Columns[col].Width, Rows[row].Height);
    }

    /// <summary>
    /// The row or column at a point: in the fixed part when the point is there, else among the
    /// scrolled ones. -1 when there is none.
    /// </summary>
    private static int Find(int pos, int view, int count, int fixedCount, Func<int, int> size,
      int scroll) {
      if(pos < 0 || pos >= view) {
        return -1;
      }
      int fixedSize = 0;
      for(int i = 0; i < Math.Min(fixedCount, count); i++) {
        fixedSize += size(i);
      }
      int start = 0;
      for(int i = 0; i < count; i++) {
        int s = size(i);
        int offset = i < fixedCount ? start : start - scroll;
        start += s;
        if((i < fixedCount) == (pos < fixedSize) && pos >= offset && pos < offset + s) {
          return i;
        }
      }
      return -1;
    }

    private CellBase CellAt(Point p, out int row, out int col) {
      row = Find(p.Y, ViewHeight, RowsCount, fixedRows, i => Rows[i].Height, ScrollY);
      col = Find(p.X, ViewWidth, ColumnsCount, fixedColumns, i => Columns[i].Width, ScrollX);
      return row < 0 || col < 0 ? null : cells[row][col];
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      Graphics g = e.Graphics;
      int viewW = ViewWidth;
      int viewH = ViewHeight;
      int fixedW = Math.Min(ColumnsWidth(0, fixedColumns), viewW);
      int fixedH = Math.Min(RowsHeight(0, fixedRows), viewH);
      int y = 0;
      for(int r = 0; r < RowsCount; r++) {
        int h = Rows[r].Height;
        bool fixedRow = r < fixedRows;
        int top = fixedRow ? y : y - ScrollY;
        y += h;
        // Fixed rows are drawn above the scrolled ones, scrolled rows below the fixed ones.
        int bandTop = fixedRow ? 0 : fixedH;
        int bandBottom = fixedRow ? fixedH : viewH;
        if(top >= bandBottom || top + h <= bandTop) {
          continue;
        }
        int x = 0;
        for(int c = 0; c < ColumnsCount; c++) {
          int w = Columns[c].Width;
          bool fixedCol = c < fixedColumns;
          Rectangle rect = new Rectangle(fixedCol ? x : x - ScrollX, top, w, h);
          x += w;
          Rectangle area = fixedCol ? Rectangle.FromLTRB(0, bandTop, fixedW, bandBottom) :
            Rectangle.FromLTRB(fixedW, bandTop, viewW, bandBottom);
          Rectangle clip = Rectangle.Intersect(rect, area);
          if(clip.Width <= 0 || clip.Height <= 0) {
            continue;
          }
          g.SetClip(clip);
          g.FillRectangle(fixedRow ? SystemBrushes.Control : SystemBrushes.Window, rect);
          Pen line = fixedRow ? SystemPens.ControlDark : SystemPens.ControlLight;
          g.DrawLine(line, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
          g.DrawLine(line, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
          if(cells[r][c] != null) {
            cells[r][c].Paint(g, Font, rect);
          }
        }
      }
      g.ResetClip();
    }

    protected override void OnResize(EventArgs e) {
      base.OnResize(e);
      LayoutGrid(false);
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      Focus();
    }

    protected override void OnMouseClick(MouseEventArgs e) {
      base.OnMouseClick(e);
      int row, col;
      if(e.Button == MouseButtons.Left && CellAt(e.Location, out row, out col) != null) {
        ClickCell(row, col);
      }
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e) {
      base.OnMouseDoubleClick(e);
      int row, col;
      if(e.Button == MouseButtons.Left) {
        BeginEdit(CellAt(e.Location, out row, out col) as Cells.Real.Cell, row, col);
      }
    }

    // Shows the tool tip of the cell under the mouse, and a hand over a link.
    protected override void OnMouseMove(MouseEventArgs e) {
      base.OnMouseMove(e);
      int row, col;
      CellBase cell = CellAt(e.Location, out row, out col);
      Cursor = cell is Cells.Real.Link ? Cursors.Hand : Cursors.Default;
      if(cell != tipCell) {
        tipCell = cell;
        toolTip.SetToolTip(this, cell == null ? null : cell.ToolTipText);
      }
    }

    protected override void OnMouseWheel(MouseEventArgs e) {
      base.OnMouseWheel(e);
      if(showV) {
        int max = vbar.Maximum - vbar.LargeChange + 1;
        int step = e.Delta / 120 * WheelRows * (Font.Height + 2 * Common.Padding);
        vbar.Value = Math.Max(0, Math.Min(max, vbar.Value - step));
      }
    }

    // Opens a text box over an editable cell, holding the text of its value.
    private void BeginEdit(Cells.Real.Cell cell, int row, int col) {
      if(cell == null || cell.DataModel == null) {
        return;
      }
      EndEdit(true);
      editCell = cell;
      editRow = row;
      editCol = col;
      editor.Font = Font;
      editor.Bounds = CellRectangle(row, col);
      editor.Text = cell.DataModel.ValueToString(cell.Value);
      editor.Visible = true;
      editor.Focus();
      editor.SelectAll();
    }

    /// <summary>
    /// Closes the text box; with commit its text goes through EditCell if the edited cell is
    /// still in its place.
    /// </summary>
    private void EndEdit(bool commit) {
      Cells.Real.Cell cell = editCell;
      if(cell == null) {
        return;
      }
      editCell = null;
      if(editor.Focused) {
        Focus();
      }
      editor.Visible = false;
      if(commit && editRow < RowsCount && editCol < ColumnsCount && cells[editRow][editCol] == cell) {
        EditCell(editRow, editCol, editor.Text);
      }
    }

    private void EditorKeyDown(object sender, KeyEventArgs e) {
      if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) {
        e.SuppressKeyPress = true;
        EndEdit(e.KeyCode == Keys.Enter);
      }
    }
  }
}
