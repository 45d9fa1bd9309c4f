// Stand-in for the maker's UI framework (ACL.MUI.Components): a table of entries with sortable columns.
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class TableComponent<T>
{
	public abstract class BaseColumn(string name, int flexGrowFactor, Func<T, object?>? sortValue)
	{
		public string Name { get; } = name;
		public int FlexGrowFactor { get; } = flexGrowFactor;
		public Func<T, object?>? SortValue { get; } = sortValue;
		public abstract VNode RenderCell(T entry);
		public virtual object? OrderingKey(T entry) => SortValue?.Invoke(entry);
	}

	public class TextColumn : BaseColumn
	{
		readonly Func<T, string?> GetValue;
		public TextColumn(string name, Func<T, string?> getValue, int flexGrowFactor) : base(name, flexGrowFactor, null) => GetValue = getValue;
		public TextColumn(string name, Func<T, string?> getValue, int flexGrowFactor, Func<T, object?> getOrderingKeyFromValue) : base(name, flexGrowFactor, getOrderingKeyFromValue) => GetValue = getValue;
		public TextColumn(string name, Func<T, string?> getValue, int flexGrowFactor, Func<T, IComparable?> sortValue) : base(name, flexGrowFactor, sortValue) => GetValue = getValue;
		public override VNode RenderCell(T entry) => Text(GetValue(entry));
		public override object? OrderingKey(T entry) => SortValue != null ? SortValue(entry) : GetValue(entry);
	}

	public class RenderedColumn(string name, Func<T, VNode?> render, int flexGrowFactor, Func<T, object?>? getOrderingKeyFromValue = null)
		: BaseColumn(name, flexGrowFactor, getOrderingKeyFromValue)
	{
		public override VNode RenderCell(T entry) => render(entry) ?? Fragment();
	}

	public class CheckboxColumn(string name, Func<T, bool> getValue, int flexGrowFactor) : BaseColumn(name, flexGrowFactor, e => getValue(e))
	{
		public override VNode RenderCell(T entry) => CheckBox(getValue(entry), null).WithAttribute("disabled");
	}

	/// <summary>Renders <paramref name="entries"/> as rows; a click on a header sorts, a click on a row calls <paramref name="onClick"/>.</summary>
	public static VNode Render(IEnumerable<T> entries, BaseColumn[] columns, Action<T>? onClick, Func<T, bool>? isSelected, SortState sort)
	{
		var rows = entries;
		if (sort.Column is { } c && c < columns.Length)
		{
			var col = columns[c];
			rows = sort.Descending ? rows.OrderByDescending(col.OrderingKey, KeyComparer.Instance) : rows.OrderBy(col.OrderingKey, KeyComparer.Instance);
		}
		return Element("table", BasicStyles.Table,
			Element("thead", Element("tr", columns.Select((col, i) => Element("th", BasicStyles.TableHeader, col.Name + (sort.Column == i ? sort.Descending ? " ▼" : " ▲" : ""))
				.WithCustomStyle($"width:{col.FlexGrowFactor}%").WithOnClick(() => sort.Toggle(i))))),
			Element("tbody", rows.Select(e => Element("tr", BasicStyles.TableRow, isSelected?.Invoke(e) == true ? MarkerStyles.Selected : null,
					columns.Select(col => Element("td", BasicStyles.TableCell, col.RenderCell(e))))
				.WithOnClick(onClick == null ? null : () => onClick(e)))));
	}

	public class SortState
	{
		public int? Column { get; private set; }
		public bool Descending { get; private set; }
		public void Toggle(int column)
		{
			Descending = Column == column && !Descending;
			Column = column;
		}
	}

	class KeyComparer : IComparer<object?>
	{
		public static readonly KeyComparer Instance = new();
		public int Compare(object? a, object? b) => a is IComparable ca && b != null && a.GetType() == b.GetType() ? ca.CompareTo(b)
			: string.Compare(a?.ToString(), b?.ToString(), StringComparison.CurrentCultureIgnoreCase);
	}
}
