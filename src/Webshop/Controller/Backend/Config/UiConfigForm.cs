/*
 * Builds the backend form for the UI settings record. Every edit field reads its starting value
 * lazily through the supplied config getter. Render lays the fields out as cards of pickers,
 * colour fields and checkboxes, and GetNewConfig collects the edited values into a fresh
 * UiConfigInfo. The colour lists are generated from enum members, with one nested form per member.
 * Order item display options are edited through a nested form that picks a PDF-specific subform
 * for PDF properties, which adds checkbox options.
 */
using System;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Webshop;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.Backend.Config;

internal partial class UiConfigForm : ConfigForm<UiConfigInfo>
{
	private readonly EditField<UiSearchResultType> UiSearchResultType;

	private readonly ColorEditField DepositColor;
	private readonly EditField<DayOfWeek> FirstDayInWeek;
	/// <summary>
	/// Each of these lists holds one TypeColorForm per enum member, pairing the member with its own
	/// colour field.
	/// </summary>
	private readonly FormList<TypeColorForm<DayType>> DayColors;
	private readonly FormList<TypeColorForm<PointOfSale>> PointOfSaleColors;
	private readonly FormList<TypeColorForm<OrderItemType>> OrderItemColors;
	private readonly ColorEditField OtherOrderItemColor;

	private readonly OrderItemPropertyInfoForm OrderItemProperties;

	private readonly BoolEditField HideSidebarSubMenuIcons;
	private readonly BoolEditField HideOrderItemEditInitially;

	public UiConfigForm(Func<UiConfigInfo> getConfig) : base(getConfig)
	{
		UiSearchResultType = new(() => getConfig().UiSearchResultType);

		DepositColor = new(() => getConfig().DepositColor, ErroneousState.NoWhiteSpaceString);
		FirstDayInWeek = new(() => getConfig().FirstDayInWeek);
		// Every DayType value gets a row, and its initial colour comes from GetDayColor, so
		// members without a stored colour still get whatever that method returns.
		DayColors = new(() => Enum.GetValues<DayType>().Select(t => new TypeColorForm<DayType>(t, () => getConfig().GetDayColor(t))));
		// Uninitialized and Disaster get no picker, so GetNewConfig writes no colour entry for
		// them.
		PointOfSaleColors = new(() => Enum.GetValues<PointOfSale>().Except([PointOfSale.Uninitialized, PointOfSale.Disaster]).Select(pos => new TypeColorForm<PointOfSale>(pos, () => getConfig().GetPointOfSaleColor(pos))));
		OrderItemColors = new(() => Enum.GetValues<OrderItemType>().Select(t => new TypeColorForm<OrderItemType>(t, () => getConfig().GetOrderItemColor(t))));
		OtherOrderItemColor = new(() => getConfig().OtherOrderItemColor, ErroneousState.NoWhiteSpaceString);

		// A null stored OrderItemPropertyInfo falls back to the default set, so saving always
		// passes a non-null value to the new config.
		OrderItemProperties = new(() => getConfig().OrderItemPropertyInfo ?? OrderItemPropertyInfo.Default);

		HideSidebarSubMenuIcons = new(() => getConfig().HideSidebarSubMenuIcons);
		HideOrderItemEditInitially = new(() => getConfig().HideOrderItemEditInitially);

		// Only the composite forms are passed to RegisterForms; the plain edit fields are kept
		// directly as members.
		RegisterForms(DayColors, PointOfSaleColors, OrderItemColors, OrderItemProperties);
	}

	/// <summary>
	/// Arguments are positional and must follow UiConfigInfo's constructor order. Each colour array
	/// keeps the order its FormList was built in, which is the order Enum.GetValues yielded.
	/// </summary>
	protected override UiConfigInfo GetNewConfig() => new
	(
		UiSearchResultType.Value!,
		HideSidebarSubMenuIcons.Value!,
		HideOrderItemEditInitially.Value!,
		DepositColor.Value!,
		FirstDayInWeek.Value!,
		DayColors.Select(f => new DayColor(f.Type, f.Color.Value!)).ToArray(),
		PointOfSaleColors.Select(f => new PointOfSaleColor(f.Type, f.Color.Value!)).ToArray(),
		OrderItemColors.Select(f => new OrderItemColor(f.Type, f.Color.Value!)).ToArray(),
		OtherOrderItemColor.Value!,
		OrderItemProperties.GetNewEntry()
	);

	/// <summary>
	/// Renders three blocks: general settings, colours, and order item properties. The constant
	/// false passed last hides the search-result checkboxes on this page.
	/// </summary>
	public override VNode Render()
	{
		var cardStyle = BasicStyles.CardChild & Styles.M0 & Styles.MT2 & Styles.ML2 & Styles.WFull & Styles.PX2 & Styles.PY1 & Styles.Rounded & Styles.ShadowMd & Styles.ItemsBaseline;
		return DOM.Div(Styles.WFit,
			DOM.Div(cardStyle,
				DOM.H2(InternationalString.T("Miscellaneous Settings", "Verschiedene Einstellungen")),
				DOM.Row(Styles.ItemsBaseline & Styles.ML2,
					DOM.Text(Translation.UiSearchType),
					DOM.EnumPicker(UiSearchResultType, value => UiSearchResultTypeTranslation.T(value)),
					DOM.Text(UiSearchResultTypeTranslation.TLong(UiSearchResultType.Value!))
				),
				HideSidebarSubMenuIcons.Render(Translation.HideSidebarSubMenuIcons),
				HideOrderItemEditInitially.Render(InternationalString.T("Hide order item edit initially", "Bestellposten initial nicht zum editieren aufklappen")),
				DOM.Row(Styles.ItemsBaseline & Styles.ML2,
					DOM.Text(Translation.FirstDayInWeek),
					DOM.EnumPicker(FirstDayInWeek)
				)
			),
			DOM.Div(Styles.WFit & cardStyle,

				DOM.H2(InternationalString.T("Colors", "Farben")),
				RenderColorPicker(InternationalString.T("Deposit booking color", "Farbe der Anzahlungsbuchungen"), DepositColor),
				DOM.H4(InternationalString.T("Day colors", "Tagesfarben"), Styles.MT4),
				DOM.Fragment
				(
					DayColors.Select(f => RenderColorPicker(EnumTranslations.T(f.Type), f.Color))
				),

				DOM.H4(InternationalString.T("Booking colors", "Buchungsfarben"), Styles.MT4),
				DOM.Fragment
				(
					PointOfSaleColors.Select(f => RenderColorPicker(EnumTranslations.T(f.Type), f.Color))
				),

				DOM.H4(InternationalString.T("Order item colors", "Bestellpostenfarben"), Styles.MT4),
				DOM.Fragment
				(
					OrderItemColors.Select(f => RenderColorPicker(EnumTranslations.T(f.Type), f.Color))
				),

				RenderColorPicker(Translation.OtherItemColor, OtherOrderItemColor)
			),

			OrderItemProperties.Render(() => false)
		);
	}

	/// <summary>
	/// The caption sits on the left, pushed away from the field by MRAuto, and is also handed to
	/// the field's own Render.
	/// </summary>
	private static VNode RenderColorPicker(string caption, ColorEditField field) => DOM.Row(Styles.ItemsBaseline,
		DOM.Text(caption, Styles.MRAuto),
		field.Render(caption)
	);

	/// <summary>
	/// The enum constraint lets a single class serve day types, points of sale and order item
	/// types.
	/// </summary>
	private class TypeColorForm<T> : Form where T : struct, Enum
	{
		public T Type { get; }
		public ColorEditField Color { get; }

		public TypeColorForm(T type, Func<string> getValue) : base(false)
		{
			Type = type;
			// Uses the same NoWhiteSpaceString error state as the top-level colour fields.
			Color = new(getValue, ErroneousState.NoWhiteSpaceString);
		}
	}

	private class OrderItemPropertyInfoForm : Form
	{
		private readonly Func<OrderItemPropertyInfo> GetEntry;

		private readonly FormList<OrderItemPropertyForm> OrderItemProperties;

		public OrderItemPropertyInfoForm(Func<OrderItemPropertyInfo> getEntry) : base(false)
		{
			this.GetEntry = getEntry;

			// One subform is created per value in the stored property dictionary, chosen by
			// PropertyFromFactory.
			OrderItemProperties = new(() => this.GetEntry().OrderItemProperties.Values.Select(PropertyFromFactory));

			RegisterForms(OrderItemProperties);
		}

		/// <summary>
		/// The PdfProperty case must come before the catch-all, or PDF entries would lose their
		/// extra checkbox fields.
		/// </summary>
		private OrderItemPropertyForm PropertyFromFactory(OrderItemProperty property) => property switch 
		{
			PdfProperty pdfProperty => new PdfPropertyForm(pdfProperty),
			_ => new OrderItemPropertyForm(property)
		};

		/// <summary>
		/// The delegate is passed down and evaluated by each property row whenever it renders.
		/// </summary>
		public VNode Render(Func<bool> showSearchBarOptions)
		{
			var cardStyle = BasicStyles.CardChild & Styles.M0 & Styles.M2 & Styles.WFit & Styles.PX2 & Styles.PY1 & Styles.Rounded & Styles.ShadowMd & Styles.ItemsBaseline;
			return DOM.Div(cardStyle,
				DOM.H2(Translation.OrderDisplayOptions, Styles.UiConfigOrderFormPropertiesTitle),
				DOM.Fragment(OrderItemProperties.Select(p => p.Render(showSearchBarOptions)))
			);
		}

		/// <summary>
		/// Results are keyed by PropertyType, and ToDictionary throws if two subforms return the
		/// same type.
		/// </summary>
		public OrderItemPropertyInfo GetNewEntry() => new(OrderItemProperties.Select(p => p.GetNewEntry()).ToDictionary(p => p.PropertyType));
	}

	private class OrderItemPropertyForm : Form<OrderItemProperty>
	{
		protected readonly BoolEditField ShowInSearchResults;
		protected readonly BoolEditField ShowInOrderItemForm;

		public OrderItemPropertyForm(OrderItemProperty entry) : base(entry, false)
		{
			// Both checkboxes start from the Entry held by the base form.
			ShowInSearchResults = new(() => Entry.ShowInSearchResult);
			ShowInOrderItemForm = new(() => Entry.ShowInOrderItemForm);
		}

		/// <summary>
		/// Hook for subclasses; the default null leaves the wrapper div empty.
		/// </summary>
		protected virtual VNode? AdditionalContent() => null;

		/// <summary>
		/// When showSearchBarOptions returns false, the search-result checkbox is replaced by null
		/// and only the order item form checkbox is shown.
		/// </summary>
		public VNode Render(Func<bool> showSearchBarOptions)
		{
			return DOM.Row(Styles.UiConfigOrderFormProperty & Styles.ItemsCenter,
				DOM.Col(
					DOM.H4(Entry.PropertyType.ToString(), Styles.UiConfigOrderFormPropertyName)
				),
				DOM.Col(
					DOM.Row(
						!showSearchBarOptions() ? null : ShowInSearchResults.Render(Translation.ShowInSearchResults),
						ShowInOrderItemForm.Render(Translation.ShowInOrderItemForm)
					),
					DOM.Div(Styles.UiConfigOrderFormPropertyAdditionalRender,
						AdditionalContent()
					)
				)
			);
		}

		/// <summary>
		/// Keeps the original PropertyType and takes both flags from the edited checkboxes.
		/// Subclasses override this to carry extra fields.
		/// </summary>
		public virtual OrderItemProperty GetNewEntry() => new(Entry.PropertyType, ShowInSearchResults.Value!, ShowInOrderItemForm.Value!);
	}

	private partial class PdfPropertyForm : OrderItemPropertyForm 
	{ 
		/// <summary>
		/// The live ShowInOrderItemForm value is read at render time, so the two extra checkboxes
		/// appear only while that box is ticked.
		/// </summary>
		protected override VNode? AdditionalContent() => !ShowInOrderItemForm.Value ? null : DOM.Div
		(
			HideCheckbox.Render(Translation.HideCheckbox),
			CheckBoxInitialState.Render(Translation.InitialStateEnabled)
		);

		private readonly BoolEditField HideCheckbox;
		private readonly BoolEditField CheckBoxInitialState;

		public PdfPropertyForm(PdfProperty entry) : base(entry)
		{
			HideCheckbox = new(() => entry.HideCheckbox);
			CheckBoxInitialState = new(() => entry.CheckBoxInitialState);
		}

		/// <summary>
		/// Returns a PdfProperty so the two extra flags are saved, even while they are hidden
		/// because ShowInOrderItemForm is off.
		/// </summary>
		public override OrderItemProperty GetNewEntry() => new PdfProperty(Entry.PropertyType, ShowInSearchResults.Value!, ShowInOrderItemForm.Value!, HideCheckbox.Value!, CheckBoxInitialState.Value!);
	}
}
