// Stand-in for the maker's framework (ACL.ExcelGenerator): tables of rows turned into an .xlsx workbook with NPOI.
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

/// <summary>The value of one cell: text, number or date/time; null leaves the cell blank. Global so that it wins over NPOI.SS.UserModel.CellValue in files importing both.</summary>
public readonly struct CellValue(object? value)
{
	public object? Value { get; } = value;
	public CellValue(string? text) : this((object?)text) { }
	public static implicit operator CellValue(string? text) => new(text);
	public static implicit operator CellValue(double number) => new(number);
	public static implicit operator CellValue(DateTime date) => new(date);
}

namespace ACL.ExcelGenerator
{
	/// <summary>Number formats that have no NPOI built-in index.</summary>
	public enum BuiltInFormat { Date_MMM_dd_yyyy }

	/// <summary>A column style: a built-in number format index (NPOI BuiltinFormats) and/or a function making the cell style in the workbook.</summary>
	public class Style(short? DateFormat = null, Func<IWorkbook, ICellStyle>? styler = null)
	{
		readonly string? Format = DateFormat is { } i ? BuiltinFormats.GetBuiltinFormat(i) : null;
		public Style(BuiltInFormat format) : this() => Format = format switch { BuiltInFormat.Date_MMM_dd_yyyy => "mmm dd yyyy", _ => null };

		internal ICellStyle Create(IWorkbook wb)
		{
			var style = styler?.Invoke(wb) ?? wb.CreateCellStyle();
			if (Format != null) style.DataFormat = wb.CreateDataFormat().GetFormat(Format);
			return style;
		}
	}

	/// <summary>Where a sheet's table lies: first row (header if any) and column, number of data rows and of columns.</summary>
	public record Table(int RowOffset, int ColumnOffset, int RowCount, int ColumnCount);

	/// <summary>A sheet to be written by <see cref="ExcelGenerator.Generate"/>.</summary>
	public abstract class Sheet
	{
		public string Name { get; init; } = "";
		internal abstract void Write(IWorkbook workbook);
	}

	/// <summary>A sheet listing <typeparamref name="T"/> rows, one column per <see cref="AddColumn"/>.</summary>
	public class Sheet<T> : Sheet
	{
		readonly List<(string Header, Func<T, CellValue> Value, Style? Style)> Columns = new();
		internal IEnumerable<T> Rows = [];
		internal int RowOffset;
		internal bool HeaderRow;
		internal Action<ISheet, Table>? Formatting, Configure;

		public void AddColumn(string header, Func<T, CellValue> value, Style? style = null) => Columns.Add((header, value, style));

		internal override void Write(IWorkbook wb)
		{
			var sheet = wb.CreateSheet(WorkbookUtil.CreateSafeSheetName(Name));
			var styles = Columns.Select(c => c.Style?.Create(wb)).ToArray();
			var dateStyle = new Style(22).Create(wb);
			var row = RowOffset;
			if (HeaderRow)
			{
				var bold = wb.CreateCellStyle();
				var font = wb.CreateFont();
				font.IsBold = true;
				bold.SetFont(font);
				for (var c = 0; c < Columns.Count; c++)
				{
					var cell = sheet.GetOrCreateCell(c, row);
					cell.SetCellValue(Columns[c].Header);
					cell.CellStyle = bold;
				}
				row++;
			}
			var count = 0;
			foreach (var item in Rows)
			{
				for (var c = 0; c < Columns.Count; c++)
				{
					var cell = sheet.GetOrCreateCell(c, row);
					var value = Columns[c].Value(item).Value;
					if (value is string s) cell.SetCellValue(s);
					else if (value is double d) cell.SetCellValue(d);
					else if (value is DateTime t) cell.SetCellValue(t);
					if (styles[c] != null || value is DateTime) cell.CellStyle = styles[c] ?? dateStyle;
				}
				row++;
				count++;
			}
			var table = new Table(RowOffset, 0, count, Columns.Count);
			Formatting?.Invoke(sheet, table);
			Configure?.Invoke(sheet, table);
		}
	}

	/// <summary>Collects sheets and builds the workbook from them in list order.</summary>
	public class ExcelGenerator
	{
		public List<Sheet> Sheets { get; } = new();

		/// <summary>Adds a sheet of <paramref name="rows"/> whose table starts at <paramref name="rowOffset"/>; the two actions run on the written sheet.</summary>
		public Sheet<T> AddSheet<T>(string name, IEnumerable<T> rows, int rowOffset = 0, bool addHeaderRow = true, Action<ISheet, Table>? addCellFormatting = null, Action<ISheet, Table>? configureSheet = null)
		{
			var sheet = new Sheet<T> { Name = name, Rows = rows, RowOffset = rowOffset, HeaderRow = addHeaderRow, Formatting = addCellFormatting, Configure = configureSheet };
			Sheets.Add(sheet);
			return sheet;
		}

		public IWorkbook Generate()
		{
			var wb = new XSSFWorkbook();
			foreach (var sheet in Sheets) sheet.Write(wb);
			return wb;
		}

		/// <summary>The A1-style name of a cell, from zero-based row and column.</summary>
		public static string GetCellName(int row, int col) => new CellReference(row, col).FormatAsString();
	}

	public static class SheetExtensions
	{
		/// <summary>The cell at zero-based <paramref name="col"/>, <paramref name="row"/>, created with its row when missing.</summary>
		public static ICell GetOrCreateCell(this ISheet sheet, int col, int row)
		{
			var r = sheet.GetRow(row) ?? sheet.CreateRow(row);
			return r.GetCell(col) ?? r.CreateCell(col);
		}
	}
}
