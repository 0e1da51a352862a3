/*
 * Stands in for SourceGrid2 / SourceLibrary, which no registry serves. Writes a grid as an HTML
 * table of the texts its cells show, check boxes as their state, the fixed rows as header cells,
 * and saves each cell image as a PNG file in the images folder, referenced by its relative path.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using SourceGrid2.Cells;

namespace SourceGrid2 {

  public enum ExportHTMLMode {
    Default
  }

  public class HTMLExport {
    public HTMLExport(ExportHTMLMode mode, string imagesPath, string imagesRelativePath, Stream stream) {
      Mode = mode;
      ImagesPath = imagesPath;
      ImagesRelativePath = imagesRelativePath;
      Stream = stream;
    }

    public ExportHTMLMode Mode { get; private set; }
    // Folder the images are saved in.
    public string ImagesPath { get; private set; }
    // The same folder as the HTML page refers to it.
    public string ImagesRelativePath { get; private set; }
    // Receives the page; it is flushed but left open.
    public Stream Stream { get; private set; }

    internal void Export(Grid grid) {
      // One file per distinct picture, named by the order the pictures are met; images with the
      // same PNG bytes share a file.
      Dictionary<string, string> images = new Dictionary<string, string>();
      StreamWriter w = new StreamWriter(Stream, new UTF8Encoding(false), 4096, true);
      w.WriteLine("<html><head><meta charset=\"utf-8\"></head><body>");
      w.WriteLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\">");
      for(int r = 0; r < grid.RowsCount; r++) {
        string tag = r < grid.FixedRows ? "th" : "td";
        w.Write("<tr>");
        for(int c = 0; c < grid.ColumnsCount; c++) {
          CellBase cell = grid[r, c];
          w.Write("<" + tag);
          if(cell != null && !cell.ForeColor.IsEmpty) {
            Color color = cell.ForeColor;
            w.Write(" style=\"color:#{0:X2}{1:X2}{2:X2}\"", color.R, color.G, color.B);
          }
          w.Write(">");
          if(cell != null) {
            Image image = cell.VisualModel == null ? null : cell.VisualModel.Image;
            if(image != null) {
              byte[] png;
              using(MemoryStream m = new MemoryStream()) {
                image.Save(m, ImageFormat.Png);
                png = m.ToArray();
              }
              string key = System.Convert.ToBase64String(png);
              string name;
              if(!images.TryGetValue(key, out name)) {
                name = "image" + images.Count + ".png";
                File.WriteAllBytes(Path.Combine(ImagesPath, name), png);
                images.Add(key, name);
              }
              string src = string.IsNullOrEmpty(ImagesRelativePath) ? name :
                ImagesRelativePath.TrimEnd('/', '\\') + "/" + name;
              w.Write("<img src=\"" + WebUtility.HtmlEncode(src) + "\">");
            }
            w.Write(cell.HtmlContent());
          }
          w.Write("</" + tag + ">");
        }
        w.WriteLine("</tr>");
      }
      w.WriteLine("</table></body></html>");
      w.Flush();
    }
  }
}
