/*
 * Writes tasks to an Excel workbook (.xls) with NPOI's HSSF: one sheet, a header row with the
 * grid's column texts plus a notes column, then one row per task in the given order with done,
 * due time, description, notes and user. A failure is reported through the model's Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace AlmeDor.GroupTasks {

using Properties;

public class Excel {
  TaskModel model;

  public Excel(TaskModel model) {
    this.model = model;
  }

  public void Export(string filename, IEnumerable<Task> tasks) {
    try {
      HSSFWorkbook workbook = new HSSFWorkbook();
      ISheet sheet = workbook.CreateSheet();
      // The done and notes columns have no header text, as the done column in the grid.
      string[] headers = { "", Resources.TaskDate, Resources.TaskDesc, "", Resources.DoneBy2 };
      IRow header = sheet.CreateRow(0);
      for (int i = 0; i < headers.Length; i++)
        header.CreateCell(i).SetCellValue(headers[i]);

      // Due times are date cells shown with Excel's built-in date and time format.
      ICellStyle dateStyle = workbook.CreateCellStyle();
      dateStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy h:mm");

      int r = 1;
      foreach (Task t in tasks) {
        IRow row = sheet.CreateRow(r++);
        row.CreateCell(0).SetCellValue(t.Done);
        ICell due = row.CreateCell(1);
        due.SetCellValue(t.Time);
        due.CellStyle = dateStyle;
        row.CreateCell(2).SetCellValue(t.Description);
        row.CreateCell(3).SetCellValue(t.Notes);
        row.CreateCell(4).SetCellValue(t.User);
      }

      using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
        workbook.Write(fs);
    }
    catch (Exception ex) {
      model.Error(Resources.TasksSaveFileErr + " " + ex.Message);
    }
  }
}
}
