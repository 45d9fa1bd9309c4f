/*
 * Lets a user pick a package from a package group's price list and renders that choice, either as
 * a plain list of named packages or, when the group has camera option info, as a grid of
 * hand-camera, outside-camera and all-in-one buttons. The selected package and group live in two
 * edit fields, whose starting values come from the Original* fields set by the constructors or by
 * SetNewDefaultValue. InitPackagePrices loads the group's prices and camera option info, and every
 * render method reads them. Clicks only write PackageID.Value, and GetNewInfo later turns the
 * current selection into a CameraPackageInfo, reusing the one passed in while nothing has changed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Package;
using BC.Package.Package;
using BC.Package.PackageGroup;
using BC.Webshop.Config;
using BC.Billing.ProductCatalog;
using BC.Webshop;
using BC.OrderItems;

namespace MainApp.Webshop.Controller.CustomFrontends;

using static ACL.MUI.DOM;
using static ACL.NUI.Styles;

public class PackageSelection : Form
{
	/// <summary>
	/// Starting selection; the edit-field lambdas read these fields each time they run, so a later
	/// reassignment in SetNewDefaultValue is what they return.
	/// </summary>
	private AggregateID<Package> OriginalPackageID;
	private AggregateID<PackageGroup> OriginalPackageGroupID;

	private readonly EditField<AggregateID<Package>> PackageID;
	private readonly EditField<AggregateID<PackageGroup>> PackageGroupID;
	/// <summary>
	/// Prices of the current group in display order; InitPackagePrices sets it to an empty array
	/// when the group is unknown, so it is never null.
	/// </summary>
	private PackagePrice[] PackagePrices;
	/// <summary>
	/// Camera info the selection started from; GetNewInfo returns it only while neither edit field
	/// has changed, and it is cleared when the group switches.
	/// </summary>
	private CameraPackageInfo? CameraPackageInfo;
	private CameraOptionGroupInfo? CameraOptionGroupInfo { get; set; }

	/// <summary>
	/// Chooses between the camera-option grid and the plain package list in every render method.
	/// </summary>
	private bool IsCamOptionSelection => CameraOptionGroupInfo != null;

	public PackageSelection(AggregateID<PackageGroup> packageGroupID) : base(false)
	{
		var group = Projection<PackageGroupProjection>.Instance[packageGroupID];

		// Defaults to the group's first package; an unknown group leaves both IDs at default.
		OriginalPackageID = group?.PackageGroupInfo.PackagePrices.FirstOrDefault()?.PackageID ?? default;
		OriginalPackageGroupID = group?.PackageGroupID ?? default;

		PackageID = new(() => OriginalPackageID);
		PackageGroupID = new(() => OriginalPackageGroupID);
		InitPackagePrices(group);

		CameraPackageInfo = null;
	}

	public PackageSelection(CameraPackageInfo cameraPackageInfo) : base(false)
	{
		OriginalPackageID = cameraPackageInfo.PackageID;
		OriginalPackageGroupID = cameraPackageInfo.PackageGroupID;

		PackageID = new(() => OriginalPackageID);
		PackageGroupID = new(() => OriginalPackageGroupID);
		InitPackagePrices(Projection<PackageGroupProjection>.Instance[cameraPackageInfo.PackageGroupID]);

		CameraPackageInfo = cameraPackageInfo;
	}
	
	public void SetNewDefaultValue(CameraPackageInfo? camInfo)
	{
		// Camera info wins over the webshop default group, field by field; with neither, both IDs
		// fall back to default.
		var groupInfo = Projection<PackageGroupProjection>.Instance.WebshopDefault();

		PackageID.Value = OriginalPackageID = camInfo?.PackageID ?? groupInfo?.PackageGroupInfo.PackagePrices.FirstOrDefault()?.PackageID ?? default;
		PackageGroupID.Value = OriginalPackageGroupID = camInfo?.PackageGroupID ?? groupInfo?.PackageGroupID ?? default;

		InitPackagePrices(Projection<PackageGroupProjection>.Instance[OriginalPackageGroupID]);

		CameraPackageInfo = camInfo;
	}

	[MemberNotNull(nameof(PackagePrices))]
	private void InitPackagePrices(PackageGroupEntry group)
	{
		PackagePrices = group?.PackageGroupInfo.PackagePrices ?? [];
		CameraOptionGroupInfo = group?.CameraOptionGroupInfo;
	}

	/// <summary>
	/// Builds the info from the current selection without an original to reuse and asks whether any
	/// outside-camera option is included.
	/// </summary>
	public bool NeedsOutsideCameraman() => GetNewInfo(null).OutsideCamera.HasAny();

	public void SetPackageGroup(AggregateID<PackageGroup> packageGroupID)
	{
		// Only a real group change clears the cached camera info and reloads prices; the current
		// package is kept when the new group also prices it, otherwise the first package (or
		// default) is chosen.
		if (PackageGroupID.Value != packageGroupID)
		{
			CameraPackageInfo = null;

			InitPackagePrices(Projection<PackageGroupProjection>.Instance[packageGroupID]);
			if (!PackagePrices.Any(pp => pp.PackageID == PackageID.Value))
				PackageID.Value = PackagePrices.FirstOrDefault()?.PackageID ?? default;
		}

		PackageGroupID.Value = packageGroupID;
	}

	/// <summary>
	/// Lets a caller draw one option button itself; onClick arrives already null for disabled
	/// buttons.
	/// </summary>
	public delegate VNode PackageSelectionButtonRenderOverride(bool isActive, bool isDisabled, Action? onClick, CamProps exactProps);
	public enum RowMode { HandCam, OutsideCam, AllInOne }

	/// <summary>
	/// Optional overrides for the camera grid: a container style, a button renderer and a wrapper
	/// that receives each row's buttons as one fragment.
	/// </summary>
	public record CameraOptionRenderOverride(
		Style? Style = null,
		PackageSelectionButtonRenderOverride? RenderButtonOverride = null,
		Func<RowMode, VNode, VNode>? RowGenerator = null
	);

	private VNode RenderCamOptionSelection(CameraOptionRenderOverride @override)
	{
		// Rows whose options match no package are left out instead of shown as disabled buttons.
		const bool hideRowIfNoPrices = true;
		// When combining a row choice with the other row's choice would produce the all-in-one
		// set, only the clicked row's choice is kept.
		const bool deselectPackageWhenClickingOtherPackage = true;

		CamProps GetCurrentCam() => new CamProps(Projection<PackageProjection>.Instance[PackageID.Value]?.PackageInfo);

		// Pairs each priced package that exists in the projection with its camera flags, so a flag
		// combination can be mapped back to a package ID.
		var packages = 
			PackagePrices.Select(p => Projection<PackageProjection>.Instance[p.PackageID]).WhereNotNull()
			.Select(p => new { Info = p, Cam = new CamProps(p.PackageInfo) }).ToArray();
		var currentCam = GetCurrentCam();

		// Works out the flag combination one row's click should lead to. From the all-in-one
		// state, a click that picks both photo and video starts from nothing selected, while other
		// clicks change only that row's pair and keep the other flags. Otherwise clicking the
		// already active pair clears it, and any other click sets it; with the flag above, a
		// result holding all options is replaced by just the clicked pair.
		void UpdatePackage(bool photo, bool video, Func<CamProps, bool, bool, CamProps> withSelection, Func<CamProps, bool> getRelevantPhoto, Func<CamProps, bool> getRelevantVideo)
		{
			var currentCam = GetCurrentCam();

			CamProps desiredCam;
			if (currentCam.HasAllOptions)
			{
				desiredCam = withSelection((photo && video) ? CamProps.NothingSelected : currentCam, photo, video);
			}
			else
			{
				if (getRelevantPhoto(currentCam) == photo && getRelevantVideo(currentCam) == video) // Clicking the same button, -> deselect.
					desiredCam = withSelection(currentCam, false, false);
				else
				{
					desiredCam = withSelection(currentCam, photo, video);
					if (deselectPackageWhenClickingOtherPackage && desiredCam.HasAllOptions)
						desiredCam = withSelection(CamProps.NothingSelected, photo, video);
				}
			}
			UpdatePackageFromProps(desiredCam);
		}

		// Same logic bound to the hand-camera pair or the outside-camera pair through the setter
		// and getter lambdas.
		void UpdateHandCam(bool photo, bool video) => UpdatePackage(photo, video, (props, a, b) => props with { HandCamPhoto = a, HandCamVideo = b }, c => c.HandCamPhoto, c => c.HandCamVideo);
		void UpdateOutsideCam(bool photo, bool video) => UpdatePackage(photo, video, (props, a, b) => props with { OutsideCamPhoto = a, OutsideCamVideo = b }, c => c.OutsideCamPhoto, c => c.OutsideCamVideo);
		void ToggleAll()
		{
			// All-in-one button toggles: from all options to none, from anything else to all.
			var desiredOptions = GetCurrentCam().HasAllOptions ? CamProps.NothingSelected : CamProps.AllSelected;
			UpdatePackageFromProps(desiredOptions);
		}

		void UpdatePackageFromProps(CamProps desiredOptions)
		{
			// Switches only when some package has exactly these flags; with no match the selection
			// stays as it was.
			var newPackageId = packages.FirstOrDefault(p => p.Cam == desiredOptions)?.Info.PackageID ?? default;
			if (newPackageId != default) PackageID.Value = newPackageId;
		}

		VNode RenderButton(bool isActive, bool isDisabled, Action? onClick, CamProps exactProps, Func<CamProps, string>? customPropText = null)
		{
			// Disabled buttons never get a click handler, and the override receives that null as
			// well.
			onClick = isDisabled ? null : onClick;

			return @override?.RenderButtonOverride is { } overriden ? overriden(isActive, isDisabled, onClick, exactProps)
				: isDisabled ? Div(W16 & Grow)
				: Div(Styles.Package & W16 & Grow & (isActive ? MarkerStyles.Selected : null) & (isDisabled ? MarkerStyles.NotInteractable : null), onClick, Text(customPropText != null ? customPropText(exactProps) : packages.FirstOrDefault(p => p.Cam == exactProps)?.Info.PackageInfo.Name));
		}

		VNode RenderOption(RowMode mode, CamProps[] camProps, Func<CamProps, bool> getRelevantPhoto, Func<CamProps, bool> getRelevantVideo, Action<bool, bool> setProps)
		{
			// While the all-in-one package is selected no row button shows as active.
			var notSelected = currentCam.HasAllOptions;

			bool IsActive(CamProps c) => !notSelected && getRelevantPhoto(currentCam) == getRelevantPhoto(c) && getRelevantVideo(currentCam) == getRelevantVideo(c);
			// An option is disabled when no package in the group has exactly its flags.
			bool IsDisabled(CamProps c) => packages.All(p => p.Cam != c);

			if (hideRowIfNoPrices && camProps.All(c => IsDisabled(c))) return null;
			// Each button reports its own photo and video flags to the row's setter.
			return RenderRow(mode, camProps.Select(c => RenderButton(IsActive(c), IsDisabled(c), () => setProps(getRelevantPhoto(c), getRelevantVideo(c)), c)).ToArray());
		}

		// The row generator gets the buttons wrapped in one fragment; without it they go into a
		// centered row.
		VNode RenderRow(RowMode mode, VNode[] buttons) => @override?.RowGenerator?.Invoke(mode, Fragment(buttons)) ?? Row(TextCenter, buttons);

		var hasAllInOnePackage = packages.Any(p => p.Cam.HasAllOptions);

		return Col(WFit & @override?.Style,
			RenderOption(RowMode.HandCam, [new(true, false, false, false), new(false, true, false, false), new(true, true, false, false)], c => c.HandCamPhoto, c => c.HandCamVideo, UpdateHandCam),
			RenderOption(RowMode.OutsideCam, [new(false, false, true, false), new(false, false, false, true), new(false, false, true, true)], c => c.OutsideCamPhoto, c => c.OutsideCamVideo, UpdateOutsideCam),
			hideRowIfNoPrices && !hasAllInOnePackage ? null : RenderRow(RowMode.AllInOne, [RenderButton(currentCam.HasAllOptions, !hasAllInOnePackage, ToggleAll, CamProps.AllSelected, _ => Translation.AllInclusive)])
		);
	}

	public VNode? RenderSelection(bool hideMarginLeft = false)
	{
		if (!IsCamOptionSelection)
		{
			return WrappingRow(
				(hideMarginLeft ? ML0 : ML2) & BgGray300 & WFit & HFit & Rounded,
				PackagePrices.Select(pp => RenderPackage(pp)));
		}
		else
		{
			return RenderCamOptionSelection(new(
				Style: BgGray300 & Rounded
			));
		}
	}

	public VNode? RenderSelectionFrontend(decimal jumpPrice, CameraOptionRenderOverride render = null)
	{
		var packageRenderMode = Projection<ConfigProjection>.Instance.UiFrontendConfig.FrontendPackageInfo.PackageRenderMode;
		var packagePriceRenderMode = Projection<ConfigProjection>.Instance.UiFrontendConfig.FrontendPackageInfo.PackagePriceRenderMode;

		// Mode None hides the selection entirely.
		if (packageRenderMode == PackageRenderMode.None) return null;

		if (IsCamOptionSelection)
		{
			// Default frontend grid: each button shows its title and the gross price for that flag
			// combination, or "-" when none is found, and each row is labelled with the translated
			// row mode.
			return RenderCamOptionSelection(render ?? new(
				Style: GapY1,
				RenderButtonOverride: (isActive, isDisabled, onClick, c) => Div(Styles.Package & W24 & Grow & (isActive ? MarkerStyles.Selected : null) & (isDisabled ? MarkerStyles.NotInteractable : null), onClick, Text(c.GetButtonTitle()), Text(CameraOptionGroupInfo?.CameraPriceInfo.GetPriceForCamSelection(c)?.GetCurrentPrice().GrossAmount.ToCurrencyString() ?? "-")),
				RowGenerator: static (mode, buttons) => Row(
					Text(RowModeTranslation.T(mode), W32 & SelfCenter),
					Row(
						Rounded & BgGray300 & TextCenter & Grow,
						buttons
					)
				)
			));
		}
		else
		{
			// Plain list: one row per package, with name and description clickable and the price
			// text on the right.
			return Col(MB4 & WFit & MLAuto & MRAuto, Fragment(PackagePrices.Select(p =>
			Row(ItemsBaseline & WFull,
			Row(WFit & Grow & CursorPointer, () => OnClick(p.PackageID, false),
				RenderPackageFrontend(p, packageRenderMode),
				RenderPackageDescriptionFrontend(p, packageRenderMode)),
			RenderPrice(p, jumpPrice, packagePriceRenderMode))
			)));
		}
	}
	
	public VNode? RenderUpsellOnlyRow()
	{
		// Packages before the original one are rendered disabled, the original and later ones stay
		// clickable; if the original package is not in the list nothing is rendered.
		var indexed = PackagePrices.WithIndex();

		var originalTuple = indexed.FirstOrDefault(f => f.item.PackageID == OriginalPackageID);
		if (originalTuple.item == null)
			return null;

		bool IsUpsell(int index) => index >= originalTuple.index;

		VNode RenderPackage((PackagePrice item, int index) ppWithIndex) => this.RenderPackage(ppWithIndex.item, !IsUpsell(ppWithIndex.index));

		return Row(Fragment(indexed.Select(RenderPackage)));
	}

	private void OnClick(AggregateID<Package> packageID, bool isDisabled)
	{
		// Disabled entries ignore clicks so the selection cannot move to them.
		if (!isDisabled) PackageID.Value = packageID;
	}

	private VNode? RenderPackageFrontend(PackagePrice packagePrice, PackageRenderMode renderMode, bool isDisabled = false)
	{
		var package = Projection<PackageProjection>.Instance[packagePrice.PackageID];
		// DescriptionOnly leaves this cell out and lets the description cell carry the text.
		if (package == null || renderMode == PackageRenderMode.DescriptionOnly) return null;

		var isSelectedStyle = PackageID.Value == packagePrice.PackageID ? MarkerStyles.Selected : null;
		var isDisabledStyle = isDisabled ? MarkerStyles.NotInteractable : null;

		// Customer-specific inline styling keyed on the package name and selection state.
		var extraStyle = GetExtraStyle((string)package.PackageInfo.Name, PackageID.Value == packagePrice.PackageID);


		var displayText = renderMode switch
		{
			PackageRenderMode.PackageAndDescription or PackageRenderMode.PackageOnly => package.PackageInfo.Name,
			PackageRenderMode.Description => package.PackageInfo.Description,
			_ => null
		};

		// Modes with a single text cell let it grow; modes with a description beside it keep a
		// fixed width.
		var widthStyle = renderMode is PackageRenderMode.PackageOnly or PackageRenderMode.Description ? Grow : Styles.W7P5C;

		return Text(displayText, Styles.Package & TextBase & widthStyle & isDisabledStyle & isSelectedStyle & TextCenter).WithCustomStyle(extraStyle);
	}

	private VNode? RenderPackageDescriptionFrontend(PackagePrice packagePrice, PackageRenderMode packageRenderMode)
	{
		var package = Projection<PackageProjection>.Instance[packagePrice.PackageID];
		if (package == null) return null;

		// PackageOnly shows no description and Description mode already shows it in the package
		// cell, so both skip this cell.
		var displayText = packageRenderMode is PackageRenderMode.PackageOnly or PackageRenderMode.Description ? null : package.PackageInfo.Description;
		if (string.IsNullOrEmpty(displayText)) return null;

		var selectedStyle = this.PackageID.Value == packagePrice.PackageID ? Styles.BgPrimaryMuted & RoundedR : null;
		return Text(displayText, TextBase & P2 & selectedStyle & Grow);
	}

	private VNode? RenderPrice(PackagePrice packagePrice, decimal jumpPrice, PackagePriceRenderMode packagePriceRenderMode)
	{
		String? priceValue = GetPriceValueString(packagePrice, jumpPrice, packagePriceRenderMode);

		var isSelectedStyle = PackageID.Value == packagePrice.PackageID ? FontSemiBold : null;

		return Text(priceValue, TextBase & P2 & MLAuto & W28 & TextEnd & isSelectedStyle);
	}

	/// <summary>
	/// Builds the price text for one row, using net or gross prices as configured. The selected row
	/// shows its full price plus jumpPrice; other rows show nothing (Invisible), their own price
	/// plus jumpPrice (Absolute), or the difference to the selected package. Example: selected 50,
	/// other 80, jump 10: selected shows "60.00", Absolute shows "90.00", relative shows "+30.00";
	/// a row costing 30 shows "-20.00", or nothing with PositiveRelative.
	/// </summary>
	private string? GetPriceValueString(PackagePrice packagePrice, decimal jumpPrice, PackagePriceRenderMode packagePriceRenderMode)
	{
		var taxUsageInfo = Projection<ConfigProjection>.Instance.UiFrontendConfig.TaxUsageInfo;

		var pg = this.PackageGroupID.Value;
		var selectedPackageGroupPrices = Projection<PackageGroupProjection>.Instance[pg]?.GetPriceForID(this.PackageID.Value);
		var selectedProductPrice = taxUsageInfo.UseNetPrices ? selectedPackageGroupPrices?.Price?.Net : selectedPackageGroupPrices?.Price?.Gross;

		// If the selected package has no price in its group the comparison base is 0.
		var currentPrice = selectedProductPrice ?? 0m;

		decimal priceAdditive = 0;
		var priceAdditiveSign = "";
		if (PackageID.Value == packagePrice.PackageID)
		{
			priceAdditive = currentPrice + jumpPrice;
		}
		else if (packagePriceRenderMode != PackagePriceRenderMode.Invisible)
		{
			var packagePriceValue = taxUsageInfo.UseNetPrices ? packagePrice.Price.Net : packagePrice.Price.Gross;

			if (packagePriceRenderMode == PackagePriceRenderMode.Absolute)
			{
				priceAdditive = packagePriceValue + jumpPrice;
			}
			else
			{
				var difference = packagePriceValue - currentPrice;
				if (packagePriceRenderMode == PackagePriceRenderMode.PositiveRelative)
				{
					priceAdditiveSign = difference < 0 ? "" : "+";
					if (difference > 0)
						priceAdditive = difference;
				}
				else
				{
					priceAdditiveSign = difference < 0 ? "-" : "+";
					priceAdditive = Math.Abs(difference);
				}
			}
		}
		// A zero amount yields no text at all, so a free selection with no jump price shows an
		// empty price cell.
		if (priceAdditive == 0) return null;

		var currencyPosition = Projection<ConfigProjection>.Instance.GeneralConfig.CurrencyDisplayPosition;
		var currency = Projection<ConfigProjection>.Instance.GeneralConfig.Currency;

		// The 00.00 format pads to two integer digits, so 5 becomes "05.00"; Trim removes spaces
		// left by an empty sign.
		if (currencyPosition == CurrencyDisplayPosition.Suffix)
			return $"{priceAdditiveSign}{priceAdditive:00.00}{currency}".Trim();
		else
			return $"{priceAdditiveSign}{currency}{priceAdditive:00.00}".Trim();
	}

	private VNode? RenderPackage(PackagePrice packagePrice, bool isDisabled = false)
	{
		var package = Projection<PackageProjection>.Instance[packagePrice.PackageID];
		if (package == null) return null;

		var isSelectedStyle = PackageID.Value == packagePrice.PackageID ? MarkerStyles.Selected : null;
		var isDisabledStyle = isDisabled ? MarkerStyles.NotInteractable : null;

		var extraStyle = GetExtraStyle((string)package.PackageInfo.Name, PackageID.Value == packagePrice.PackageID);

		return Div(Styles.Package & isSelectedStyle & isDisabledStyle, () => OnClick(package.PackageID, isDisabled), Text(package.PackageInfo.Name)).WithCustomStyle(extraStyle);
	}

	public CameraPackageInfo GetNewInfo(CameraPackageInfo? originalCameraPackageInfo)
	{
		// The stored info is reused only when it exists and neither field has changed; otherwise
		// it is rebuilt from the current package and group, passing the caller's original along.
		if (CameraPackageInfo == null || PackageID.HasChanged || PackageGroupID.HasChanged)
			return PackageID.Value.GetCameraPackageInfo(PackageGroupID.Value, originalCameraPackageInfo);

		return CameraPackageInfo!;
	}

	private string? GetExtraStyle(string name, bool selected)
	{
		// Only one configured customer gets these inline styles.
		if (Application.Instance.Customer != Customers.AlvaTro) return null;

		var opacity = "1";
		// Unselected packages get their background at 0.35 opacity.
		if (!selected) opacity = "0.35";

		var borderWidth = "3";

		// Four known package names get a gradient background; any other name gets none, and the
		// appended rules below still produce a non-null string.
		var result = name switch {
			"Bronze" => $"background: linear-gradient(10deg,rgba(255,167,64,{opacity}) 0%,rgba(112,69,39,{opacity}) 50%,rgba(255,167,64,{opacity}) 100%);",
			"Silver" => $"background: linear-gradient(10deg,rgba(215,215,221,{opacity}) 0%,rgba(161,163,164,{opacity}) 50%,rgba(215,215,221,{opacity}) 100%);",
			"Gold" => $"background: linear-gradient(10deg,rgba(254,211,142,{opacity}) 0%,rgba(214,137,47,{opacity}) 50%,rgba(254,211,142,{opacity}) 100%);",
			"Platinum" => $"background: linear-gradient(10deg,rgba(201,212,205,{opacity}) 0%,rgba(96,150,115,{opacity}) 50%,rgba(201,212,205,{opacity}) 100%);",
			_ => null
		};
		result += $"opacity: 1; border: {borderWidth}px solid transparent;";
		// For selected packages the second border declaration comes later, so under normal CSS
		// rules it replaces the transparent border set just before.
		result += selected ? $"color: white; border: {borderWidth}px solid #ae1c28;" : "color: gray;";
		return result;
	}
}
