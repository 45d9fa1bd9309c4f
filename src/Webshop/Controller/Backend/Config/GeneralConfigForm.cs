/*
 * Builds the backend editor for the webshop's general settings. The constructor creates one edit
 * field or subform per setting, each seeded through a getter on the current config. Render lays
 * these out in five cards, and GetNewConfig reads every field's current value back into a new
 * GeneralConfigInfo. Composite pieces (payment due date, business invoice, waiver-type toggles and
 * the language list) are passed to RegisterForms and return their values through GetInfo or their
 * own fields. Some validators read sibling fields, so their result depends on what else is being
 * edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.Webshop;
using BC.Webshop.Config;
using VTurnIt.Waiver.Api;

namespace MainApp.Webshop.Controller.Backend.Config
{
	internal partial class GeneralConfigForm : ConfigForm<GeneralConfigInfo>
	{
		/// <summary>
		/// One field per setting. Each is seeded from the config getter and read back in
		/// GetNewConfig, so a new setting needs a field, a constructor line, a Render entry and a
		/// constructor argument in GetNewConfig.
		/// </summary>
		private readonly EditField<string> Currency;
		private readonly EditField<CurrencyDisplayPosition> CurrencyDisplayPosition;

		private readonly EditField<AltitudeUnit> DefaultAltitudeUnit;
		private readonly EditField<int> DefaultAltitude;
		private readonly EditField<WeightUnit> DefaultWeightUnit;
		private readonly TimeSpanEditField DefaultTandemSlotDuration;
		private readonly PaymentDueDateForm PaymentDueDate;
		private readonly EditFieldList<EditField<Languages>> LanguagePickerLanguages;
		private readonly EditField<string> BaseURL;
		private readonly EditField<int> ExpirationWarningPeriod;
		private readonly BoolEditField IncludeRemovedOrderItemsInSearch;
		private readonly BoolEditField UseOldDepositValueIfPaymentReceived;
		private readonly BoolEditField DayViewIsChangeableWhileRescheduling;
		private readonly BoolEditField AutoSelectFittingTandemProductInBackend;
		private readonly BoolEditField AutoExpandManualMessageContent;
		private readonly BoolEditField TicketExpirationCannotBeAfterVoucherExpiration;
		private readonly BoolEditField TicketExpirationCannotBeBeforeVoucherExpiration;
		private readonly BoolEditField RemoveNoShowAppointments;
		private readonly BoolEditField CanRevertInvoice;
		private readonly FormList<EnabledWaiverTypeForm> EnabledWaiverTypesForSearch;
		private readonly EditField<PackagePriceCalculationType> PackagePriceCalculationType;
		private readonly BusinessInvoiceForm BusinessInvoice;

		public GeneralConfigForm(Func<GeneralConfigInfo> getConfig) : base(getConfig)
		{
			// The second argument turns typed text into the value (identity here, int.Parse for
			// numbers) and the third validates it. Because the comparison is lifted, null gives
			// false and so counts as too long: "EUR" (3) passes, "EURO" (4) and null both report
			// CurrencyTooLong.
			Currency = new EditField<string>(() => getConfig().Currency, s => s,
				s => s?.Length < 4 ? ErroneousState.False : new ErroneousState(true, Translation.CurrencyTooLong));
			// Enum-backed fields are chosen from pickers, not typed, and pass null for both
			// conversion and validation.
			CurrencyDisplayPosition = new EditField<CurrencyDisplayPosition>
				(() => getConfig().CurrencyDisplayPosition, null, null);


			DefaultAltitudeUnit = new EditField<AltitudeUnit>(() => getConfig().DefaultAltitudeUnit, null, null);
			// Typed text is converted with int.Parse; no range check is attached, unlike
			// NumberOfDays in the due-date subform.
			DefaultAltitude = new EditField<int>(() => getConfig().DefaultAltitude, int.Parse, null);
			DefaultWeightUnit = new EditField<WeightUnit>(() => getConfig().DefaultWeightUnit, null, null);
			// The duration is validated by ErroneousState.NotZeroOrNegativeTimeSpan and is shown
			// with RenderFormattedTimeSpan in the miscellaneous card.
			DefaultTandemSlotDuration = new TimeSpanEditField(() => getConfig().DefaultTandemSlotDuration,
				ErroneousState.NotZeroOrNegativeTimeSpan);

			// Each stored language becomes its own picker field whose getter captures that
			// language, so rows can be reordered or removed independently. Every seeded row is
			// checked by AssertValidLanguage.
			LanguagePickerLanguages = new EditFieldList<EditField<Languages>>(() =>
				getConfig().LanguagePickerLanguages.Select(l => new EditField<Languages>(() => l, null, AssertValidLanguage)));
			
			PaymentDueDate = new PaymentDueDateForm(() => GetConfig().PaymentDueDate);
			BaseURL = new EditField<string>(() => GetConfig().BaseURL, s => s, null);
			ExpirationWarningPeriod = new EditField<int>(() => GetConfig().ExpirationWarningPeriod, int.Parse, null);
			IncludeRemovedOrderItemsInSearch = new BoolEditField(() => GetConfig().IncludeRemovedOrderItemsInSearch);
			DayViewIsChangeableWhileRescheduling = new BoolEditField(() => GetConfig().DayViewIsChangeableWhileRescheduling);
			AutoSelectFittingTandemProductInBackend = new BoolEditField(() => GetConfig().AutoSelectFittingTandemProductInBackend);
			AutoExpandManualMessageContent = new BoolEditField(() => GetConfig().AutoExpandManualMessageContent);
			TicketExpirationCannotBeAfterVoucherExpiration =
				new BoolEditField(() => GetConfig().ExpirationSetting.TicketExpirationCannotBeAfterVoucherExpiration);
			TicketExpirationCannotBeBeforeVoucherExpiration =
				new BoolEditField(() => GetConfig().ExpirationSetting.TicketExpirationCannotBeBeforeVoucherExpiration);
			RemoveNoShowAppointments = new BoolEditField(() => GetConfig().RemoveNoShowAppointments);
			CanRevertInvoice = new BoolEditField(() => GetConfig().CanRevertInvoice);
			// One toggle per WaiverType except None. A toggle starts checked when the saved array
			// contains its type, and a null array leaves every toggle unchecked.
			EnabledWaiverTypesForSearch =
				new FormList<EnabledWaiverTypeForm>(() => Enum.GetValues<WaiverType>().Except([WaiverType.None]).Select(t =>
					new EnabledWaiverTypeForm(t,
						() => GetConfig().EnabledWaiverTypesForContactSearch?.Contains(t) ?? false
					)));
			PackagePriceCalculationType = new EditField<PackagePriceCalculationType>(
				() => GetConfig().PackagePriceCalculationType, null, null);
			UseOldDepositValueIfPaymentReceived = new BoolEditField(() => GetConfig().UseOldDepositValueIfPaymentReceived);
			// The subform receives only the BusinessInvoiceSetting slice of the config and
			// supplies a new one through its GetInfo.
			BusinessInvoice = new BusinessInvoiceForm(() => getConfig().BusinessInvoiceSetting);
			
			// Only the composite children go to RegisterForms; the plain edit fields are held
			// directly and read in GetNewConfig.
			RegisterForms(PaymentDueDate, LanguagePickerLanguages, EnabledWaiverTypesForSearch, BusinessInvoice);
		}

		/// <summary>
		/// Rejects None, and rejects a language held by two or more rows: Skip(1).Any() is true
		/// once a second match exists. For rows [German, English, German], both German rows are
		/// flagged and English passes. Because the check scans the live list, editing one row can
		/// change whether another row is valid.
		/// </summary>
		private ErroneousState AssertValidLanguage(Languages language)
		{
			if (language == Languages.None) return new ErroneousState(true, Translation.LanguageCannotBeNone);
			if (LanguagePickerLanguages.Where(f => f.Value == language).Skip(1).Any())
				return new ErroneousState(true, Translation.LanguageListedTwice);

			return ErroneousState.False;
		}

		/// <summary>
		/// Cards appear in this order: units and currency, backend and search, expirations and due
		/// date, miscellaneous, then the editable language list.
		/// AutoSelectFittingTandemProductInBackend has no control here, so its loaded value passes
		/// through GetNewConfig unchanged.
		/// </summary>
		public override VNode Render()
		{
			// The card styles are combined with & and shared by all five cards.
			var cardChild = BasicStyles.CardChild & Styles.M0 & Styles.MT2 & Styles.ML2 & Styles.WFull & Styles.PX2 &
			                Styles.PY1 & Styles.Rounded & Styles.ShadowMd & Styles.ItemsBaseline;
			// In the language card each row gets up/down reordering, a picker and a remove button.
			// The add button appends a row that starts at Languages.None.
			return DOM.Div(Styles.WFit & Styles.MB4,

				DOM.Col(cardChild,
					DOM.H2(
						InternationalString.T("Units and Currency", "Einheiten und Währung", null, null, null, null, null, null,
							null, null, null, null, null)),
					DOM.Row(Currency.Render(Translation.Currency),
						DOM.EnumPicker(CurrencyDisplayPosition, null, new[] { default(CurrencyDisplayPosition) })),
					DOM.Row(Styles.ItemsBaseline,
						DOM.Text(Translation.DefaultAltitudeUnit), DOM.EnumPicker(DefaultAltitudeUnit),
						DOM.Text(Translation.DefaultAltitude), DefaultAltitude.Render(Translation.DefaultAltitude)),
					DOM.Row(Styles.ItemsBaseline,
						DOM.Text(Translation.DefaultWeightUnit), DOM.EnumPicker(DefaultWeightUnit))
				),
				DOM.Div(cardChild,
					DOM.H2(
						InternationalString.T("Backend & Search", "Backend & Suche", null, null, null, null, null, null, null,
							null, null, null, null)),
					DayViewIsChangeableWhileRescheduling.Render(Translation.DayViewIsChangeableWhileRescheduling),
					AutoExpandManualMessageContent.Render(Translation.AutoExpandManualMessageContent),
					CanRevertInvoice.Render(InternationalString.T("Allow invoice reversion in order history",
						"Storno in der Historie der Bestellung erlauben", null, null, null, null, null, null, null, null, null,
						null, null)),
					IncludeRemovedOrderItemsInSearch.Render(Translation.IncludeRemovedOrderItemsInSearch),
					UseOldDepositValueIfPaymentReceived.Render(InternationalString.T(
						"Use existing deposit value if order is partially paid already",
						"Existierenden Depositwert benutzen, wenn die Bestellung teilweise bezahlt ist", null, null, null, null, null,
						null, null, null, null, null, null)),
					DOM.Row(Styles.ItemsCenter & Styles.ML2,
						DOM.Text(InternationalString.T("enabled waiver types for search",
							"für Suche erlaubte Waiver-Typen", null, null, null, null, null, null, null, null, null, null, null)),
						DOM.Row(EnabledWaiverTypesForSearch.Select(f => f.IsEnabled.Render(f.Type.ToString())))
					)
				),
				DOM.Div(cardChild,
					DOM.H2(InternationalString.T("Expirations & Due date", "Ablaufdaten & Zahlungsziel", null, null, null, null, null,
						null, null, null, null, null, null)),
					TicketExpirationCannotBeAfterVoucherExpiration.Render(Translation.TicketExpirationCannotBeAfterVoucherExpiration),
					TicketExpirationCannotBeBeforeVoucherExpiration.Render(Translation.TicketExpirationCannotBeBeforeVoucherExpiration),
					ExpirationWarningPeriod.Render(Translation.ExpirationWarningPeriod, BasicStyles.W10C),
					PaymentDueDate.Render(),
					BusinessInvoice.Render()
				),
				DOM.Div(cardChild,
					DOM.H2(InternationalString.T("Miscellaneous settings", "Verschiedene Einstellungen",
						null, null, null, null, null, null, null, null, null, null, null)),
					RemoveNoShowAppointments.Render(InternationalString.T("Automatically remove appointments of no-shows",
						"Automatisch Termine von nicht erschienenen Personen entfernen", null, null, null, null, null,
						null, null, null, null, null, null)),
					DOM.Row(Styles.ItemsBaseline & Styles.ML2, DOM.Text(Translation.BaseURL),
						BaseURL.Render(Translation.BaseURL)),
					DOM.Row(Styles.ItemsBaseline & Styles.ML2, DOM.Text(Translation.DefaultTandemSlotDuration),
						DefaultTandemSlotDuration.RenderFormattedTimeSpan(Translation.DefaultTandemSlotDuration)),
					DOM.Row(Styles.ItemsBaseline & Styles.ML2,
						DOM.Text(InternationalString.T("Select package price calculation type",
							"Preisberechnungstyp von Paketen auswählen", null, null, null, null, null, null, null, null, null, null,
							null)),
						DOM.EnumPicker(PackagePriceCalculationType))
				),
				DOM.Div(cardChild,
					DOM.H2(Translation.Languages), DOM.Fragment(LanguagePickerLanguages.Select(f =>
						DOM.Row(
							LanguagePickerLanguages.RenderUpDownHorizontal(f),
							DOM.EnumPicker(f),
							DOM.IconButton(DOM.IconButtonType.Remove, () => LanguagePickerLanguages.Remove(f))
						)
					)),
					DOM.IconButton(DOM.IconButtonType.Add, () => LanguagePickerLanguages.Add(
						new EditField<Languages>(() => Languages.None, null, null)
					))
				)
			);
		}

		/// <summary>
		/// Arguments are positional and must follow the GeneralConfigInfo constructor order.
		/// Languages are copied in list order, so reordering in the UI is saved. The two expiration
		/// toggles are rebuilt into one ExpirationSetting, and the subforms contribute through
		/// GetInfo.
		/// </summary>
		protected override GeneralConfigInfo GetNewConfig() => new(
			Currency.Value, CurrencyDisplayPosition.Value,
			DefaultAltitudeUnit.Value, DefaultAltitude.Value, DefaultWeightUnit.Value, DefaultTandemSlotDuration.Value,
			PaymentDueDate.GetInfo(), LanguagePickerLanguages.Select(f => f.Value).ToArray(), BaseURL.Value,
			ExpirationWarningPeriod.Value, IncludeRemovedOrderItemsInSearch.Value, UseOldDepositValueIfPaymentReceived.Value,
			DayViewIsChangeableWhileRescheduling.Value, AutoSelectFittingTandemProductInBackend.Value,
			AutoExpandManualMessageContent.Value, RemoveNoShowAppointments.Value, CanRevertInvoice.Value,
			GetEnabledTypesForSearch(),
			new ExpirationSetting(
				TicketExpirationCannotBeAfterVoucherExpiration.Value, TicketExpirationCannotBeBeforeVoucherExpiration.Value),
			PackagePriceCalculationType.Value, BusinessInvoice.GetInfo());

		/// <summary>
		/// Collects the types whose toggle is checked, in enum order.
		/// </summary>
		private WaiverType[] GetEnabledTypesForSearch()
		{
			var entries = EnabledWaiverTypesForSearch.Where(f => f.IsEnabled.Value).Select(f => f.Type).ToArray();
			// An empty selection is saved as null rather than an empty array. The constructor
			// reads null back as all unchecked, so saving and reloading with no toggles checked
			// gives the same state.
			return entries.Length == 0 ? null : entries;
		}

		/// <summary>
		/// Edits the business-invoice setting: an on/off flag plus an optional payment due-date
		/// override that reuses PaymentDueDateForm.
		/// </summary>
		private class BusinessInvoiceForm : Form<BusinessInvoiceSetting>
		{
			private readonly BoolEditField IsEnabled;
			private readonly PaymentDueDateForm PaymentDueDateOverride;

			/// <summary>
			/// The getter is invoked once for the base form and again inside each field's own
			/// getter.
			/// </summary>
			public BusinessInvoiceForm(Func<BusinessInvoiceSetting> getConfig)
				: base(getConfig.Invoke(), false, false)
			{
				IsEnabled = new BoolEditField(() => getConfig.Invoke().IsEnabled);
				PaymentDueDateOverride = new PaymentDueDateForm(() => getConfig.Invoke().PaymentDueDateOverride);

				RegisterForms(PaymentDueDateOverride);
			}

			public VNode Render()
			{
				// When disabled, the override is only styled invisible, so its values survive and
				// GetInfo still includes the override's result.
				var hideChildForms = IsEnabled.Value ? null : Styles.Invisible;
				return DOM.Div(
					IsEnabled.Render(InternationalString.T("Business backend enabled",
						"Geschäftsrechnungsbackend anzeigen", null, null, null, null, null, null, null, null, null, null, null)),
					PaymentDueDateOverride.Render(
						InternationalString.T("Due date override for business invoices enabled",
							"Anderes Zahlungsziel für Geschäftsrechnungsbackend verwenden",
							null, null, null, null, null, null, null, null, null, null, null))
					.AndStyle(hideChildForms)
				);
			}

			/// <summary>
			/// The override's GetInfo is null when its own toggle is off, whatever IsEnabled is
			/// here.
			/// </summary>
			public BusinessInvoiceSetting GetInfo() => new(IsEnabled.Value, PaymentDueDateOverride.GetInfo());
		}

		private partial class PaymentDueDateForm : Form<PaymentDueDateConfig>
		{
			private readonly BoolEditField IsEnabled;
			private readonly EditField<int> NumberOfDays;
			private readonly BoolEditField CanBeAfterAppointment;

			/// <summary>
			/// A null PaymentDueDateConfig means the due date is off; the null-conditional reads
			/// below fall back to defaults in that case.
			/// </summary>
			public PaymentDueDateForm(Func<PaymentDueDateConfig> getConfig)
				: base(getConfig.Invoke(), false, false)
			{
				// The toggle starts on exactly when a config object exists, mirroring GetInfo,
				// which returns null when the toggle is off.
				IsEnabled = new BoolEditField(() => getConfig.Invoke() != null);
				// The day count defaults to 14 when there is no config. It is validated by
				// NoLower1Number only while the toggle is on, so a disabled due date with 0 days
				// raises no error.
				NumberOfDays = new EditField<int>(() => getConfig.Invoke()?.NumberOfDays ?? 14, int.Parse,
					d => IsEnabled.Value ? ErroneousState.NoLower1Number(d) : ErroneousState.False);
				CanBeAfterAppointment = new BoolEditField(() => getConfig.Invoke()?.CanBeAfterAppointment ?? false);
			}

			public VNode Render(InternationalString labelOverride = null)
			{
				// Disabled child fields are hidden with Invisible, not removed, so their edited
				// values persist if the toggle is turned back on.
				var hideChildForms = IsEnabled.Value ? null : Styles.Invisible;
				return DOM.Row(Styles.ItemsBaseline,
					IsEnabled.Render(labelOverride ?? InternationalString.T(
						"Due date enabled", "Zahlungsziel verwenden",
						null, null, null, null, null, null, null, null, null, null, null)),
					NumberOfDays.Render(Translation.DaysAfterOrdering, hideChildForms),
					CanBeAfterAppointment.Render(Translation.CanBeAfterAppointment, hideChildForms)
				);
			}

			public PaymentDueDateConfig GetInfo()
			{
				// Off becomes null, discarding the hidden day count and flag, which matches how
				// the constructor decides IsEnabled.
				if (!IsEnabled.Value) return null;
				return new PaymentDueDateConfig(NumberOfDays.Value, CanBeAfterAppointment.Value);
			}
		}

		/// <summary>
		/// Edits one camera's options and keeps them consistent: package-only excludes photo and
		/// video, and disabling the camera clears all three.
		/// </summary>
		private class CameraConfigForm : Form<CameraConfig>
		{
			private readonly BoolEditField IsEnabled;
			private readonly BoolEditField HidePhotoOrVideoSelection;
			private readonly BoolEditField ShowPhoto;
			private readonly BoolEditField ShowVideo;
			private readonly BoolEditField ShowPackageOnly;

			public CameraConfigForm(Func<CameraConfig> getEntry) : base(getEntry.Invoke(), false, false)
			{
				// The enabled toggle carries the check that at least one option is on.
				IsEnabled = new BoolEditField(() => getEntry().IsEnabled, ErroneousWhenOnlyEnabled);
				ShowPhoto = new BoolEditField(() => getEntry().ShowPhoto);
				ShowVideo = new BoolEditField(() => getEntry().ShowVideo);
				ShowPackageOnly = new BoolEditField(() => getEntry().ShowPackageOnly);
				HidePhotoOrVideoSelection = new BoolEditField(() => getEntry().HidePhotoOrVideoSelection);

				// Handlers enforce the exclusions as values change. When a handler sets another
				// toggle to false, the handler that assignment reaches ignores false values, so
				// the chain stops after one step.
				IsEnabled.ValueChanged += OnEnabledChanged;
				ShowPhoto.ValueChanged += OnPhotoVideoChanged;
				ShowVideo.ValueChanged += OnPhotoVideoChanged;
				ShowPackageOnly.ValueChanged += OnPackageOnlyChanged;
			}

			/// <summary>
			/// Turning the camera off clears photo, video and package-only.
			/// HidePhotoOrVideoSelection is left as it was.
			/// </summary>
			private void OnEnabledChanged(object sender, ValueChangedEventArgs<bool> e)
			{
				if (e.NewValue) return;

				ShowPhoto.Value = false;
				ShowVideo.Value = false;
				ShowPackageOnly.Value = false;
			}

			/// <summary>
			/// Switching photo or video on turns package-only off.
			/// </summary>
			private void OnPhotoVideoChanged(object sender, ValueChangedEventArgs<bool> e)
			{
				if (e.NewValue) ShowPackageOnly.Value = false;
			}

			/// <summary>
			/// Switching package-only on turns photo and video off. Together with the photo/video
			/// handler, package-only and photo/video are never on at the same time.
			/// </summary>
			private void OnPackageOnlyChanged(object sender, ValueChangedEventArgs<bool> e)
			{
				if (!e.NewValue) return;

				ShowPhoto.Value = false;
				ShowVideo.Value = false;
			}

			/// <summary>
			/// Enabled with photo, video and package-only all off is an error. Enabled with only
			/// ShowVideo on passes, and disabled always passes.
			/// </summary>
			private ErroneousState ErroneousWhenOnlyEnabled(bool value)
			{
				if (value && !ShowPhoto.Value && !ShowVideo.Value && !ShowPackageOnly.Value)
					return new ErroneousState(true, InternationalString.T(
						"At least one of the camera options needs to be enabled.",
						"Mindestens eine der Kameraoptionen muss eingeschaltet sein.",
						null, null, null, null, null, null, null, null, null, null, null));

				return ErroneousState.False;
			}

			public VNode Render()
			{
				// Entry comes from the base form, and the camera type is taken from it rather than
				// edited. An unrecognised type gives a null heading.
				var typeString = Entry.Type switch {
					CameraType.HandCam   => Translation.HandCamera,
					CameraType.OutsideCam => Translation.OutsideCamera,
					_                     => null
				};

				// The option toggles are rendered only while the camera is enabled.
				return DOM.Row(BasicStyles.AlignItemsCenter,
					DOM.H4(typeString, Styles.CamTitle),
					IsEnabled.Render(Translation.Enabled),
					!IsEnabled.Value ? null : DOM.Fragment(
						HidePhotoOrVideoSelection.Render(Translation.HidePhotoOrVideo),
						ShowPhoto.Render(Translation.ShowPhoto),
						ShowVideo.Render(Translation.ShowVideo),
						ShowPackageOnly.Render(Translation.ShowPackageOnly)
					)
				);
			}

			public CameraConfig GetNewConfig()
			{
				// A disabled camera saves every flag as false, including
				// HidePhotoOrVideoSelection, whatever the hidden toggles hold.
				if (!IsEnabled.Value)
					return new CameraConfig(Entry.Type, false, false, false, false, false);

				return new CameraConfig(Entry.Type, IsEnabled.Value, ShowPhoto.Value, ShowVideo.Value,
					ShowPackageOnly.Value, HidePhotoOrVideoSelection.Value);
			}
		}

		/// <summary>
		/// Pairs a waiver type with its toggle. GetEnabledTypesForSearch collects the checked ones
		/// and Render labels each toggle with the type name.
		/// </summary>
		private class EnabledWaiverTypeForm : Form
		{
			public EnabledWaiverTypeForm(WaiverType type, Func<bool> getInitialValue) : base(false)
			{
				Type = type;
				IsEnabled = new BoolEditField(getInitialValue);
			}

			public WaiverType Type { get; }
			public BoolEditField IsEnabled { get; }
		}
	}
}
