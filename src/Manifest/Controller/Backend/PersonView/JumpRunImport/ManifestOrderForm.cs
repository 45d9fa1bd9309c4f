/*
 * Takes a customer record imported from JumpRun, matches it to an existing person or creates a new
 * one, and then runs a checkout paid from that customer's JumpRun balance. Render shows a search
 * row and up to ten matching person cards until CheckoutController is set, then hands rendering to
 * the checkout. Either picking a card or running CreatePerson's batch sets that controller, and
 * OnReset clears it to return to the search. Checkout can only be submitted when the payable
 * amount equals the JumpRun balance, and JrPaymentForm records that amount as a JumpRun import
 * payment.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Manifest.Person;
using BC.Person;
using BC.Person.Command;
using BC.License;
using BC.OrderItems;
using MainApp.Billing.Controller;
using ACL;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.PersonView.JumpRunImport;

internal partial class ManifestOrderForm
{
	/// <summary>
	/// Imported record that supplies the initial search text and every field copied into a newly
	/// created person.
	/// </summary>
	private readonly JRImport.Customer JrCustomer;
	/// <summary>
	/// While non-null, Render shows the checkout instead of the search view.
	/// </summary>
	private JrCheckoutController CheckoutController;
	private SearchQuery              SearchQuery;
	/// <summary>
	/// Decides whether CreatePerson imports the manifest flag; BlockManifest is only offered and
	/// used once this is ticked.
	/// </summary>
	private bool                     DoImportFlag;
	private bool BlockManifest;

	public ManifestOrderForm(JRImport.Customer jrCustomer)
	{
		JrCustomer  = jrCustomer;
		// Trim drops the joining space when one name is empty, so "" and "Smith" gives "Smith".
		SearchQuery = (JrCustomer.FirstName + " " + JrCustomer.LastName).Trim();
	}

	public VNode Render()
	{
		if (CheckoutController != null) return CheckoutController.Render();

		// The flag column is left out when ManifestFlag is blank, and the blocking checkbox
		// appears only after the include box is ticked.
		return Div(Row(SearchInput(Tr.Search, SearchQuery.Query, s => SearchQuery = s),
						Button(T.Create2(Tr.Person), CreatePerson), string.IsNullOrWhiteSpace(JrCustomer.ManifestFlag) ? null! : Col(CheckBox("_include flag (" + JrCustomer.ManifestFlag + ")", () => DoImportFlag, b => DoImportFlag = b), !DoImportFlag ? null! : CheckBox(Tr.BlockManifesting, () => BlockManifest, b => BlockManifest = b))),
					Fragment(Projection<PersonProjection>.Instance.Where(p => SearchQuery.Matches(p)).Select(p => PersonController.RenderPersonCard(p, e => CheckoutController = new(this, e.PersonID, JrCustomer))).Take(10))
				);
	}

	private CommandAction CreatePerson()
	{
		// The ID is created up front so every command in the batch and the checkout callback refer
		// to the same person.
		var personID = AggregateID<BC.Person.Person>.Create();

		// A blank number yields null, so that phone slot in the batch is empty.
		ICommand Phone(string? phoneNumber) => string.IsNullOrWhiteSpace(phoneNumber) ? null! : new AddPhoneNumber(personID, new(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Default, phoneNumber!));

		// A birthdate that is missing or before 1920 becomes the default DateOnly.
		var personInfo = new PersonInfo(null, null, JrCustomer.FirstName, JrCustomer.MiddleName, JrCustomer.LastName, null, null, Gender.Unknown, HasValue(JrCustomer.Birthdate, out var birthdate) ? DateOnly.FromDateTime(birthdate.Date) : default, null, JrCustomer.Remarks);

		AddressInfo? address = null;

		if (!string.IsNullOrWhiteSpace(JrCustomer.Address))
			address = new(AggregateID<AddressInfo>.Create(), AddressKind.Private, JrCustomer.Address!, null, JrCustomer.ZIP, JrCustomer.City, JrCustomer.State, JrCustomer.Country, null, 0, 0);

		LicenseInfo? licenseInfo = null;

		if (!string.IsNullOrWhiteSpace(JrCustomer.USPANo))
		{
			var expiration = default(DateOnly);
			if (HasValue(JrCustomer.USPAExpiration, out var uspaExpiration)) expiration = DateOnly.FromDateTime(uspaExpiration.Date);
			// Registered as a Tandem license issued today; the boolean argument is true exactly
			// when no usable expiration was found.
			licenseInfo = new(LicenseType.Tandem, null, JrCustomer.USPANo, Time.Today, expiration == default, expiration, null);
		}

		// Each optional part is null when its source field is blank, so the batch always has the
		// same slots.
		var cmd = new BatchCommand(
			new RegisterPerson(personID, personInfo, false),
			address == null! ? null! : new AddAddress(personID, address),
			string.IsNullOrWhiteSpace(JrCustomer.EMail) ? null! : new AddEmailAddress(personID, new(AggregateID<EmailAddressInfo>.Create(), EmailAddressKind.Default, JrCustomer.EMail!)),
			Phone(JrCustomer.Phone),
			Phone(JrCustomer.Phone2),
			Phone(JrCustomer.Phone3),
			HasValue(JrCustomer.LastJumpDate, out var lastJumpDate) ? new SetPersonLastJumpDate(personID, DateOnly.FromDateTime(lastJumpDate.Date)) : null!,
			licenseInfo == null! ? null! : new BC.License.Command.GiveLicense(AggregateID<BC.License.License>.Create(), personID, licenseInfo),
			string.IsNullOrWhiteSpace(JrCustomer.ManifestFlag) || !DoImportFlag ? null! : new FlagPerson(personID, new(BlockManifest, JrCustomer.ManifestFlag!)),
			string.IsNullOrWhiteSpace(JrCustomer.EmergencyContact) && string.IsNullOrWhiteSpace(JrCustomer.EmergencyPhone) ? null! : new AddEmergencyContact(personID, new(AggregateID<EmergencyContactInfo>.Create(), JrCustomer.EmergencyContact, JrCustomer.EmergencyPhone))
			);

		// The action pairs the batch with a callback that opens checkout for the new personID.
		return new(cmd, null, () => CheckoutController = new(this, personID, JrCustomer));
	}

	/// <summary>
	/// Treats null and years before 1920 as no date: 1900-01-01 returns false, while 1985-06-01
	/// returns true and sets value.
	/// </summary>
	static bool HasValue(DateTimeOffset? dto, out DateTimeOffset value)
	{
		value = default;
		if (dto is { Year: >= 1920 })
			value = dto!.Value;
		return value != default;
	}

	partial class JrCheckoutController : CheckoutController, IJrCheckoutController
	{
		private readonly ManifestOrderForm       Parent;
		private readonly JRImport.Customer JrCustomer;

		/// <summary>
		/// The JumpRun total is negated, so a TotalBalance of -120 gives a JrBalance of 120.
		/// </summary>
		public decimal JrBalance       => -JrCustomer.TotalBalance;
		public int     JrAccountNumber => JrCustomer.JumpRunNo;

		public JrCheckoutController(ManifestOrderForm parent, AggregateID<BC.Person.Person> personID, JRImport.Customer jrCustomer)
		{
			Parent     = parent;
			PersonID   = personID;
			JrCustomer = jrCustomer;
		}

		/// <summary>
		/// Requires an exact match: with a JrBalance of 120, a payable amount of 100 keeps the form
		/// unsubmittable, and so does a payable of 0.
		/// </summary>
		protected override bool IsSubmittable => base.IsSubmittable && PayableAmount != 0 && PayableAmount == JrBalance;

		protected override PointOfSale OrderPointOfSale => PointOfSale.JumpRun;

		protected override IPaymentForm CreatePaymentForm() => new JrPaymentForm(this);

		protected override void OnReset()
		{
			// Clearing the parent's controller sends Render back to the search view.
			Parent.CheckoutController = null;
		}

		protected override BaseCartItem ProductToCartItem(AggregateID<BC.Billing.ProductCatalog.Product> productID)
		{
			// AFF jump products get a per-level cart item; any other or unknown product falls back
			// to the base conversion.
			return Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[productID]?.Product switch
			{
				BC.Products.AffJumpProduct aft => new JrAffJumpCartItem(PersonID, productID, aft),
				_ => base.ProductToCartItem(productID),
			};
		}

		protected override VNode RenderExtraSelections()
		{
			return Row(CashRegisterSelection.Render(),
				Button(Tr.AccountBalance, () => AddAccountDepositCartItem()));
		}

		partial class JrAffJumpCartItem : TicketCartItem
		{
			private BC.Products.AffJumpProduct AffProduct;
			private readonly Level[] Levels;

			public JrAffJumpCartItem(AggregateID<BC.Person.Person> personID, AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Products.AffJumpProduct product)
				: base(personID, productID, product)
			{
				AffProduct = product;
				// Levels are read from the product with zero price and no alterations, and each
				// Level starts at that level's full quantity.
				Levels     = TrainingLevelOrderItemPart.GetLevels(product, 0, null, [], out _).Select(l => new Level(l)).ToArray();
			}

			protected override VNode RenderExtraOptions()
			{
				return Div(Levels.Select(l => l.Render()));
			}

			protected override BC.Billing.Order.OrderItem GetOrderItem()
			{
				// Levels set to zero are dropped, and the remaining ones are priced again with the
				// manual price and alterations, which also yields the total price.
				var levels = TrainingLevelOrderItemPart.GetLevels(
					Levels.Select(l => l.GetNewLevel()).WhereNotNull().ToArray(),
					ManualPriceForm.ManualSinglePrice, ModificationForm.GetAlterations(), out var price);

				return new TandemInstructorTrainingOrderItem(
					OrderItemID, AffProduct.ProductInfo.Title,
					ProductID, price.ApplyQuantity(Quantity.Value, out var quantityInfo),
					0, quantityInfo, levels, PersonID, Comment, CodeInfo.Default, default);
			}

			class Level
			{
				private readonly TrainingLevelOrderItemPart OriginalLevel;
				private readonly EditField<int>   WantedTicketQuantity;

				public Level(TrainingLevelOrderItemPart originalLevel)
				{
					OriginalLevel        = originalLevel;
					WantedTicketQuantity =
						new EditField<int>(() => OriginalLevel.Quantity, int.Parse, ValidateQuantity);
				}

				private ErroneousState ValidateQuantity(int wantedTicketCount)
				{
					// Counts above the level's original quantity are rejected; the buttons in
					// Render clamp anyway, but typed input can exceed it.
					if (wantedTicketCount > OriginalLevel.Quantity)
						return new(true, InternationalString.T("too many tickets", "zu viele Tickets"));

					return ErroneousState.False;
				}

				public VNode Render()
				{
					// The buttons clamp the value between 0 and OriginalLevel.Quantity; with a
					// maximum of 3, pressing plus at 3 leaves it at 3.
					return Row(Styles.ItemsBaseline & Styles.GapX2,
						IconButton("fas fa-minus", () => WantedTicketQuantity.Value = Math.Max(0, WantedTicketQuantity.Value - 1)),
						IconButton("fas fa-plus", () => WantedTicketQuantity.Value = Math.Min(OriginalLevel.Quantity, WantedTicketQuantity.Value + 1)),
						WantedTicketQuantity.Render(null, Styles.W16), Text($"/ {OriginalLevel.Quantity}", Styles.W10),
						Text(OriginalLevel.LevelName));
				}

				public TrainingLevelOrderItemPart? GetNewLevel()
				{
					// A level below one ticket returns null and is left out of the order item.
					if (WantedTicketQuantity.Value < 1) return null;
					return OriginalLevel with {Quantity = WantedTicketQuantity.Value};
				}
			}
		}
	}

	public interface IJrCheckoutController : ICheckoutEnvironment
	{
		decimal JrBalance { get; }
		int JrAccountNumber { get; }
	}

	public class JrPaymentForm : BasePaymentForm
	{
		private readonly IJrCheckoutController Checkout;

		public JrPaymentForm(IJrCheckoutController checkout) : base(checkout)
		{
			this.Checkout     =  checkout;
			// The JumpRun balance payment is added here in the constructor.
			this.Payments.Add(new JumpRunPayment(this));
		}

		public override VNode Render()
		{
			return Div(
				Text("used JumpRun balance: " + CheckoutEnvironment.PayableAmount.ToCurrencyString() + " / " +
					 Checkout.JrBalance.ToCurrencyString()),
				RenderButtons());
		}

		class JumpRunPayment(JrPaymentForm parent) : BasePaymentForm.BasePaymentMethodForm(new CheckoutController.PaymentSettingsProvider(), null, 0)
		{
			protected override string? Title => "_JumpRun account balance";

			public override ICommand Apply(AggregateID<BC.Billing.Order.Order> orderID, decimal tip, decimal deposit, AggregateID<BC.Billing.Order.OrderItem>[] orderItemIDs, AggregateID<BC.Billing.CashRegister.CashRegister> cashRegisterID)
			{
				// The payment records the checkout's payable and deposit amounts together with the
				// JumpRun account number and the chosen cash register.
				return new BC.Billing.Payment.Command.RegisterPayment(AggregateID<BC.Billing.Payment.Payment>.Create(), new JumpRunImportPayment(orderID, parent.Checkout.PayableAmount, parent.Checkout.DepositAmount, parent.Checkout.JrAccountNumber, cashRegisterID));
			}
		}
	}
}
