/*
 * Builds the backend editor for the webshop frontend configuration as one root form made of nested
 * subforms, each bound to one section of the current UIFrontendConfigInfo. Every field receives a
 * getter lambda rather than a value, so it reads through getConfig when it asks for its initial
 * value instead of holding a copy taken at construction. Render stacks the subforms' cards in a
 * column. GetNewConfig builds a fresh config record by calling GetNewInfo on each subform, which
 * in turn reads the current Value of its own fields. Subforms that own child forms or lists pass
 * them to RegisterForms, while plain edit fields are not registered.
 */
#region Using Directives

using System;
using System.Linq;

using ACL.Sys;
using ACL.ES;
using ACL.MUI.Form;
using ACL.UI.React;

using BC;
using BC.Billing.Invoice;
using BC.Webshop;
using BC.Webshop.Config;
using static ACL.MUI.DOM;
using static ACL.MUI.BasicStyles;
using static ACL.NUI.Styles;
using PRM = BC.Webshop.Config.PackageRenderMode;
using PPRM = BC.Webshop.Config.PackagePriceRenderMode;

#endregion Using Directives

namespace MainApp.Webshop.Controller.Backend.Config;

/// <summary>
/// Root config form whose fields each hold the subform for one property of UIFrontendConfigInfo.
/// </summary>
internal class UIFrontendConfigForm : ConfigForm<UIFrontendConfigInfo>
{
  #region Registered Forms

  private readonly UIHeadlineForm HeadlineForm;
  private readonly UITaxUsageForm TaxForm;
  private readonly UIMiscellaneousSettingsForm MiscellaneousSettingsForm;
  private readonly UIIntentionalOverbookingSettingsForm IntentionalOverbookingForm;
  private readonly UIFrontendOrderContactForm OrderContactForm;
  private readonly UIFrontendPackageInfoForm PackageForm;
  /// <summary>
  /// Ticket, Voucher and MultipleJumps use the extended item form with recipient, gift message and
  /// product name fields. The basic item forms below have only split prices, display name and
  /// customer remark.
  /// </summary>
  private readonly UIWebshopFrontendOrderItemInfoForm Ticket;
  private readonly UIWebshopFrontendOrderItemInfoForm Voucher;
  private readonly UIWebshopFrontendOrderItemInfoForm MultipleJumps;
  private readonly UIBasicFrontendOrderItemInfoForm Aff;
  private readonly UIBasicFrontendOrderItemInfoForm TandemInstructorTraining;
  private readonly UIMoneyVoucherFrontendOrderItemInfoForm MoneyVoucher;
  private readonly UIBasicFrontendOrderItemInfoForm SportJump;
  private readonly UIBasicFrontendOrderItemInfoForm SpecialtyJump;
  private readonly UIBasicFrontendOrderItemInfoForm UnlimitedSportJump;
  private readonly UIBasicFrontendOrderItemInfoForm Event;

  #endregion Registered Forms

  /// <summary>
  /// Each subform gets a lambda that calls getConfig and then selects its section, so all of them
  /// follow whatever config getConfig currently returns.
  /// </summary>
  public UIFrontendConfigForm( Func<UIFrontendConfigInfo> getConfig ) : base( getConfig )
  {
    HeadlineForm = new( () => getConfig().Headlines );
    TaxForm = new( () => getConfig().TaxUsageInfo );
    MiscellaneousSettingsForm = new( () => getConfig().MiscellaneousSettings );
    IntentionalOverbookingForm = new( () => getConfig().IntentionalOverbookingSettings );
    OrderContactForm = new( () => getConfig().FrontendOrderContact );
    PackageForm = new( () => getConfig().FrontendPackageInfo );
    Ticket = new( () => getConfig().Ticket );
    Voucher = new( () => getConfig().Voucher );
    MultipleJumps = new( () => getConfig().MultipleJumps );
    Aff = new( () => getConfig().Aff );
    TandemInstructorTraining = new( () => getConfig().TandemInstructorTraining );
    MoneyVoucher = new( () => getConfig().MoneyVoucher );
    SportJump = new( () => getConfig().SportJump );
    SpecialtyJump = new( () => getConfig().SpecialtyJump );
    UnlimitedSportJump = new( () => getConfig().UnlimitedSportJump );
    Event = new( () => getConfig().Event );

    // All sixteen subforms are registered here, and each also appears in Render and GetNewConfig.
    // A new subform must be added in all four places.
    RegisterForms( HeadlineForm, TaxForm, MiscellaneousSettingsForm, IntentionalOverbookingForm, OrderContactForm, PackageForm, Ticket, Voucher, MultipleJumps, Aff, TandemInstructorTraining, MoneyVoucher, SportJump, SpecialtyJump, UnlimitedSportJump, Event );
  }

  /// <summary>
  /// The order of arguments is the on-screen card order. Item forms take their card title as an
  /// argument because several of them share one form class.
  /// </summary>
  public override VNode Render()
  {
    return Col( WFit & ML4,
      HeadlineForm.Render(),
      TaxForm.Render(),
      MiscellaneousSettingsForm.Render(),
      IntentionalOverbookingForm.Render(),
      OrderContactForm.Render(),
      PackageForm.Render(),
      Ticket.Render( "Ticket" ),
      Voucher.Render( Translation.Voucher ),
      MultipleJumps.Render( InternationalString.T( "Multiple jumps", "Mehrere Sprünge" ) ),
      Aff.Render( Tr.Aff ),
      TandemInstructorTraining.Render( Tr.TandemInstructorTrainingJump ),
      MoneyVoucher.Render( Translation.MoneyVoucher ),
      SportJump.Render( Tr.SportJump ),
      SpecialtyJump.Render( Tr.SpecialtyJump ),
      UnlimitedSportJump.Render( Tr.UnlimitedSportJumps ),
      Event.Render( Tr.Event )
    );
  }

  /// <summary>
  /// The arguments are positional for the UIFrontendConfigInfo constructor. MoneyVoucher comes
  /// right after Voucher here, which differs from the card order in Render. When inserting a
  /// section, follow the constructor's parameter order, not the visual order.
  /// </summary>
  protected override UIFrontendConfigInfo GetNewConfig() => new(
    HeadlineForm.GetNewInfo(),
    TaxForm.GetNewInfo(),
    MiscellaneousSettingsForm.GetNewInfo(),
    IntentionalOverbookingForm.GetNewInfo(),
    OrderContactForm.GetNewInfo(),
    PackageForm.GetNewInfo(),
    Ticket.GetNewInfo(),
    Voucher.GetNewInfo(),
    MoneyVoucher.GetNewInfo(),
    MultipleJumps.GetNewInfo(),
    Aff.GetNewInfo(),
    TandemInstructorTraining.GetNewInfo(),
    SportJump.GetNewInfo(),
    SpecialtyJump.GetNewInfo(),
    UnlimitedSportJump.GetNewInfo(),
    Event.GetNewInfo()
  );

  /// <summary>
  /// Edits six localized headline texts. Each must pass the NoWhiteSpaceString check, and all are
  /// edited through one shared language picker.
  /// </summary>
  class UIHeadlineForm : Form
  {
    private readonly LanguagePicker Language;

    private readonly LocalizableStringEditField Location;
    private readonly LocalizableStringEditField Quantity;
    private readonly LocalizableStringEditField AppointmentDate;
    private readonly LocalizableStringEditField AppointmentTime;
    private readonly LocalizableStringEditField Remark;
    private readonly LocalizableStringEditField DiscountMoneyVoucher;

    public UIHeadlineForm( Func<Headlines> getEntry ) : base( false )
    {
      // The selectable languages are read once, at construction, from the general config of the
      // ConfigProjection singleton.
      Language = new( Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages );

      Location = new( () => getEntry().Location, Language, ErroneousState.NoWhiteSpaceString );
      Quantity = new( () => getEntry().Quantity, Language, ErroneousState.NoWhiteSpaceString );
      AppointmentDate = new( () => getEntry().AppointmentDate, Language, ErroneousState.NoWhiteSpaceString );
      AppointmentTime = new( () => getEntry().AppointmentTime, Language, ErroneousState.NoWhiteSpaceString );
      Remark = new( () => getEntry().Remark, Language, ErroneousState.NoWhiteSpaceString );
      DiscountMoneyVoucher = new( () => getEntry().DiscountMoneyVoucher, Language, ErroneousState.NoWhiteSpaceString );
    }

    public VNode Render()
    {
      return Col( CardChild & WFull & PX4 & PY2,
        H4( InternationalString.T( "Headlines in frontend", "Überschriften im Frontend" ), PL2 ),
        Language.Render(),
        Row(
          Location.Render( Translation.SelectLocation ),
          Quantity.Render( Translation.SelectQuantity )
        ),
        Row(
          AppointmentDate.Render( Translation.SelectDate ),
          AppointmentTime.Render( Translation.SelectTime )
        ),
        Row(
          Remark.Render( Tr.Remark ),
          DiscountMoneyVoucher.Render( InternationalString.T( "Discount/Money voucher input", "Discount/Geldgutscheininput" ) )
        )
      );
    }

    /// <summary>
    /// Positional arguments: Location, Quantity, AppointmentDate, AppointmentTime, Remark and
    /// DiscountMoneyVoucher, in the Headlines constructor's order.
    /// </summary>
    public Headlines GetNewInfo() => new(
      Location.Value,
      Quantity.Value,
      AppointmentDate.Value,
      AppointmentTime.Value,
      Remark.Value,
      DiscountMoneyVoucher.Value
    );
  }

  /// <summary>
  /// Single toggle that decides whether net prices are used. It is saved as a TaxUsageInfo.
  /// </summary>
  class UITaxUsageForm : Form
  {
    private readonly BoolEditField UseNetPrices;
    public UITaxUsageForm( Func<TaxUsageInfo> getEntry ) : base( false )
    {
      UseNetPrices = new( () => getEntry().UseNetPrices );
    }

    public VNode Render()
    {
      return Row( CardChild & WFull & PX4 & PY2,
        UseNetPrices.Render( InternationalString.T( "Use net prices", "Nettopreise verwenden" ) )
      );
    }

    public TaxUsageInfo GetNewInfo() => new(
      UseNetPrices.Value
    );
  }

  /// <summary>
  /// Mixed settings: a maximum ticket count, a VAT display toggle, an initials-validation toggle
  /// with its localized display name, and a shipping fee.
  /// </summary>
  class UIMiscellaneousSettingsForm : Form
  {
    private readonly LanguagePicker Language;

    private readonly EditField<int> MaximumTicketQuantity;
    private readonly BoolEditField ShowVatAmountsInTotalAmountRender;
    private readonly BoolEditField UseInitialsValidation;
    private readonly LocalizableStringEditField DisplayName;
    private readonly PriceEditField ShippingFee;

    public UIMiscellaneousSettingsForm( Func<MiscellaneousSettings> getEntry ) : base( false )
    {
      Language = new( Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages );

      // The text input is converted with int.Parse.
      MaximumTicketQuantity = new( () => getEntry().MaximumTicketQuantity, int.Parse );
      ShowVatAmountsInTotalAmountRender = new( () => getEntry().ShowVatAmountsInTotalAmountRender );
      UseInitialsValidation = new( () => getEntry().UseInitialsValidation );
      // The validator checks UseInitialsValidation each time it runs. With the toggle off it
      // returns ErroneousState.False instead of running the whitespace check, so a blank name is
      // only flagged while initials validation is on.
      DisplayName = new( () => getEntry().DisplayName, Language, s => UseInitialsValidation.Value ? ErroneousState.NoWhiteSpaceString( s ) : ErroneousState.False );
      // The shipping fee text is converted by PriceInfo.MoneyRoundingFromString, not by a plain
      // decimal parse.
      ShippingFee = new( () => getEntry().ShippingFee, PriceInfo.MoneyRoundingFromString );
    }

    public VNode Render()
    {
      // With initials validation off, the display name field is still rendered but gets the
      // Invisible style. Its value is still saved by GetNewInfo.
      Style hiddenStyle = UseInitialsValidation.Value ? null : NUI.Styles.Invisible;
      return Col( CardChild & WFull & PX4 & PY2 & ItemsBaseline,
        Row(
          MaximumTicketQuantity.Render( InternationalString.T( "Maximum ticket quantity", "Maximale Ticketanzahl" ) ),
          ShowVatAmountsInTotalAmountRender.Render( InternationalString.T( "Show vat amount in total amount render", "Steuer unter Gesamtbetrag anzeigen" ) )
        ),
        Row( ItemsBaseline,
          UseInitialsValidation.Render( InternationalString.T( "Use initials to validate payments", "Initialen für Validierung benutzen" ) ),
          DisplayName.Render( DisplayNameLabel, hiddenStyle )
        ),
        ShippingFee.Render( Translation.Shipping )
      );
    }

    public MiscellaneousSettings GetNewInfo() => new(
      MaximumTicketQuantity.Value,
      ShowVatAmountsInTotalAmountRender.Value,
      UseInitialsValidation.Value,
      DisplayName.Value,
      ShippingFee.Value
    );
  }

  /// <summary>
  /// Edits the intentional overbooking rules: a disabled-slot toggle plus a variable list of
  /// quantity/slot pairs.
  /// </summary>
  class UIIntentionalOverbookingSettingsForm : Form
  {
    private readonly BoolEditField UseDisabledSlots;
    private readonly FormList<UIOverbookingSettingForm> SettingsPerQuantity;

    public UIIntentionalOverbookingSettingsForm( Func<IntentionalOverbookingSettings> getEntry ) : base( false )
    {
      // getEntry may return null here, for example when the config has no overbooking section. The
      // toggle then starts as false.
      UseDisabledSlots = new( () => getEntry()?.UseDisabledSlots ?? false );
      // Each existing setting becomes its own row form, whose lambda captures that single entry.
      // When getEntry returns null, the lambda yields null instead of a sequence.
      SettingsPerQuantity = new( () => getEntry()?.SettingsPerQuantity.Select( spq => new UIOverbookingSettingForm( () => spq ) ) );

      // Only the list is registered. UseDisabledSlots is a plain field and is read directly in
      // GetNewInfo.
      RegisterForm( SettingsPerQuantity );
    }

    /// <summary>
    /// The Add button appends a row seeded with an OverbookingSetting of 0 and 0. Each Remove
    /// button removes the exact row form it was rendered with, so other rows keep their edits.
    /// </summary>
    public VNode Render()
    {
      return Col( CardChild & WFull & PX4 & PY2,
        UseDisabledSlots.Render( InternationalString.T( "Use disabled slots", "Deaktivierte Zeitslots nutzen" ) ),
        Row( ItemsBaseline,
          H4( InternationalString.T( "Amount of slots to use for a ticket booking of this size", "Menge an Slots, die maximal für eine Buchung dieser Größe genutzt werden dürfen" ), PL1 ),
          IconButton( IconButtonType.Add, () => SettingsPerQuantity.Add( new UIOverbookingSettingForm( () => new( 0, 0 ) ) ) )
        ),
        Fragment( SettingsPerQuantity.Select( spq => Row( ItemsCenter,
          spq.Render(),
          IconButton( IconButtonType.Remove, () => SettingsPerQuantity.Remove( spq ) )
        ) ) )
      );
    }

    /// <summary>
    /// Rows are collected in their current list order, including rows added or removed since
    /// loading.
    /// </summary>
    public IntentionalOverbookingSettings GetNewInfo() => new(
      UseDisabledSlots.Value,
      [.. SettingsPerQuantity.Select( spq => spq.GetNewInfo() )]
    );
  }

  /// <summary>
  /// One row of the overbooking list: a booking quantity and the number of slots it may use. Both
  /// are parsed as int and checked with NoLower1Number.
  /// </summary>
  class UIOverbookingSettingForm : Form
  {
    private readonly EditField<int> Quantity;
    private readonly EditField<int> SlotsToLookAt;

    public UIOverbookingSettingForm( Func<OverbookingSetting> getEntry ) : base( false )
    {
      Quantity = new( () => getEntry().Quantity, int.Parse, ErroneousState.NoLower1Number );
      SlotsToLookAt = new( () => getEntry().AllowedSlotsToLookAt, int.Parse, ErroneousState.NoLower1Number );
    }

    public VNode Render()
    {
      return Row( CardSubChild,
        Quantity.Render( Translation.Quantity ),
        SlotsToLookAt.Render( InternationalString.T( "Maximum amount of slots to use", "Maximalanzahl an zu verwendenden Zeitslots" ) )
      );
    }

    public OverbookingSetting GetNewInfo() => new(
      Quantity.Value,
      SlotsToLookAt.Value
    );
  }

  /// <summary>
  /// Chooses how packages and their prices are shown, through two enum pickers.
  /// </summary>
  class UIFrontendPackageInfoForm : Form
  {
    /// <summary>
    /// PRM and PPRM are the aliases declared in the using directives for the two render-mode enums.
    /// </summary>
    private readonly EditField<PRM> PackageRenderMode;
    private readonly EditField<PPRM> PackagePriceRenderMode;

    public UIFrontendPackageInfoForm( Func<FrontendPackageInfo> getEntry ) : base( false )
    {
      // No parser is given, because these fields are edited through EnumPicker rather than their
      // own Render.
      PackageRenderMode = new( () => getEntry().PackageRenderMode );
      PackagePriceRenderMode = new( () => getEntry().PackagePriceRenderMode );
    }

    public VNode Render()
    {
      return Row( ItemsBaseline & CardChild & WFull & PX4 & PY2,
        H4( InternationalString.T( "Package display mode", "Paketanzeigemodus" ) ),
        EnumPicker( PackageRenderMode ),
        H4( InternationalString.T( "Package price display mode", "Paketpreisanzeigemodus" ) ),
        EnumPicker( PackagePriceRenderMode )
      );
    }

    public FrontendPackageInfo GetNewInfo() => new(
      PackageRenderMode.Value,
      PackagePriceRenderMode.Value
    );
  }

  /// <summary>
  /// Base card for one order item type. Subclasses add fields by overriding AdditionalContent and
  /// GetNewInfo.
  /// </summary>
  class UIBasicFrontendOrderItemInfoForm : Form
  {
    protected readonly LanguagePicker Language;

    protected readonly BoolEditField SplitPrices;
    protected readonly LocalizableStringEditField DisplayName;
    protected readonly BoolEditField AllowCustomerRemark;

    public UIBasicFrontendOrderItemInfoForm( Func<BasicFrontendOrderItemInfo> getEntry ) : base( false )
    {
      // Each getter tolerates a null entry, falling back to false or a null display name. Item
      // types missing from the config therefore open with empty values.
      SplitPrices = new( () => getEntry()?.ShowSplitPrices ?? false );
      // Language must be assigned before DisplayName, because DisplayName's constructor receives
      // it. Swapping these lines would pass null.
      Language = new( Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages );
      DisplayName = new( () => getEntry()?.DisplayName, Language, ErroneousState.NoWhiteSpaceString );
      AllowCustomerRemark = new( () => getEntry()?.AllowCustomerRemark ?? false );
    }

    /// <summary>
    /// The title comes from the root form's Render. AdditionalContent is placed last, so subclass
    /// fields appear below the shared ones.
    /// </summary>
    public VNode Render( string title )
    {
      return Col( CardChild & WFull & PX4 & PY2,
        H4( title ),
        Language.Render(),
        SplitPrices.Render( InternationalString.T( "Use split prices for jumps and packages", "Preise für Sprünge und Pakte aufteilen" ) ),
        DisplayName.Render( DisplayNameLabel ),
        AllowCustomerRemark.Render( InternationalString.T( "Allow customers to make a remark while ordering online", "Kunden erlauben einen Kommentar bei der Buchung im Frontend zu hinterlassen" ) ),
        AdditionalContent()
      );
    }

    /// <summary>
    /// Returns null by default, so the basic card adds nothing after the shared fields.
    /// </summary>
    protected virtual VNode AdditionalContent() => null;

    /// <summary>
    /// Virtual so that subclasses can return their derived info type with the extra values
    /// included.
    /// </summary>
    public virtual BasicFrontendOrderItemInfo GetNewInfo() => new(
      SplitPrices.Value,
      DisplayName.Value,
      AllowCustomerRemark.Value
    );
  }

  /// <summary>
  /// Extends the basic item card with recipient name fields, gift message settings and a product
  /// name override.
  /// </summary>
  class UIWebshopFrontendOrderItemInfoForm : UIBasicFrontendOrderItemInfoForm
  {
    protected readonly UIFrontendValueForm RecipientFirstName;
    protected readonly UIFrontendValueForm RecipientLastName;
    protected readonly UIGiftMessageInfoForm GiftMessageForm;
    protected readonly LocalizableStringEditField ProductNameOverride;


    /// <summary>
    /// The getter converts to the base constructor's Func of the base info type through Func's
    /// covariance. The base constructor runs first, so Language is already set when the fields
    /// below use it.
    /// </summary>
    public UIWebshopFrontendOrderItemInfoForm( Func<WebshopFrontendOrderItemInfo> getEntry ) : base( getEntry )
    {
      // A null entry falls back to default for the recipient settings.
      RecipientFirstName = new( () => getEntry()?.RecipientFirstName ?? default, Language );
      RecipientLastName = new( () => getEntry()?.RecipientLastName ?? default, Language );
      // A null entry falls back to GiftMessageInfo.Default.
      GiftMessageForm = new( () => getEntry()?.GiftMessageInfo ?? GiftMessageInfo.Default, Language );
      ProductNameOverride = new( () => getEntry()?.ProductNameOverride, Language );

      // The three nested forms are registered, but ProductNameOverride is a plain field.
      RegisterForms( RecipientFirstName, RecipientLastName, GiftMessageForm );
    }

    protected override VNode AdditionalContent()
    {
      return Fragment(
        RecipientFirstName.Render( Translation.FirstName ),
        RecipientLastName.Render( Translation.LastName ),
        GiftMessageForm.Render(),
        Row( ItemsBaseline,
          H4( InternationalString.T( "Product name override for online appointment change", "Produktnamenüberschreibung bei Online-Terminänderung" ) ),
          ProductNameOverride.Render( InternationalString.T( "Product name override", "Produktnamenüberschreibung" ) )
        )
      );
    }

    /// <summary>
    /// Covariant override. The three base values come first, followed by the recipient names, the
    /// gift message and the product name override.
    /// </summary>
    public override WebshopFrontendOrderItemInfo GetNewInfo() => new(
      SplitPrices.Value,
      DisplayName.Value,
      AllowCustomerRemark.Value,
      RecipientFirstName.GetNewInfo(),
      RecipientLastName.GetNewInfo(),
      GiftMessageForm.GetNewInfo(),
      ProductNameOverride.Value
    );

  }

  /// <summary>
  /// The primary constructor parameters are captured by the field initializers below, so all text
  /// fields share the item card's language picker.
  /// </summary>
  class UIGiftMessageInfoForm( Func<GiftMessageInfo> getEntry, LanguagePicker language ) : Form( false )
  {
    private readonly BoolEditField ShowGiftMessage = new( () => getEntry().ShowGiftMessage );
    private readonly LocalizableStringEditField MessageDisplayName = new( () => getEntry().MessageDisplayName, language );
    private readonly LocalizableStringEditField SendCheckboxDisplayName = new( () => getEntry().SendCheckboxDisplayName, language );
    private readonly LocalizableStringEditField EmailAddressDisplayName = new( () => getEntry().EmailAddressDisplayName, language );

    public VNode Render()
    {
      // When ShowGiftMessage is off, the three text fields become invisible but stay in the
      // layout, and their values are still saved.
      Style hiddenStyle = ShowGiftMessage.Value ? null : NUI.Styles.Invisible;

      return Row( ItemsBaseline,
        ShowGiftMessage.Render( InternationalString.T( "Show gift message to recipient", "Nachricht an Empfänger des Gutscheins anzeigen" ) ),
        MessageDisplayName.Render( InternationalString.T( "Message display name", "Anzeigename der Nachricht" ), hiddenStyle ),
        SendCheckboxDisplayName.Render( InternationalString.T( "Display name of checkbox to send the message", "Anzeigename der Checkbox für das Senden der Nachricht" ), hiddenStyle ),
        EmailAddressDisplayName.Render( InternationalString.T( "Email display name", "Anzeigename der Email" ), hiddenStyle )
      );
    }

    public GiftMessageInfo GetNewInfo() => new(
      ShowGiftMessage.Value,
      MessageDisplayName.Value,
      SendCheckboxDisplayName.Value,
      EmailAddressDisplayName.Value
    );
  }

  /// <summary>
  /// Money voucher card: the full webshop item card plus a custom-amount option and a list of fixed
  /// voucher amounts.
  /// </summary>
  class UIMoneyVoucherFrontendOrderItemInfoForm : UIWebshopFrontendOrderItemInfoForm
  {
    private readonly BoolEditField ShowCustomAmount;
    private readonly EditField<decimal> MinimumAmount;
    private readonly EditFieldList<EditField<decimal>> AllowedValues;
    private readonly LocalizableStringEditField CustomDisplayName;

    public UIMoneyVoucherFrontendOrderItemInfoForm( Func<FrontendMoneyVoucherOrderItemInfo> getEntry ) : base( getEntry )
    {
      // Unlike the base class getters, these call getEntry() without a null fallback.
      ShowCustomAmount = new( () => getEntry().ShowCustomAmount );
      MinimumAmount = new( () => getEntry().MinimumAmount, decimal.Parse, ErroneousState.NoLower1Number );
      // Each configured amount becomes its own decimal field capturing that amount, parsed with
      // decimal.Parse and checked with NoLower1Number.
      AllowedValues = new( () => getEntry().AllowedValues.Select( av => new EditField<decimal>( () => av, decimal.Parse, ErroneousState.NoLower1Number ) ) );
      CustomDisplayName = new( () => getEntry().CustomDisplayName, Language );

      // Registers the amount list in addition to the nested forms that the base constructor
      // already registered.
      RegisterForms( AllowedValues );
    }

    /// <summary>
    /// The base content comes first, so recipient and gift fields appear above the voucher fields.
    /// MinimumAmount and CustomDisplayName are left out entirely when ShowCustomAmount is off,
    /// rather than styled invisible, yet GetNewInfo still saves their values. New amount rows start
    /// at decimal.Zero.
    /// </summary>
    protected override VNode AdditionalContent()
    {
      return Fragment(
        base.AdditionalContent(),
        Row( ItemsBaseline,
          ShowCustomAmount.Render( InternationalString.T( "Show custom gift certificate amount", "Geldgutschein mit benutzerdefiniertem Wert anbieten" ) ),
          ShowCustomAmount.Value ? Fragment(
            MinimumAmount.Render( InternationalString.T( "Minimum custom amount", "Minimalwert bei benutzerdefiniertem Wert" ) ),
            CustomDisplayName.Render( InternationalString.T( "Custom amount display name", "Anzeigename bei benutzerdefinertem Wert" ) )
          ) : null
        ),
        Row( ItemsBaseline,
          H4( InternationalString.T( "Gift certificate amounts", "Geldgutscheinwerte" ) ),
          IconButton( IconButtonType.Add, () => AllowedValues.Add( new EditField<decimal>( () => decimal.Zero, decimal.Parse, ErroneousState.NoLower1Number ) ) )
        ),
        Fragment( AllowedValues.Select( av => Row( ItemsBaseline,
          av.Render( InternationalString.T( "Amount", "Wert" ) ),
          IconButton( IconButtonType.Remove, () => AllowedValues.Remove( av ) )
        ) ) )
      );
    }

    /// <summary>
    /// CustomDisplayName is the third argument, between DisplayName and AllowCustomerRemark, which
    /// differs from the base class order. The amounts are saved in their current list order.
    /// </summary>
    public override FrontendMoneyVoucherOrderItemInfo GetNewInfo() => new(
      SplitPrices.Value,
      DisplayName.Value,
      CustomDisplayName.Value,
      AllowCustomerRemark.Value,
      RecipientFirstName.GetNewInfo(),
      RecipientLastName.GetNewInfo(),
      GiftMessageForm.GetNewInfo(),
      ProductNameOverride.Value,
      ShowCustomAmount.Value,
      MinimumAmount.Value,
      [.. AllowedValues.Select( av => av.Value )]
    );
  }

  /// <summary>
  /// Configures the eight contact fields shown when ordering online. Each field is a
  /// UIFrontendValueForm, and all of them share this card's language picker.
  /// </summary>
  class UIFrontendOrderContactForm : Form
  {
    private readonly LanguagePicker Language;

    private readonly UIFrontendValueForm OrderContactCompany;
    private readonly UIFrontendValueForm OrderContactFirstName;
    private readonly UIFrontendValueForm OrderContactLastName;
    private readonly UIFrontendValueForm OrderContactEmail;
    private readonly UIFrontendValueForm OrderContactPhoneNumber;
    private readonly UIFrontendValueForm OrderContactAddress;
    private readonly UIFrontendValueForm OrderContactZip;
    private readonly UIFrontendValueForm OrderContactCity;

    public UIFrontendOrderContactForm( Func<FrontendOrderContact> getEntry ) : base( false )
    {
      Language = new( Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages );
      OrderContactCompany = new( () => getEntry().OrderContactCompany, Language );
      OrderContactFirstName = new( () => getEntry().OrderContactFirstName, Language );
      OrderContactLastName = new( () => getEntry().OrderContactLastName, Language );
      OrderContactEmail = new( () => getEntry().OrderContactEmail, Language );
      OrderContactPhoneNumber = new( () => getEntry().OrderContactPhoneNumber, Language );
      OrderContactAddress = new( () => getEntry().OrderContactAddress, Language );
      OrderContactZip = new( () => getEntry().OrderContactZip, Language );
      OrderContactCity = new( () => getEntry().OrderContactCity, Language );

      RegisterForms( OrderContactCompany, OrderContactFirstName, OrderContactLastName, OrderContactEmail, OrderContactPhoneNumber, OrderContactAddress, OrderContactZip, OrderContactCity );
    }

    /// <summary>
    /// Language.Render() sits above the value rows, and the picker is shared by every row's display
    /// name.
    /// </summary>
    public VNode Render()
    {
      return Col( CardChild & WFull & PX4 & PY2,
        H4( InternationalString.T( "Contact values, which are displayed when ordering online", "Kontaktdaten, die bei der Bestellung in angezeigt werden" ) ),
        Language.Render(),
        OrderContactCompany.Render( Translation.Company ),
        OrderContactFirstName.Render( Translation.FirstName ),
        OrderContactLastName.Render( Translation.LastName ),
        OrderContactEmail.Render( Translation.Email ),
        OrderContactPhoneNumber.Render( Translation.PhoneNumber ),
        OrderContactAddress.Render( Translation.Address ),
        OrderContactZip.Render( Translation.ZipCode ),
        OrderContactCity.Render( Translation.City )
      );
    }

    public FrontendOrderContact GetNewInfo() => new(
      OrderContactCompany.GetNewInfo(),
      OrderContactFirstName.GetNewInfo(),
      OrderContactLastName.GetNewInfo(),
      OrderContactEmail.GetNewInfo(),
      OrderContactPhoneNumber.GetNewInfo(),
      OrderContactAddress.GetNewInfo(),
      OrderContactZip.GetNewInfo(),
      OrderContactCity.GetNewInfo()
    );
  }

  /// <summary>
  /// One configurable frontend input: whether it is shown, whether it is mandatory, and its
  /// localized label.
  /// </summary>
  class UIFrontendValueForm : Form
  {
    private readonly BoolEditField Show;
    private readonly BoolEditField Mandatory;
    private readonly LocalizableStringEditField DisplayName;

    public UIFrontendValueForm( Func<ShowFrontendValues> getEntry, LanguagePicker language ) : base( false )
    {
      Show = new( () => getEntry().ShowRender );
      Mandatory = new( () => getEntry().MakeItMandatory );
      // The display name is validated only while Show is on, so a hidden field may keep a blank
      // label.
      DisplayName = new( () => getEntry().DisplayName, language, s => Show.Value ? ErroneousState.NoWhiteSpaceString( s ) : ErroneousState.False );
    }

    public VNode Render( string title )
    {
      // With Show off, the label and the mandatory checkbox stay in the layout but are invisible.
      // The label also gets extra bottom padding (PB8).
      Style hiddenStyle = Show.Value ? null : NUI.Styles.Invisible;
      return Row( ItemsCenter,
        H4( title ),
        Show.Render( InternationalString.T( "Show in frontend", "Im Frontend anzeigen" ) ),
        DisplayName.Render( DisplayNameLabel, hiddenStyle ).AndStyle( NUI.Styles.PB8 ),
        Mandatory.Render( InternationalString.T( "Mandatory field", "Pflichtangabe" ), hiddenStyle )
      );
    }

    /// <summary>
    /// When Show is off, everything typed into the row is discarded. For example, Show off with
    /// Mandatory on and label "Firma" saves default rather than (false, true, "Firma").
    /// </summary>
    public ShowFrontendValues GetNewInfo()
      => Show.Value ? new( Show.Value, Mandatory.Value, DisplayName.Value ) : default;
  }

  /// <summary>
  /// Shared label for the display name fields in the nested forms.
  /// </summary>
  private static InternationalString DisplayNameLabel = InternationalString.T( "Display name", "Anzeigename" );
}
