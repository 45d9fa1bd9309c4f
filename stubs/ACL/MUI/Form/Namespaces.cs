// Stand-in for the maker's UI framework (ACL.MUI.Form): the static classes callers import with `using static` (no members are called from them), and the form parts walk.
namespace ACL.MUI.Form
{
	public static class FormBuilder;
	public static class FormExtensions;
}

namespace ACL.MUI.Form.Implementation
{
	public static class FormParts
	{
		/// <summary>Marks every field under <paramref name="parts"/> (through forms and lists) to show its error.</summary>
		public static void Apply(IEnumerable<IFormPart> parts)
		{
			foreach (var p in parts)
				if (p is BaseEditField f) f.ShowFeedback = true;
				else if (p is Form form) form.ApplyForm();
				else if (p is IEnumerable<IFormPart> many) Apply(many);
		}
	}
}
