/*
 * Renders the booking page for one special event. It looks up the event entry, builds one product
 * sub-form per event product through the abstract GetProductForm, and lays out the event days,
 * description, product groups, a price summary, the remark field, the terms checkbox, the
 * login/contact form and the checkout button. Subclasses decide net versus gross display, currency
 * formatting and which concrete product form each product gets. Error highlighting stays off until
 * the first checkout attempt sets ShowErroneousState. After that, unaccepted terms are marked in
 * red and the checkout button is hidden until terms are accepted and login/contact is valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BC.OrderItems;

namespace MainApp.Webshop.Controller {
	public abstract class BaseSpecialEventFrontend: ACL.MUI.Form.Form {
		/// <summary>
		/// Takes the first projected event whose site identity matches the argument, ignoring case;
		/// if none matches, the entry is null and Render returns null.
		/// </summary>
		public BaseSpecialEventFrontend(string specialEventArgument)
			: this(ACL.ES.Projection< BC.SpecialEvent.SpecialEventProjection >.Instance.FirstOrDefault(se => se.Info.SiteIdentity.Equals(specialEventArgument, System.StringComparison.OrdinalIgnoreCase))) { }

		/// <summary>
		/// Looks the event up by aggregate ID in the same projection.
		/// </summary>
		public BaseSpecialEventFrontend(ACL.ES.AggregateID<BC.SpecialEvent.SpecialEvent> id)
			: this(ACL.ES.Projection<BC.SpecialEvent.SpecialEventProjection>.Instance[id]) { }

		/// <summary>
		/// Shared constructor; specialEventEntry may be null, which is why the product list and the
		/// render methods use null-conditional access.
		/// </summary>
		private BaseSpecialEventFrontend(BC.SpecialEvent.SpecialEventEntry specialEventEntry): base(false) {
			this.SpecialEventEntry = specialEventEntry;
			// Being a lambda, the terms URL is read from the config projection at click time, not
			// at construction.
			this.OpenTos = () => ACL.UI.Manager.BaseSession< Session >.Instance.GotoUrl(ACL.ES.Projection< BC.Webshop.Config.ConfigProjection >.Instance.SelfSchedulingConfig.Tos);
			// The delegate maps each event product through the subclass's GetProductForm; it
			// yields null when there is no entry or no product list.
			this.EventProductForms = new ACL.MUI.Form.FormList<EventProductForm>(
				getItems: () => this.SpecialEventEntry?.Info.Products?.Select(this.GetProductForm)
			);
			this.Login = new MainApp.Webshop.Controller.CustomFrontends.FrontendForms.ContactOrAccountForm(MainApp.Webshop.Controller.CustomFrontends.FrontendForms.ContactOrAccountForm.FormType.Login);
			// The remark starts as null and keeps the entered text unchanged.
			this.Remark = new ACL.MUI.Form.EditField< string >(getInitialValue: () => null, convertToValue: s => s);

			this.RegisterForms(new ACL.MUI.Form.Form[] { this.EventProductForms, this.Login });
		}
		protected readonly ACL.MUI.Form.FormList< EventProductForm > EventProductForms;
		public BC.SpecialEvent.SpecialEventEntry SpecialEventEntry { get; }
		protected readonly MainApp.Webshop.Controller.CustomFrontends.FrontendForms.ContactOrAccountForm Login;
		protected readonly ACL.MUI.Form.EditField< string > Remark;
		private readonly System.Action OpenTos;
		/// <summary>
		/// Bound to the terms checkbox in RenderTos and checked again by RenderApply and Apply.
		/// </summary>
		protected bool TosAccepted;
		/// <summary>
		/// Set on the first Apply call and never reset in this class; it switches on the red
		/// highlight and hides the button while terms are unaccepted.
		/// </summary>
		protected bool ShowErroneousState;

		/// <summary>
		/// Hook whose result is placed between the event information and the product selection; by
		/// default it adds nothing.
		/// </summary>
		protected virtual ACL.UI.React.VNode? RenderAirfieldSelection() => null;

		/// <summary>
		/// Returns null without an entry and only a fully-booked message when HasSpace is false;
		/// otherwise the order of children is the order on the page, and the remark area appears
		/// only when the event config allows customer remarks.
		/// </summary>
		public ACL.UI.React.VNode? Render() {
			BC.Webshop.Config.BasicFrontendOrderItemInfo cfg = ACL.ES.Projection< BC.Webshop.Config.ConfigProjection >.Instance.UiFrontendConfig.Event;

			if (this.SpecialEventEntry == null) return null;
			else if (!this.SpecialEventEntry.HasSpace()) return ACL.MUI.DOM.Div(ACL.Sys.InternationalString.T("The event is fully booked.", "Dieses Event ist ausgebucht."));
			else return ACL.MUI.DOM.Div(
				SpecialEventStyles.OuterContainerFrontend,
				ACL.MUI.DOM.H2(this.SpecialEventEntry?.Info.Title),
				this.RenderEventDays(),
				this.RenderEventInformation(),
				this.RenderAirfieldSelection(),
				this.RenderProductSelection(),
				this.RenderPrices(),
				!cfg.AllowCustomerRemark ? null : this.Remark.RenderTextArea(BC.Webshop.Translation.Comment),
				ACL.MUI.DOM.Div(SpecialEventStyles.Divider),
				this.RenderTos(),
				ACL.MUI.DOM.Div(SpecialEventStyles.Divider),
				this.Login.Render(),
				this.RenderApply()
			);
		}

		/// <summary>
		/// The backend view shows only the product groups, with no prices, terms, login or
		/// checkout.
		/// </summary>
		public ACL.UI.React.VNode? RenderBackend() => this.RenderProductSelection();

		protected virtual ACL.UI.React.VNode? RenderEventDays() {
			return ACL.MUI.DOM.Div(
				SpecialEventStyles.EventContainer,
				ACL.MUI.DOM.H4(ACL.MUI.T.EventDays),
				ACL.MUI.DOM.Fragment(this.SpecialEventEntry?.Info.EventDays.Select(this.RenderEventDay))
			);
		}

		/// <summary>
		/// Each time slot shows its start and start plus duration: a 09:00 start with a 90-minute
		/// duration shows as 09:00 - 10:30, formatted by the current culture.
		/// </summary>
		protected virtual ACL.UI.React.VNode? RenderEventDay(BC.SpecialEvent.EventDay eventDay) => ACL.MUI.DOM.Row(
			SpecialEventStyles.EventDayRow,
			ACL.MUI.DOM.Text(eventDay.Date.ToShortDateString(), SpecialEventStyles.EventDay),
			ACL.MUI.DOM.Col(
				SpecialEventStyles.EventTimeCol,
				ACL.MUI.DOM.Fragment(
					eventDay.EventTimes.Select(eventTime => ACL.MUI.DOM.Text(eventTime.Start.ToShortTimeString() + " - " + eventTime.Start.Add(eventTime.Duration).ToShortTimeString(), ACL.NUI.Styles.TextStart))
				)
			)
		);

		protected virtual ACL.UI.React.VNode? RenderEventInformation() {
			return ACL.MUI.DOM.Col(
				SpecialEventStyles.EventInfoWrapper,
				ACL.MUI.DOM.H4(ACL.MUI.T.EventDetails),
				ACL.MUI.DOM.Text(this.SpecialEventEntry?.Info.EventDescription, SpecialEventStyles.EventInfoWrapperText)
			);
		}

		/// <summary>
		/// True when the product form list reports errors.
		/// </summary>
		public bool ProductFormsErroneous => this.EventProductForms.HasErrors;

		/// <summary>
		/// Groups are shown in this order: Included, then Mandatory, then Optional together with
		/// IncludedAndReplaceable. A group with no forms renders neither heading nor container.
		/// </summary>
		protected virtual ACL.UI.React.VNode? RenderProductSelection() {
			IEnumerable< EventProductForm > optionalForms = this.EventProductForms.Where(p => p.IncludeOption == BC.SpecialEvent.IncludeOption.Optional || p.IncludeOption == BC.SpecialEvent.IncludeOption.IncludedAndReplaceable);
			IEnumerable< EventProductForm > mandatoryForms = this.EventProductForms.Where(p => p.IncludeOption == BC.SpecialEvent.IncludeOption.Mandatory);
			IEnumerable< EventProductForm > includedForms = this.EventProductForms.Where(p => p.IncludeOption == BC.SpecialEvent.IncludeOption.Included);

			return ACL.MUI.DOM.Div(
				!includedForms.Any() ? null : ACL.MUI.DOM.Div(
					SpecialEventStyles.ProductsWrapper,
					ACL.MUI.DOM.H4($"{ACL.MUI.T.IncludedProducts}:"),
					ACL.MUI.DOM.Fragment(includedForms.Select(i => i.Render()))
				),
				!mandatoryForms.Any() ? null : ACL.MUI.DOM.Div(
					SpecialEventStyles.ProductsWrapper,
					ACL.MUI.DOM.H4($"{BC.Tr.MandatoryProducts}:"),
					ACL.MUI.DOM.Fragment(mandatoryForms.Select(o => o.Render()))
				),
				!optionalForms.Any() ? null : ACL.MUI.DOM.Div(
					SpecialEventStyles.ProductsWrapper,
					ACL.MUI.DOM.H4($"{ACL.MUI.T.OptionalProducts}:"),
					ACL.MUI.DOM.Fragment(optionalForms.Select(o => o.Render()))
				)
			);
		}

		/// <summary>
		/// Totals are the selected products' value infos plus the registration fee. For example,
		/// items grossing 50 and 30 plus a 20 fee give a total of 100. The net row appears only
		/// with net prices and positive VAT, the VAT row only with positive VAT, and the total row
		/// always shows gross.
		/// </summary>
		protected virtual ACL.UI.React.VNode? RenderPrices() {
			IEnumerable< EventProductForm > selectedForms = this.EventProductForms.Where(ep => ep.Selected.Value);
			IEnumerable< BC.Billing.Order.IValueInfo > allItems = selectedForms.SelectMany(ep => ep.GetCurrentPrices());

			// event registration fee
			BC.Billing.Order.IValueInfo registrationFeeItem = new BC.Billing.Order.ValueInfo(BC.Billing.Invoice.PriceInfo.FromProductPrice(this.SpecialEventEntry?.Info.RegistrationFee), false);

			decimal vatAmount = allItems.Sum(p => p.Amount.VatAmount) + registrationFeeItem.Amount.VatAmount;
			decimal grossAmount = allItems.Sum(p => p.Amount.GrossAmount) + registrationFeeItem.Amount.GrossAmount;
			decimal netAmount = allItems.Sum(p => p.Amount.NetAmount) + registrationFeeItem.Amount.NetAmount;

			return ACL.MUI.DOM.Div(
				SpecialEventStyles.EventContainer,
				ACL.MUI.DOM.H4($"{BC.Tr.Pricing}:"),
				ACL.MUI.DOM.Div(
					SpecialEventStyles.PricingContainer,
					this.RenderPriceRow(ACL.MUI.T.RegistrationFee, (this.UseNetPrices ? this.SpecialEventEntry?.Info.RegistrationFee?.Net : this.SpecialEventEntry?.Info.RegistrationFee?.Gross) ?? 0, true),
					ACL.MUI.DOM.Fragment(selectedForms.Select(ep => ep.RenderPricing(this.ToCurrencyString, this.UseNetPrices))),
					ACL.MUI.DOM.Div(SpecialEventStyles.DividerSmall),
					!this.UseNetPrices || vatAmount <= 0 ? null : this.RenderPriceRow($"{ACL.MUI.T.NetAmount}:", netAmount),
					vatAmount <= 0 ? null : this.RenderPriceRow($"{ACL.MUI.T.VatAmount}:", vatAmount),
					this.RenderPriceRow($"{ACL.MUI.T.Total}:", grossAmount)
				)
			);
		}

		protected virtual ACL.UI.React.VNode? RenderTos() {
			// The danger style is applied only after a checkout attempt while terms remain
			// unaccepted.
			ACL.UI.React.Style? tosMissingHighlightStyle = !this.ShowErroneousState || this.TosAccepted ? null : ACL.MUI.BasicStyles.DangerText;

			return ACL.MUI.DOM.Row(
				SpecialEventStyles.SelectionContainer,
				ACL.MUI.DOM.Col(
					SpecialEventStyles.TosText,
					ACL.MUI.DOM.Text(ACL.MUI.T.ShowTos2)
				),
				ACL.MUI.DOM.Col(
					SpecialEventStyles.TosContainer,
					ACL.MUI.DOM.CheckBox(ACL.MUI.T.IReadAndAcceptedTos, () => this.TosAccepted, state => this.TosAccepted = state, tosMissingHighlightStyle, SpecialEventStyles.MarginZero, false),
					ACL.MUI.DOM.Row(
						SpecialEventStyles.TosRow,
						ACL.MUI.DOM.Text(ACL.MUI.T.ShowTos1, SpecialEventStyles.PreserveWhiteSpace),
						ACL.MUI.DOM.Text(ACL.MUI.T.ShowTos2, SpecialEventStyles.TosLink, this.OpenTos),
						ACL.MUI.DOM.Text(ACL.MUI.T.ShowTos3, SpecialEventStyles.PreserveWhiteSpace)
					)
				)
			);
		}

		protected virtual ACL.UI.React.VNode? RenderApply() {
			// Before the first attempt, the button shows even without accepted terms, so that
			// clicking it can reveal the missing checkbox; after that it stays hidden until the
			// terms are accepted.
			if (!this.Login.IsLoginOrContactOK() || this.ShowErroneousState && !this.TosAccepted) return null;
			return ACL.MUI.DOM.Div(
				SpecialEventStyles.CheckoutButton & SpecialEventStyles.ButtonBackground,
				this.Apply,
				ACL.MUI.T.Checkout
			);
		}

		/// <summary>
		/// Returns null, doing nothing more, when login/contact or terms are missing; otherwise it
		/// returns an empty CommandAction.
		/// </summary>
		protected virtual ACL.MUI.CommandAction? Apply() {
			if (!this.ShowErroneousState) this.ShowErroneousState = true;
			if (!this.Login.IsLoginOrContactOK() || !this.TosAccepted) return null;
			return new ACL.MUI.CommandAction();
		}

		#region common functionality

		protected abstract bool UseNetPrices { get; }
		protected abstract BaseSpecialEventFrontend.EventProductForm GetProductForm(BC.SpecialEvent.EventProduct eventProduct);
		protected abstract string ToCurrencyString(decimal value);

		/// <summary>
		/// Headline rows, used for the registration fee, render the title as H4; other rows use
		/// plain text. The amount always goes through ToCurrencyString.
		/// </summary>
		private ACL.UI.React.VNode? RenderPriceRow(string title, decimal amount, bool asHeadLine = false) {
			return ACL.MUI.DOM.Row(
				SpecialEventStyles.PriceRow,
				asHeadLine ? ACL.MUI.DOM.H4(title, SpecialEventStyles.PriceRowTitle) : ACL.MUI.DOM.Text(title, SpecialEventStyles.PriceRowTitle),
				ACL.MUI.DOM.Text(this.ToCurrencyString(amount))
			);
		}

		#endregion

		#region type definitions

		/// <summary>
		/// One sub-form per event product. The product's alternative title and description take
		/// precedence over the catalog product's. Selected starts true for Included,
		/// IncludedAndReplaceable and Mandatory, and false otherwise. Quantity starts at the event
		/// product's quantity and converts input with int.Parse.
		/// </summary>
		protected abstract class EventProductForm: ACL.MUI.Form.Form< BC.SpecialEvent.EventProduct > {
			public EventProductForm(BC.SpecialEvent.EventProduct eventProduct): base(eventProduct) {
				this.ProductEntry = ACL.ES.Projection< BC.Billing.ProductCatalog.ProductCatalogProjection >.Instance[eventProduct.OrderItemBlueprint.ProductID];
				BC.Billing.ProductCatalog.ProductInfo? productInfo = this.ProductEntry?.Product.ProductInfo;
				this.Title = this.Entry.AlternativeTitle ?? productInfo?.Title;
				this.Description = this.Entry.AlternativeDescription ?? productInfo?.Description;
				this.Selected = new ACL.MUI.Form.BoolEditField(
					getInitialValue: () => eventProduct.IncludeOption switch { BC.SpecialEvent.IncludeOption.Included or BC.SpecialEvent.IncludeOption.IncludedAndReplaceable or BC.SpecialEvent.IncludeOption.Mandatory => true, _ => false }
				);
				this.Quantity = new ACL.MUI.Form.EditField< int >(getInitialValue: () => eventProduct.Quantity, convertToValue: int.Parse);
			}
			protected readonly BC.Billing.ProductCatalog.ProductEntry? ProductEntry;
			protected readonly ACL.Sys.LocalizableString Title;
			protected readonly ACL.Sys.LocalizableString Description;

			protected readonly ACL.MUI.Form.EditField< int > Quantity;
			public ACL.MUI.Form.BoolEditField Selected { get; }
			public BC.SpecialEvent.IncludeOption IncludeOption => this.Entry.IncludeOption;
			public abstract System.Collections.Generic.IEnumerable< BC.Billing.Order.OrderItem > GetResultingOrderItems();

			/// <summary>
			/// Order items that are not IValueOrderItem, or that have no value info, count as
			/// ValueInfo.Default.
			/// </summary>
			public virtual System.Collections.Generic.IEnumerable< BC.Billing.Order.IValueInfo > GetCurrentPrices() => this.GetResultingOrderItems().Select(item => (item as BC.Billing.Order.IValueOrderItem)?.ValueInfo ?? BC.Billing.Order.ValueInfo.Default);

			public virtual ACL.UI.React.VNode? RenderAdditionalContent() => null;

			/// <summary>
			/// Mandatory and Included products get a spacer instead of a checkbox, so they cannot
			/// be deselected. A fixed quantity is shown read-only and only when it is not 1, for
			/// example "- Quantity: 3"; otherwise the quantity is editable.
			/// </summary>
			public virtual ACL.UI.React.VNode? Render() {
				string? unmutableQuantityTitle = this.Quantity.Value == 1 ? null : $"- {ACL.MUI.T.Quantity}: {this.Quantity.Value}";
				return ACL.MUI.DOM.Row(
					ACL.MUI.BasicStyles.AlignItemsCenter,
					this.IncludeOption switch { BC.SpecialEvent.IncludeOption.Mandatory or BC.SpecialEvent.IncludeOption.Included => true, _ => false } ? ACL.MUI.DOM.Div(SpecialEventStyles.Spacer) : this.Selected.Render(""),
					ACL.MUI.DOM.Div(
						SpecialEventStyles.OrderItemWrapper,
						ACL.MUI.DOM.Row(
							ACL.MUI.BasicStyles.AlignItemsBaseline,
							ACL.MUI.DOM.H4(this.Title),
							this.Entry.UsesFixedQuantity ? ACL.MUI.DOM.H4(unmutableQuantityTitle, SpecialEventStyles.PaddingLeft) : this.Quantity.Render(ACL.MUI.T.Quantity, ACL.NUI.Styles.W20)
						),
						ACL.MUI.DOM.Text(this.Description, ACL.MUI.BasicStyles.TextOverflowMultiLine),
						this.RenderAdditionalContent()
					)
				);
			}
			/// <summary>
			/// One row per current price, each labelled with the product title and showing net or
			/// gross as requested.
			/// </summary>
			public virtual ACL.UI.React.VNode? RenderPricing(System.Func<decimal, string> toCurrencyString, bool useNetPrices) {
				return ACL.MUI.DOM.Div(
					ACL.MUI.DOM.Fragment(
						this.GetCurrentPrices().Select(vi => renderPriceItem(new BC.Billing.Order.PriceItem(this.Title, vi?.Amount)))
					)
				);

				ACL.UI.React.VNode? renderPriceItem(BC.Billing.Order.PriceItem priceItem) {
					decimal amount = useNetPrices ? priceItem.PriceInfo.NetAmount : priceItem.PriceInfo.GrossAmount;
					return ACL.MUI.DOM.Row(
						ACL.MUI.DOM.Text(priceItem.Title, SpecialEventStyles.PriceRowTitle),
						ACL.MUI.DOM.Text(toCurrencyString(amount))
					);
				}
			}
		}
		#endregion
	}
}
