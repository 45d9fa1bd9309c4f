/*
 * Builds the back-office screen for webshop packages and package groups. Render lists both,
 * filtered by the ShowDisabled toggle that RenderHeader draws, and gives each row an enable or
 * disable command. Clicking a row or an add button puts one editor form into CurrentEdit, which
 * Render draws beside the lists and clears through the close callback. Adding a group first goes
 * through FormSelectionForm, which replaces itself with a plain group form or a camera option
 * group form. Each editor's Apply builds an info object and issues a create command when its ID is
 * default, otherwise a change command.
 */
using ACL.ES;
using ACL.Sys;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;

using BC;
using BC.Billing.ProductCatalog;
using BC.Billing.TaxRate;
using BC.Package;
using BC.Package.Package;
using BC.Package.Package.Command;
using BC.Package.PackageGroup;
using BC.Package.PackageGroup.Command;
using BC.Webshop.Config;

using MainApp.Billing.Controller;
using static ACL.MUI.DOM;

using BasicStyles = ACL.MUI.BasicStyles;
using ChangePackage = BC.Package.Package.Command.ChangePackage;
using ChangePackageGroup = BC.Package.PackageGroup.Command.ChangePackageGroup;
using CreatePackage = BC.Package.Package.Command.CreatePackage;
using CreatePackageGroup = BC.Package.PackageGroup.Command.CreatePackageGroup;
using DisablePackage = BC.Package.Package.Command.DisablePackage;
using DisablePackageGroup = BC.Package.PackageGroup.Command.DisablePackageGroup;
using EnablePackage = BC.Package.Package.Command.EnablePackage;
using EnablePackageGroup = BC.Package.PackageGroup.Command.EnablePackageGroup;
using PackageInfo = BC.Package.Package.PackageInfo;

namespace MainApp.Webshop.Controller.Backend;

public class PackageController
{
	public PackageController()
	{
		
	}

	/// <summary>
	/// Starts unchecked, so the lists first show only enabled packages and groups.
	/// </summary>
	private readonly BoolEditField ShowDisabled = new(() => false);

	public VNode Render()
	{
		var packages = ShowDisabled.Value ? Projection<PackageProjection>.Instance.AllPackages : Projection<PackageProjection>.Instance.EnabledPackages;
		// When ShowDisabled is set, the projection instance itself is enumerated instead of a
		// filtered list.
		var packageGroups = !ShowDisabled.Value ? Projection<PackageGroupProjection>.Instance.EnabledPackageGroups : Projection<PackageGroupProjection>.Instance;
		return DOM.Row(
			DOM.Col(
				BasicStyles.CardChild & Styles.ML2 & Styles.P2,
				DOM.Row(
					Styles.ItemsBaseline,
					DOM.H3(InternationalString.T("Packages:", "Pakete:")),
					DOM.IconButton(
						IconButtonType.Add,
						() => CurrentEdit = new PackageForm(
							new PackageEntry(
								default(AggregateID<Package>),
								new PackageInfo(
									null,
									null,
									new PhotoVideoInfo(),
									new PhotoVideoInfo(),
									string.Empty)))
					)),
				DOM.Fragment(
					from p in packages
					select RenderSingleItem(
						p.PackageInfo.Name,
						p.IsDisabled,
						p.IsDisabled ? new EnablePackage(p.PackageID) : new DisablePackage(p.PackageID),
						() => new PackageForm(p)
					)
				),
				DOM.Row(
					Styles.ItemsBaseline & Styles.MT4,
					DOM.H3(InternationalString.T("Package groups:", "Paketgruppen:")),
					DOM.IconButton(IconButtonType.Add, () =>
					{
						// The callback writes to CurrentEdit, so picking a group type replaces
						// this chooser with an empty form of that type.
						CurrentEdit = new FormSelectionForm(
							f => CurrentEdit = f
						);
					})),
				DOM.Fragment(
					from pg in packageGroups
					select RenderSingleItem(
						pg.PackageGroupInfo.Name,
						pg.IsDisabled,
						pg.IsDisabled ? new EnablePackageGroup(pg.PackageGroupID) : new DisablePackageGroup(pg.PackageGroupID),
						() => GetForm(pg)
					)
				)
			),
			CurrentEdit?.Render(() => CurrentEdit = null)
		);
	}

	private IRenderableForm GetForm(PackageGroupEntry entry)
	{
		// A group that carries camera option info opens the camera editor; otherwise
		// PackageGroupInfo is taken as present.
		if (entry.CameraOptionGroupInfo != null)
			return new CameraOptionGroupForm(entry.PackageGroupID, entry.CameraOptionGroupInfo);
		else
			return new PackageGroupForm(entry.PackageGroupID, entry.PackageGroupInfo!);
	}

	/// <summary>
	/// Disabled items get a primary Enable button and enabled items a danger Disable button,
	/// matching the Enable or Disable command the caller picked from the same flag.
	/// </summary>
	private VNode RenderSingleItem(string name, bool isDisabled, ICommand command, Func<IRenderableForm> getForm)
	{
		var buttonType = isDisabled ? ButtonType.Primary : ButtonType.Danger;
		var text = isDisabled ? T.Enable : T.Disable;
		// getForm runs only when the row is clicked, so the editor for an item is built only when
		// it is opened.
		return DOM.Row(BasicStyles.SelectableCardSubChild & Styles.ItemsCenter & Styles.WFull, () => CurrentEdit = getForm(),
			DOM.Text(name, Webshop.Controller.CustomFrontends.CartStyles.Text),
			DOM.Button(text, buttonType, () => new CommandAction(command), styled: Styles.MLAuto)
			);
	}

	public VNode RenderHeader()
	{
		return DOM.Row(
			ShowDisabled.Render(BC.Webshop.Translation.ShowDisabled));
	}

	/// <summary>
	/// At most one editor is open at a time; null means none is drawn.
	/// </summary>
	private IRenderableForm? CurrentEdit;

	private interface IRenderableForm
	{
		/// <summary>
		/// close is the callback the form calls to leave editing; the controller's version sets
		/// CurrentEdit to null.
		/// </summary>
		VNode Render(Action close);
	}

	/// <summary>
	/// A temporary step that offers the two group kinds and hands the chosen new form to setForm.
	/// </summary>
	private class FormSelectionForm(Action<IRenderableForm> setForm) : IRenderableForm
	{
		public VNode Render(Action close) =>
			DOM.Div(
				BasicStyles.CardChild & Styles.ML4,
				DOM.Row(
					DOM.Button(BC.Webshop.Translation.PackageGroup, ButtonType.Primary, () => setForm(new PackageGroupForm())),
					DOM.Button(BC.Webshop.Translation.CameraOptionGroup, ButtonType.Primary, () => setForm(new CameraOptionGroupForm()))
			),
				DOM.Row(DOM.Button(T.Cancel, ButtonType.Close, close))
			);
	}

	private abstract class GroupForm : Form, IRenderableForm
	{
		protected GroupForm(AggregateID<PackageGroup> id)
			: base(false)
		{
			// A default ID marks a group that does not exist yet, which makes Apply create instead
			// of change.
			this.ID = id;
		}

		public abstract VNode Render(Action close);

		/// <summary>
		/// The error text joins the field errors with the last command error and drops nulls, so
		/// with no errors it is an empty string.
		/// </summary>
		protected VNode RenderButtons(Action close) =>
			DOM.Row(
				Styles.ItemsCenter,
				DOM.Button(T.Cancel, ButtonType.Close, close),
				DOM.Button(T.Apply, ButtonType.Primary, () => Apply(close)),
				ACL.UI.React.DOM.Text(string.Join(", ", Errors.Append(ErrorMessage).WhereNotNull()), BasicStyles.DangerText & Styles.ML2 & Styles.W1 & Styles.Grow));

		private readonly AggregateID<PackageGroup> ID;

		/// <summary>
		/// Holds the message from a failed command until the next Apply clears it.
		/// </summary>
		private string? ErrorMessage;

		private CommandAction? Apply(Action close)
		{
			ErrorMessage = null;
			// With validation errors, no command is issued and the form stays open.
			if (HasErrors)
				return null;
			// A new group gets a freshly created ID; an existing one keeps its ID and is changed.
			var command = ID == default(AggregateID<PackageGroup>)
				? (IAggregateCommand)new CreatePackageGroup(AggregateID<PackageGroup>.Create(), GetNewPackageGroupInfo())
				: new ChangePackageGroup(ID, GetNewPackageGroupInfo());
			// On failure the exception message is stored and shown by RenderButtons.
			return new CommandAction(command, e => ErrorMessage = e.Message, close);
		}

		protected abstract IPackageGroupInfo GetNewPackageGroupInfo();
	}

	private class CameraOptionGroupForm : GroupForm
	{
		/// <summary>
		/// Starts with no name and all camera prices at zero, with a default ID, so Apply creates a
		/// new group.
		/// </summary>
		public CameraOptionGroupForm() : this(default, new(null, new(CameraPrice.Zero, CameraPrice.Zero, ProductPrice.Zero)))
		{ }

		public CameraOptionGroupForm(AggregateID<PackageGroup> id, CameraOptionGroupInfo info)
			: base(id)
		{
			Language = new LanguagePicker(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
			Name = new(() => info.Name, Language, ErroneousState.NoWhiteSpaceString);
			// The single tax picker starts from the hand camera's photo price tax rate; the other
			// prices' stored rates are not read.
			TaxRateID = new(() => info.CameraPriceInfo.HandCamera.Photo.TaxRateID);

			HandCam = new(info.CameraPriceInfo.HandCamera);
			OutsideCam = new(info.CameraPriceInfo.OutsideCamera);
			AllInOne = new(info.CameraPriceInfo.AllInOnePrice);
			// A change is pushed into all seven price forms: three for each camera plus the
			// all-in-one price. The group then shares one tax rate.
			TaxRateID.ValueChanged += (_, e) =>
			{
				HandCam.SetTaxRate(e.NewValue);
				OutsideCam.SetTaxRate(e.NewValue);
				AllInOne.TaxRateID.Value = e.NewValue;
			};
		}

		public override VNode Render(Action close)
		{
			return DOM.Col(
				BasicStyles.CardChild & Styles.GapY4 & Styles.ML4 & Styles.P2,
				Language.Render(),
				DOM.Row(Name.Render(BC.Webshop.Translation.Name), RenderHelper.RenderTaxRatePicker(TaxRateID)),
				HandCam.Render(BC.Webshop.Translation.HandCamera),
				OutsideCam.Render(BC.Webshop.Translation.OutsideCamera),
				DOM.Col(
					DOM.H4(BC.Webshop.Translation.PackagePriceForBothCamsWithPhotoAndVideo),
					AllInOne.Render()),
				RenderButtons(close)
			);
		}

		protected override IPackageGroupInfo GetNewPackageGroupInfo()
		{
			// Gathers the hand camera, outside camera and all-in-one prices into the new info.
			return new CameraOptionGroupInfo(
				Name.Value,
				new(HandCam.GetInfo(), OutsideCam.GetInfo(), AllInOne.GetNewPrice())
			);
		}


		private readonly LanguagePicker Language;
		private readonly LocalizableStringEditField Name;
		private readonly EditField<AggregateID<BC.Billing.TaxRate.TaxRate>> TaxRateID;

		private readonly CameraOptionForm HandCam;
		private readonly CameraOptionForm OutsideCam;
		private readonly MainApp.Billing.Controller.BaseProductController.PriceForm AllInOne;


		/// <summary>
		/// Holds the photo, video and combined prices of one camera.
		/// </summary>
		private class CameraOptionForm : Form
		{
			public CameraOptionForm(CameraPrice info) : base(false)
			{
				Photo = new(info.Photo);
				Video = new(info.Video);
				Both = new(info.Both);
			}

			public VNode Render(string caption) => DOM.Col(
				DOM.H4(caption),
				RenderPriceRow(BC.Webshop.Translation.Photo, Photo),
				RenderPriceRow(BC.Webshop.Translation.Video, Video),
				RenderPriceRow(BC.Webshop.Translation.PhotoAndVideo, Both)
			);

			/// <summary>
			/// Prices are drawn without their own tax picker, because the enclosing form's picker
			/// sets the tax rate.
			/// </summary>
			static private VNode RenderPriceRow(string text, MainApp.Billing.Controller.BaseProductController.PriceForm form) =>
				DOM.Row(
					Styles.ItemsBaseline,
					DOM.Text(text, Styles.W40 & Styles.MRAuto), form.RenderWithoutTax());

			readonly MainApp.Billing.Controller.BaseProductController.PriceForm Photo;
			readonly MainApp.Billing.Controller.BaseProductController.PriceForm Video;
			readonly MainApp.Billing.Controller.BaseProductController.PriceForm Both;

			public void SetTaxRate(AggregateID<BC.Billing.TaxRate.TaxRate> id)
			{
				Photo.TaxRateID.Value = id;
				Video.TaxRateID.Value = id;
				Both.TaxRateID.Value = id;
			}

			public CameraPrice GetInfo() => new(Photo.GetNewPrice(), Video.GetNewPrice(), Both.GetNewPrice());
		}
	}

	private class PackageGroupForm : GroupForm
	{
		/// <summary>
		/// Starts with no package prices, so HasValues reports an error until at least one row is
		/// added.
		/// </summary>
		public PackageGroupForm() : this(default, new(null, Array.Empty<PackagePrice>()))
		{ }

		public PackageGroupForm(AggregateID<PackageGroup> id, PackageGroupInfo info) : base(id)
		{
			Language = new LanguagePicker(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
			Name = new(() => info.Name, Language, ErroneousState.NoWhiteSpaceString);
			PackagePrices = new(() => info.PackagePrices.Select(pp => new PackagePriceForm(pp)));
			// Rechecks the current list, so removing the last row brings the error back.
			HasValues = new(() => PackagePrices.Any()
				? ErroneousState.False
				: new(true, InternationalString.T("Needs at least 1 package", "Mindestens ein Paket muss angegeben werden.")));

			// Registers the price list with the form, alongside its own fields.
			RegisterForms(PackagePrices);
		}

		public override VNode Render(Action close)
		{
			return DOM.Col(
				BasicStyles.CardChild & Styles.ML4,
				Language.Render(),
				Name.Render(BC.Webshop.Translation.Name),
				DOM.Row(
					Styles.ItemsBaseline,
					DOM.Text(InternationalString.T("Packages:", "Pakete")),
					DOM.IconButton(
						IconButtonType.Add,
						() => PackagePrices.Add(new PackagePriceForm(new(default, ProductPrice.Zero))))
				),
				DOM.Fragment(
					from pp in PackagePrices
					select DOM.Row(
						Styles.ItemsBaseline,
						PackagePrices.RenderUpDownHorizontal(pp).AndStyle(Styles.Shrink0),
						pp.Render(),
						DOM.IconButton(IconButtonType.Remove, () => PackagePrices.Remove(pp))
					)
				),
				RenderButtons(close)
			);
		}

		/// <summary>
		/// Prices are stored in the list's current order, which the up and down buttons change.
		/// </summary>
		protected override PackageGroupInfo GetNewPackageGroupInfo() => new(
			Name.Value,
			PackagePrices.Select(p => p.GetNewPackagePrice()).ToArray()
		);

		private readonly LanguagePicker Language;
		private readonly LocalizableStringEditField Name;
		private readonly FormList<PackagePriceForm> PackagePrices;
		private readonly FormStateChecker HasValues;

		private class PackagePriceForm : Form<PackagePrice>
		{
			public PackagePriceForm(PackagePrice entry) : base(entry, false)
			{
				PackageID = new(() => entry.PackageID);
				// A new row starts with a default package ID and stays in error until a package is
				// picked.
				PackageIDCheck = new(() => PackageID.Value == default
					? new ErroneousState(true, InternationalString.T("Package ID needs to be selected", "PaketID muss selektiert werden"))
					: ErroneousState.False
				);
				Price = new(entry.Price);
			}

			public VNode Render()
			{
				// The caption is the Select text for an empty choice, else the package's name from
				// the projection; the picker offers enabled packages only.
				return DOM.Row(
					Styles.ItemsBaseline & BasicStyles.CardSubChild & Styles.PX2 & Styles.PY1 & Styles.WFull,
					DropdownPickerComponent<PackageEntry>.Use(
						PackageID.Value == default
							? (string)T.Select
							: (string)Projection<PackageProjection>.Instance[PackageID.Value]?.PackageInfo.Name,
						Projection<PackageProjection>.Instance.EnabledPackages,
						package => DOM.Text(package.PackageInfo.Name),
						package => PackageID.Value = package.PackageID,
						PopperComponent.Placement.BottomStart),
					Price.Render()
				);
			}

			public PackagePrice GetNewPackagePrice() => new(PackageID.Value, Price.GetNewPrice());

			private readonly EditField<AggregateID<BC.Package.Package.Package>> PackageID;
			private readonly MainApp.Billing.Controller.BaseProductController.PriceForm Price;
			private FormStateChecker PackageIDCheck;
		}
	}

	private class PackageForm : Form<PackageEntry>, IRenderableForm
	{
		public PackageForm(PackageEntry entry) : base(entry, false)
		{
			Language = new(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
			Name = new(() => entry.PackageInfo.Name, Language, ErroneousState.NoWhiteSpaceString);
			Description = new(() => entry.PackageInfo.Description, Language, ErroneousState.NoWhiteSpaceString);
			HandCam = new PhotoVideoForm(entry.PackageInfo.HandCam);
			OutsideCam = new(entry.PackageInfo.OutsideCam);
			// The letter is kept as typed, with identity conversion, and checked by
			// GetDisplayLetterErroneousState.
			UiDisplayLetter = new(
				() => entry.PackageInfo.UiDisplayLetter,
				s => s,
				GetDisplayLetterErroneousState
			);

			RegisterForms([HandCam, OutsideCam]);
		}
		
		private ErroneousState GetDisplayLetterErroneousState(string? s)
		{
			// Null and strings of up to two characters pass; "ABC" has three and gets the error.
			if(s is null || s.Length <= 2)
				return ErroneousState.False;
			return new(true, InternationalString.T("Only 1 character allowed", "Nur ein Buchstabe erlaubt"));
		}

		public VNode Render(Action close)
		{
			// The Apply button receives HasChanged alongside its handler.
			return DOM.Div(
				BasicStyles.CardChild & Styles.ML4 & Styles.P2,
				Language.Render(),
				Name.Render(BC.Webshop.Translation.Name, BasicStyles.W10C),
				Description.Render(BC.Webshop.Translation.Description),
				UiDisplayLetter.Render(InternationalString.T("UI display letter", "Buchstabe, der für die Anzeige im UI verwendet wird")),
				HandCam.Render(BC.Webshop.Translation.HandCamera),
				OutsideCam.Render(BC.Webshop.Translation.OutsideCamera),
				DOM.Row(
					DOM.Button(BC.Webshop.Translation.Cancel, ButtonType.Close, close),
					DOM.Button(BC.Webshop.Translation.Apply, ButtonType.Primary, () => Apply(close), HasChanged)
				)
			);
		}

		private CommandAction? Apply(Action close)
		{
			// An unchanged or invalid form produces no command; unlike the group forms, a command
			// failure is not stored for display.
			if (!HasChanged || HasErrors)
				return null;
			var info = new PackageInfo(Name.Value, Description.Value, HandCam.GetNewValue(), OutsideCam.GetNewValue(), UiDisplayLetter.Value);
			// A default PackageID means the entry came from the add button, so a new ID is
			// created.
			if (Entry.PackageID == default(AggregateID<Package>))
				return new(new CreatePackage(AggregateID<Package>.Create(), info), close: close);
			return new(new ChangePackage(Entry.PackageID, info), close: close);
		}

		private readonly LanguagePicker Language;
		private readonly LocalizableStringEditField Name;
		private readonly LocalizableStringEditField Description;
		private readonly EditField<string> UiDisplayLetter;

		private readonly PhotoVideoForm HandCam;
		private readonly PhotoVideoForm OutsideCam;
	}

	/// <summary>
	/// Holds the photo and video flags for one camera of a package.
	/// </summary>
	private class PhotoVideoForm : Form<PhotoVideoInfo>
	{
		public PhotoVideoForm(PhotoVideoInfo info) : base(info, false)
		{
			Photo = new(() => info.WithPhoto);
			Video = new(() => info.WithVideo);
		}

		public VNode Render(string title) => DOM.Row(
				BasicStyles.AlignItemsCenter,
				DOM.H4(title, BasicStyles.W7C & MainApp.Webshop.Controller.CustomFrontends.CartStyles.Text),
				Photo.Render(BC.Webshop.Translation.Photo), 
				Video.Render(BC.Webshop.Translation.Video)
				);

		public PhotoVideoInfo GetNewValue() => new(Photo.Value, Video.Value);

		private readonly BoolEditField Photo;
		private readonly BoolEditField Video;
	}
}
