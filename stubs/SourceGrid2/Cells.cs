/*
 * Stands in for SourceGrid2 / SourceLibrary, which no registry serves. The cells: CellBase holds
 * what every cell shows (value, text colour, wrapping, tool tip, visual model) and draws, measures
 * and exports its text; the real cells are the plain cell, editable through a data model, the
 * link, the check box and the column header.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Windows.Forms;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;
using SourceLibrary.Drawing;

namespace SourceGrid2.Cells {

  public abstract class CellBase {
    private object value;

    protected CellBase(object value) {
      this.value = value;
    }

    // The grid the cell stands in; null while it stands in none.
    public Grid Grid { get; internal set; }

    public object Value {
      get { return value; }
      set {
        this.value = value;
        if(Grid != null) {
          Grid.Invalidate();
        }
      }
    }

    // Colour of the text; Color.Empty draws it in the grid's ForeColor.
    public Color ForeColor { get; set; }
    public string ToolTipText { get; set; }
    public bool WordWrap { get; set; }
    // Draws the cell and its image; null draws it with the default model, without an image.
    public Common VisualModel { get; set; }

    // The text the cell shows for its value.
    public virtual string DisplayText =>
      value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);

    // What a single click on the cell does; nothing by default.
    internal virtual void Click(PositionEventArgs e) {
    }

    internal int MeasureHeight(Graphics g, Font font, int width) {
      return (VisualModel ?? Common.Default).MeasureHeight(this, g, font, width);
    }

    internal void Paint(Graphics g, Font font, Rectangle r) {
      (VisualModel ?? Common.Default).Draw(this, g, font, r);
    }

    // Height of the text at a width, wrapped there when WordWrap is set.
    internal virtual int MeasureContent(Graphics g, Font font, int width) {
      string text = DisplayText;
      if(text.Length == 0) {
        return 0;
      }
      using(StringFormat format = TextFormat()) {
        SizeF size = WordWrap ? g.MeasureString(text, font, Math.Max(1, width), format) :
          g.MeasureString(text, font, PointF.Empty, format);
        return (int)Math.Ceiling(size.Height);
      }
    }

    // Draws the text left-aligned and vertically centred in the cell's colour.
    internal virtual void DrawContent(Graphics g, Font font, Rectangle r) {
      using(StringFormat format = TextFormat())
      using(Brush brush = new SolidBrush(ForeColor.IsEmpty ? Grid.ForeColor : ForeColor)) {
        g.DrawString(DisplayText, font, brush, r, format);
      }
    }

    // The cell's content in an HTML table cell: its text, line breaks kept.
    internal virtual string HtmlContent() {
      return WebUtility.HtmlEncode(DisplayText).Replace("\n", "<br>");
    }

    private StringFormat TextFormat() {
      StringFormat format = new StringFormat();
      format.LineAlignment = StringAlignment.Center;
      format.Trimming = StringTrimming.EllipsisCharacter;
      if(!WordWrap) {
        format.FormatFlags |= StringFormatFlags.NoWrap;
      }
      return format;
    }
  }
}

namespace SourceGrid2.Cells.Real {

  // A cell with a data model is edited in place; without one it is read-only.
  public class Cell: CellBase {
    public Cell()
      : base(null) {
    }

    public Cell(object value)
      : base(value) {
    }

    // Editable through the TypeDescriptor converter of the type.
    public Cell(object value, Type type)
      : this(value, new EditorUITypeEditor(type)) {
    }

    public Cell(object value, IDataModel dataModel)
      : base(value) {
      DataModel = dataModel;
    }

    public IDataModel DataModel { get; set; }

    public override string DisplayText =>
      DataModel == null ? base.DisplayText : DataModel.ValueToString(Value);

    // Called after an edit has set Value.
    public virtual void OnEditEnded(PositionCancelEventArgs e) {
    }
  }

  public class Link: Cell {
    public Link(object value)
      : base(value) {
    }

    internal override void Click(PositionEventArgs e) {
      OnClick(e);
    }

    public virtual void OnClick(PositionEventArgs e) {
    }
  }

  // Shows its bool Value as a check box, which a click flips.
  public class CheckBox: Cell {
    private const int BoxSize = 13;

    public CheckBox(bool value)
      : base(value) {
    }

    internal override void Click(PositionEventArgs e) {
      Value = !(bool)Value;
      OnValueChanged(e);
    }

    // Called after a click has flipped Value.
    public virtual void OnValueChanged(PositionEventArgs e) {
    }

    internal override int MeasureContent(Graphics g, Font font, int width) {
      return BoxSize;
    }

    internal override void DrawContent(Graphics g, Font font, Rectangle r) {
      Size size = new Size(BoxSize, BoxSize);
      Point place = AlignUtility.Place(size, r, SourceLibrary.Drawing.ContentAlignment.MiddleCenter);
      ControlPaint.DrawCheckBox(g, new Rectangle(place, size),
        (bool)Value ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
    }

    internal override string HtmlContent() {
      return (bool)Value ? "<input type=\"checkbox\" disabled checked>" :
        "<input type=\"checkbox\" disabled>";
    }
  }

  public class ColumnHeader: Cell {
    public ColumnHeader(string caption)
      : base(caption) {
      EnableSort = true;
    }

    // Kept only; the grid does not sort.
    public bool EnableSort { get; set; }
  }
}
