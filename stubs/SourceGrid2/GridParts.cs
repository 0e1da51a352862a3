/*
 * Stands in for SourceGrid2 / SourceLibrary, which no registry serves. The small parts of the
 * grid: how a row or column is sized, the row and column settings with their collections, and the
 * position and event arguments handed to the cells.
 */
using System;
using System.Collections.Generic;
using SourceGrid2.Cells;

namespace SourceGrid2 {

  // How a row or column gets its size.
  public enum AutoSizeMode {
    // The size stays as set.
    None,
    // The size set is kept, as with None.
    MinimumSize,
    // A row becomes as high as its content when the grid auto-sizes.
    EnableAutoSize,
    // A column takes the width the other columns leave.
    EnableStretch
  }

  public class ColumnInfo {
    public ColumnInfo() {
      Width = 80;
      AutoSizeMode = AutoSizeMode.None;
    }

    public int Width { get; set; }
    public AutoSizeMode AutoSizeMode { get; set; }
  }

  public class RowInfo {
    public RowInfo() {
      Height = 20;
      AutoSizeMode = AutoSizeMode.EnableAutoSize;
    }

    public int Height { get; set; }
    public AutoSizeMode AutoSizeMode { get; set; }
  }

  // The settings of the grid's rows or columns, kept as many as the grid has.
  public class InfoCollection<T> where T: new() {
    private readonly List<T> items = new List<T>();

    public T this[int index] => items[index];

    public int Count => items.Count;

    internal void Resize(int count) {
      if(count < items.Count) {
        items.RemoveRange(count, items.Count - count);
      }
      while(items.Count < count) {
        items.Add(new T());
      }
    }
  }

  public class ColumnInfoCollection: InfoCollection<ColumnInfo> {
  }

  public class RowInfoCollection: InfoCollection<RowInfo> {
    private readonly Grid grid;

    internal RowInfoCollection(Grid grid) {
      this.grid = grid;
    }

    /// <summary>
    /// Makes rows as high as their content: with useAutoSizeMode only the rows set to
    /// EnableAutoSize, otherwise every row.
    /// </summary>
    public void AutoSize(bool useAutoSizeMode) {
      grid.AutoSizeRows(useAutoSizeMode);
    }
  }

  public struct Position {
    public Position(int row, int column) {
      Row = row;
      Column = column;
    }

    public int Row { get; private set; }
    public int Column { get; private set; }
  }

  public class PositionEventArgs: EventArgs {
    public PositionEventArgs(Position position, CellBase cell) {
      Position = position;
      Cell = cell;
    }

    public Position Position { get; private set; }
    public CellBase Cell { get; private set; }
  }

  // Handed to a cell when an edit of it has ended.
  public class PositionCancelEventArgs: PositionEventArgs {
    public PositionCancelEventArgs(Position position, CellBase cell)
      : base(position, cell) {
    }
  }
}
