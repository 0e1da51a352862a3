/*
 * Stands in for SourceGrid2 / SourceLibrary, which no registry serves. A data model makes a cell
 * editable: it gives the text a value is edited as and turns the edited text back into a value,
 * through its TypeConverter. The edit box is the text box the grid opens over a cell.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SourceLibrary.ComponentModel.Validator;

namespace SourceGrid2.DataModels {

  public interface IDataModel {
    TypeConverter TypeConverter { get; set; }
    string ValueToString(object value);
    // False, with value null, when the text does not convert.
    bool TryStringToValue(string text, out object value);
  }

  /// <summary>
  /// Edits values of a type as text; its TypeConverter starts as the type's TypeDescriptor
  /// converter and can be replaced.
  /// </summary>
  public class EditorUITypeEditor: ValidatorTypeConverter, IDataModel {
    public EditorUITypeEditor(Type type)
      : base(type) {
    }
  }

  // Lets Enter and Escape reach KeyDown even in a form with an accept or cancel button.
  internal class EditBox: TextBox {
    protected override bool IsInputKey(Keys keyData) {
      return keyData == Keys.Enter || keyData == Keys.Escape || base.IsInputKey(keyData);
    }
  }
}
