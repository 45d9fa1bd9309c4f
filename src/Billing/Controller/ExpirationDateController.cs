/*
 * Lists the expiration-date rule sets in an editable table and edits them one at a time in
 * ExpirationDateForm, which holds one ExpirationRuleForm per rule. The constructor builds EditArgs
 * once, and Render hands it to EditListComponent. From EditArgs the list reads the count, the
 * entries, a form per entry, the columns, the filter strings and the commands that apply, disable
 * or enable an entry. A form builds an ExpirationDateInfo from its current field values, and Apply
 * turns that into a register or a change command.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.ExpirationDate;
using BC.Billing.ExpirationDate.Command;

namespace MainApp.Billing.Controller
{
	/// <summary>Setup › Expiration date: the rules that give vouchers and tickets their expiry, and which of them are the defaults.</summary>
	public class ExpirationDateController
	{
		private readonly EditListComponent<ExpirationDateProjection.ExpirationDateEntry, ExpirationDateForm, AggregateID<ExpirationDate>>.Args EditArgs;

		public VNode Render() =>
			DOM.Div(
				EditListComponent<ExpirationDateProjection.ExpirationDateEntry, ExpirationDateForm, AggregateID<ExpirationDate>>
					.Use(EditArgs));

		public ExpirationDateController()
		{
			// The expiry column gives the date twice, as short-date text and as the date value
			// itself; each evaluates GetExpiration for today on every call.
			EditArgs = new(
				() => ExpirationDateProjection.Instance.Count,
				() => ExpirationDateProjection.Instance,
				(args) => args.Form?.Render(),
				entry => new ExpirationDateForm(entry),
				new TableComponent<ExpirationDateProjection.ExpirationDateEntry>.BaseColumn[]
				{
					new TableComponent<ExpirationDateProjection.ExpirationDateEntry>.TextColumn
						(T.Title, e => e.Info.Title, 13),
					new TableComponent<ExpirationDateProjection.ExpirationDateEntry>.TextColumn
						(BC.Tr.ExpirationRules, e => string.Join(", ", e.Info.Rules.Select(RuleText)), 13),
					new TableComponent<ExpirationDateProjection.ExpirationDateEntry>.TextColumn
						(BC.Tr.SoldTodayExpiresOn, e => e.Info.GetExpiration(Time.Today).ToShortDateString(), 10,
						e => e.Info.GetExpiration(Time.Today)),
					new TableComponent<ExpirationDateProjection.ExpirationDateEntry>.CheckboxColumn
						(BC.Tr.TicketDefault, e => e.Info.IsTicketDefault, 8),
					new TableComponent<ExpirationDateProjection.ExpirationDateEntry>.CheckboxColumn
						(BC.Tr.VoucherDefault, e => e.Info.IsVoucherDefault, 8),
					new TableComponent<ExpirationDateProjection.ExpirationDateEntry>.CheckboxColumn
						(T.Enabled, e => !e.IsDisabled, 8) })
			{
				// The search text is matched against the title only, not against the rules.
				GetFilterMatchStrings = entry => new[] { entry.Info.Title },
				ApplyChanges = form => form.Apply(),
				Disable = new(
					w => w.Entry.IsDisabled,
					w => new DisableExpirationDate(w.Entry.ExpirationDateID),
					w => new EnableExpirationDate(w.Entry.ExpirationDateID)),
				Create = new(() => new ExpirationDateForm(), false, null, null)
			};
		}

		/// <summary>
		/// A rule that needs an amount reads as its name followed by the amount, such as the name
		/// and then 2; the column joins the rules with commas.
		/// </summary>
		private static string RuleText(ExpirationRule rule) =>
			rule.NeedsAmount ? $"{BC.Tr.ExpirationRuleName(rule.Type)} {rule.Amount}" : BC.Tr.ExpirationRuleName(rule.Type);

		public class ExpirationDateForm : Form<ExpirationDateProjection.ExpirationDateEntry>
		{
			private readonly EditField<string> Title;
			private readonly FormList<ExpirationRuleForm> Rules;
			private readonly BoolEditField IsTicketDefault;
			private readonly BoolEditField IsVoucherDefault;
			private readonly FormStateChecker HasRules;

			/// <summary>
			/// A new form starts from an entry with the default ID, and Apply later uses that ID to
			/// tell a registration from a change.
			/// </summary>
			public ExpirationDateForm() : this(new ExpirationDateProjection.ExpirationDateEntry(default, new(null, []))) { }

			public ExpirationDateForm(ExpirationDateProjection.ExpirationDateEntry entry) : base(entry, false, true)
			{
				Title = new(() => Entry.Info.Title, s => s, ErroneousState.NoWhiteSpaceString);
				Rules = new(() => Entry.Info.Rules?.Select(r => new ExpirationRuleForm(r)));
				IsTicketDefault = new(() => Entry.Info.IsTicketDefault);
				IsVoucherDefault = new(() => Entry.Info.IsVoucherDefault);
				HasRules = new(() => Rules.Count > 0 ? ErroneousState.False : new ErroneousState(true, BC.Tr.ExpirationDateNeedsRule));

				// An entry without rules gets one default row (AddYears 1), so the form opens with
				// a rule to edit.
				if (Rules.Count == 0)
					Rules.Add(new ExpirationRuleForm());

				RegisterForms(Rules);
			}

			/// <summary>
			/// The default checkboxes are hidden for disabled entries; the last line previews
			/// today's expiry from the unsaved field values.
			/// </summary>
			public VNode Render() =>
				DOM.Div(
					DOM.Row(
						BasicStyles.AlignItemsBaseline,
						Title.Render(T.Title),
						Entry.IsDisabled ? null : IsTicketDefault.Render(BC.Tr.TicketDefault),
						Entry.IsDisabled ? null : IsVoucherDefault.Render(BC.Tr.VoucherDefault)),
					DOM.H4(BC.Tr.ExpirationRules),
					DOM.Fragment(Rules.Select(RuleRow)),
					DOM.Text(HasRules.ErrorText, BasicStyles.DangerText),
					DOM.Button(
						BC.Tr.AddExpirationRule,
						() => Rules.Add(new ExpirationRuleForm())),
					DOM.Text($"{BC.Tr.SoldTodayExpiresOn}: {GetNewInfo().GetExpiration(Time.Today).ToShortDateString()}"));

			private VNode RuleRow(ExpirationRuleForm ruleForm) =>
				DOM.Row(
					BasicStyles.AlignItemsBaseline,
					ruleForm.Render(),
					DOM.IconButton(
						DOM.IconButtonType.Delete,
						() => Rules.Remove(ruleForm)));

			/// <summary>
			/// A default ID means an unsaved entry, which is registered under a freshly created ID;
			/// otherwise the existing aggregate is changed with the new info.
			/// </summary>
			public ICommand Apply()
			{
				if (Entry.ExpirationDateID == default)
					return new RegisterExpirationDate(AggregateID<ExpirationDate>.Create(), GetNewInfo());
				else
					return new ChangeExpirationDate(Entry.ExpirationDateID, GetNewInfo());
			}

			private ExpirationDateInfo GetNewInfo() =>
				new(Title.Value, Rules.Select(r => r.GetNewRule()).ToArray(), IsTicketDefault.Value, IsVoucherDefault.Value);

			protected override ExpirationDateProjection.ExpirationDateEntry GetCurrentEntry()
				=> Entry with { Info = GetNewInfo() };
		}

		public class ExpirationRuleForm : Form<ExpirationRule>
		{
			private readonly EditField<ExpirationRuleType> Type;
			private readonly EditField<int> Amount;

			public ExpirationRuleForm() : this(new(ExpirationRuleType.AddYears, 1)) { }

			public ExpirationRuleForm(ExpirationRule rule) : base(rule)
			{
				Type = new(() => Entry.Type);
				// The amount is checked to be at least 1 only when the chosen type needs one;
				// otherwise any value passes.
				Amount = new(() => Entry.Amount, int.Parse,
					i => NeedsAmount ? ErroneousState.NoLower1Number(i) : ErroneousState.False);
			}

			public VNode Render()
				=> DOM.Row(
					Type.Render(T.Type),
					NeedsAmount ? Amount.Render(BC.Tr.ExpirationAmount) : null);

			/// <summary>
			/// Asks a throwaway rule of the chosen type whether it needs an amount, so the answer
			/// follows the rule type's own logic.
			/// </summary>
			private bool NeedsAmount => new ExpirationRule(Type.Value, 0).NeedsAmount;

			/// <summary>
			/// An amount the type does not need is written as 0. A value left in the hidden field,
			/// such as 3 after switching the type, is dropped.
			/// </summary>
			public ExpirationRule GetNewRule() => new(Type.Value, NeedsAmount ? Amount.Value : 0);
		}
	}
}
