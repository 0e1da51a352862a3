/*
 * Stands in for SourceGrid2 / SourceLibrary, which no registry serves. The visual model draws a
 * cell's image at its alignment and then the cell's own content, and measures the height both
 * need.
 */
using System;
using System.Drawing;
using SourceGrid2.Cells;
using SourceLibrary.Drawing;
using ContentAlignment = SourceLibrary.Drawing.ContentAlignment;

namespace SourceGrid2.VisualModels {

  public class Common {
    // Space between a cell's border and its content.
    internal const int Padding = 2;
    internal static readonly Common Default = new Common();

    public Common() {
      ImageAlignment = ContentAlignment.MiddleLeft;
    }

    public Image Image { get; set; }
    public ContentAlignment ImageAlignment { get; set; }

    internal int MeasureHeight(CellBase cell, Graphics g, Font font, int width) {
      int h = cell.MeasureContent(g, font, width - 2 * Padding);
      if(Image != null) {
        h = Math.Max(h, Image.Height);
      }
      return h + 2 * Padding;
    }

    internal void Draw(CellBase cell, Graphics g, Font font, Rectangle r) {
      Rectangle inner = Rectangle.Inflate(r, -Padding, -Padding);
      if(Image != null) {
        Point place = AlignUtility.Place(Image.Size, inner, ImageAlignment);
        g.DrawImage(Image, new Rectangle(place, Image.Size));
      }
      cell.DrawContent(g, font, inner);
    }
  }
}
