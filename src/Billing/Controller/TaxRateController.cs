/*
 * Lists tax rates from the projection in an editable table with name, percentage and enabled
 * columns, and switches each rate between disabled and enabled through commands. Each row is
 * edited by a TaxRateForm that wraps one or more TaxForm entries. As a simple rate it shows one
 * tax and reuses that tax's name and rate; as a partial tax it has its own name and sums several
 * taxes. Apply turns the form into a register command for a new entry or a change command for an
 * existing one.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.TaxRate;
using BC.Billing.TaxRate.Command;
using MainApp.Billing.Style;

namespace MainApp.Billing.Controller
{
	public class TaxRateController
	{
		private readonly EditListComponent<TaxRateProjection.TaxRateEntry, TaxRateForm, AggregateID<TaxRate>>.Args EditArgs;

		public VNode Render() =>
			DOM.Div(
				EditListComponent<TaxRateProjection.TaxRateEntry, TaxRateForm, AggregateID<TaxRate>>
					.Use(EditArgs));

		public TaxRateController()
		{
			// Tax rates are stored as fractions; the tax column formats them with P2, so 0.075
			// shows as 7.50 %.
			EditArgs = new(
				() => TaxRateProjection.Instance.Count,
				() => TaxRateProjection.Instance,
				(args) => args.Form?.Render(),
				t => new[] { t.TaxRateInfo.Name },
				w => w.Apply(),
				new(
					w => w.Entry.IsDisabled,
					w => new DisableTaxRate(w.Entry.TaxRateID),
					w => new EnableTaxRate(w.Entry.TaxRateID)),
				null,
				new(() => new TaxRateForm(), false, null, null),
				entry => new TaxRateForm(entry),
				new TableComponent<TaxRateProjection.TaxRateEntry>.BaseColumn[]
				{
					new TableComponent<TaxRateProjection.TaxRateEntry>.TextColumn
						(T.Name, e => e.TaxRateInfo.Name , 13),
					new TableComponent<TaxRateProjection.TaxRateEntry>.RenderedColumn
						(BC.Tr.Tax,
						e => DOM.Text(e.TaxRateInfo.TaxRate.ToString("P2"), TaxRateStyles.TaxPercent),
						13,
						e => e.TaxRateInfo.Name),
					new TableComponent<TaxRateProjection.TaxRateEntry>.CheckboxColumn
						(T.Enabled,
						e => !e.IsDisabled,
						8) }
				)
				{
					GetFilterMatchStrings = entry => new[] { entry.TaxRateInfo.Name },
					ApplyChanges = form => form.Apply(),
					Create = new(() => new TaxRateForm(), false, null, null)
				};
		}

		public class TaxRateForm : Form<TaxRateProjection.TaxRateEntry>
		{
			private readonly EditField<string> Name;
			private readonly FormList<TaxForm> Taxes;
			private readonly BoolEditField IsPartialTax;

			public TaxRateForm() : this(new TaxRateProjection.TaxRateEntry(default, default)) { }

			public TaxRateForm(TaxRateProjection.TaxRateEntry entry) : base(entry, false, true)
			{
				Name = new(() => Entry.TaxRateInfo.Name, s => s,
					s => IsPartialTax.Value ? ErroneousState.NoWhiteSpaceString(s) : ErroneousState.False);
				Taxes = new(() => Entry.TaxRateInfo.Taxes?.Select(s => new TaxForm(s)));
				IsPartialTax = new(() => Entry.TaxRateInfo.Taxes?.Length > 1);

				// A new or tax-less entry still gets one blank tax form, so the simple view has
				// fields to fill.
				if (Taxes.Count == 0)
					Taxes.Add(new TaxForm());

				IsPartialTax.ValueChanged += (sender, e) =>
				{
					bool isPartialTax = e.NewValue;
					// Turning partial on with one tax adds a second row; turning it off trims the
					// list to one, or adds one if it is empty, so the simple view always ends with
					// exactly one tax.
					if (isPartialTax && Taxes.Count == 1 || !isPartialTax && Taxes.Count == 0)
						Taxes.Add(new TaxForm());
					while (!isPartialTax && Taxes.Count > 1)
						Taxes.Remove(Taxes.Last());
				};

				RegisterForms(Taxes);
			}

			public VNode Render()
			{
				if (!IsPartialTax.Value)
				{
					return DOM.Row(
						Taxes.FirstOrDefault()?.Render(),
						IsPartialTax.Render(BC.Tr.IsPartialTax));
				}

				return DOM.Div(
					DOM.Row(
						BasicStyles.AlignItemsBaseline,
						Name.Render(T.Name),
						IsPartialTax.Render(BC.Tr.IsPartialTax)),
					DOM.Fragment(Taxes.Select(TaxFormRow)),
					DOM.Button(
						BC.Tr.AddPartialTax,
						()=> Taxes.Add(new TaxForm())));
			}

			private VNode TaxFormRow(TaxForm taxForm) =>
				DOM.Row(
					BasicStyles.AlignItemsBaseline, 
					taxForm.Render(),
					DOM.IconButton(
						DOM.IconButtonType.Delete,
						() => Taxes.Remove(taxForm)));

			public ICommand Apply()
			{
				// A default ID marks an entry that is not yet stored, so a fresh ID is created for
				// registration.
				if (Entry.TaxRateID == default)
					return new RegisterTaxRate(AggregateID<TaxRate>.Create(), GetNewInfo());
				else
					return new ChangeTaxRate(Entry.TaxRateID, GetNewInfo());
			}

			private TaxRateInfo GetNewInfo()
			{
				if (!IsPartialTax.Value)
				{
					// In simple mode the first tax supplies the name and rate and is also used as
					// the whole tax list.
					var tax = Taxes.FirstOrDefault()?.GetNewTax();
					return new TaxRateInfo(
						tax?.Name,
						tax?.Yield()?.ToArray() ?? Array.Empty<Tax>(),
						tax?.TaxRate ?? 0);
				}

				// Partial rates sum their parts, so taxes of 5 and 2.5 percent give 0.05 + 0.025 =
				// 0.075.
				var taxes = Taxes.Select(s => s.GetNewTax()).ToArray();

				return new TaxRateInfo(
					Name.Value,
					taxes,
					taxes.Sum(s => s.TaxRate));
			}

			protected override TaxRateProjection.TaxRateEntry GetCurrentEntry()
				=> new(Entry.TaxRateID, GetNewInfo());
		}

		public class TaxForm : Form<Tax>
		{
			private readonly EditField<string> Name;
			private readonly EditField<decimal> TaxRate;

			public TaxForm() : this(new()) { }

			public TaxForm(Tax tax) : base(tax)
			{
				Name = new(() => Entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
				// Entered as a percentage and must be above zero; GetNewTax divides by 100, so 7
				// becomes 0.07.
				TaxRate = new(() => Entry.TaxRate * 100, decimal.Parse, ErroneousState.NoLowerOrEqual0Number);
			}

			public VNode Render()
				=> DOM.Row(
					Name.Render(T.Name),
					TaxRate.Render(BC.Tr.TaxPercent));

			public Tax GetNewTax() => new(Name.Value, TaxRate.Value / 100);
		}
	}
}
