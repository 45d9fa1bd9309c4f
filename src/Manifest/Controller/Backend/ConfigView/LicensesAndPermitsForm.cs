/*
 * Edits the licence and permit configuration through three lists of sub-forms: one row per licence
 * type with an enabled flag and a licence-number flag, an editable list of default expirations,
 * and a day count per jump currency type. Each list is built from the config returned by the
 * supplied delegate and registered with the base form. GetNewConfig then reads the current field
 * values back into a new config record, turning empty arrays into null and dropping currencies set
 * to zero days.
 */
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.License;
using BC.Manifest.Config;
using MainApp.Manifest;
using MainApp.Manifest.TranslationExtensions;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.DOM;
using ACL.Sys;

namespace MainApp.Manifest.Controller.Backend.ConfigView;

class LicensesAndPermitsForm : ConfigForm<LicensesAndPermitsConfigInfo>
{
    private readonly FormList<LicenseTypeForm> LicenseTypes;
    private readonly FormList<DefaultExpirationForm> DefaultExpirations;
    private readonly FormList<CurrencyForm> JumpCurrencies;

    public LicensesAndPermitsForm(Func<LicensesAndPermitsConfigInfo> getConfig) : base(getConfig)
    {
        LicenseTypes = new(() =>
        {
            // A null EnabledLicenseTypes gives a null set, so every type then starts disabled.
            var enabledTypes = getConfig().EnabledLicenseTypes?.ToHashSet();

            // Every LicenseType except None gets a row, even types absent from the config. The
            // licence-number flag is true unless the type is listed in
            // LicensesWithoutLicenseNumber, so a null list leaves it true for all types.
            return Enum.GetValues<LicenseType>()
                .Where(t => t != LicenseType.None)
                .Select(t => new LicenseTypeForm(t,
                    enabledTypes?.Contains(t) ?? false,
                    getConfig().LicensesWithoutLicenseNumber?.Contains(t) != true))
                .ToList();
        });
        DefaultExpirations = new(() => getConfig().DefaultExpirations?.Select(e => new DefaultExpirationForm(e)));
        // One row per JumpCurrencyType, seeded with the day count that GetJumpPermissionCurrency
        // returns for it.
        JumpCurrencies = new(() => Enum.GetValues<JumpCurrencyType>().Select(c => new CurrencyForm(c, getConfig().GetJumpPermissionCurrency(c))));

        RegisterForms([LicenseTypes, DefaultExpirations, JumpCurrencies]);
    }

    public override VNode Render() => Div(
        Div(ChildContainer,
            H4(Tr.Licenses, Styles.HeaderStyle),
            Fragment(LicenseTypes.Items.Select(f => Row(
                f.IsEnabled.Render(f.Type.T()),
                f.CanHaveLicenseNumber.Render(Tr.CanHaveLicenseNumber))))
        ),

        Div(ChildContainer,
            Row(H4(Tr.DefaultExpiration, Styles.HeaderStyle),
                IconButton(IconButtonType.Create, () => DefaultExpirations.Add(new DefaultExpirationForm(new(LicenseType.Sailpass, ExpirationDefinition.Never))))),
            Fragment(DefaultExpirations.Select(f => Row(
                f.Render(),
                IconButton(IconButtonType.Remove, () => DefaultExpirations.Remove(f))))
            )
        ),

        Div(ChildContainer,
            H4($"{Tr.JumpCurrency} ({Tr.Days})", Styles.HeaderStyle),
            Fragment(JumpCurrencies.Select(f => f.Days.Render(f.Type.T())))
        )
    );

    protected override LicensesAndPermitsConfigInfo GetNewConfig() => new(
        EnabledLicenseTypes: GetEnabledLicenseTypes(),
        LicensesWithoutLicenseNumber: GetLicenseTypesWithoutLicenseNumber(),
        DefaultExpirations: GetDefaultExpirations(),
        Currency: GetCurrency());

    /// <summary>
    /// Yields null rather than an empty array when no type is enabled.
    /// </summary>
    private LicenseType[]? GetEnabledLicenseTypes() => NullIfEmpty(LicenseTypes.Where(f => f.IsEnabled.Value).Select(f => f.Type).ToArray());

    /// <summary>
    /// The flag is inverted here: the config stores the types whose licence-number box is cleared.
    /// </summary>
    private LicenseType[]? GetLicenseTypesWithoutLicenseNumber() => NullIfEmpty(LicenseTypes.Where(f => !f.CanHaveLicenseNumber.Value).Select(f => f.Type).ToArray());

    private DefaultExpiration[]? GetDefaultExpirations() => NullIfEmpty(DefaultExpirations.Select(f => f.GetInfo()).ToArray());

    /// <summary>
    /// A zero-length array becomes null, and any other array is returned unchanged.
    /// </summary>
    private static T[]? NullIfEmpty<T>(T[] array) => array.Length > 0 ? array : null;

    /// <summary>
    /// Zero-day rows are left out, so rows A=30 and B=0 produce only A→30.
    /// </summary>
    private Dictionary<JumpCurrencyType, int> GetCurrency() => JumpCurrencies.Where(f => f.Days.Value != 0).ToDictionary(f => f.Type, f => f.Days.Value);

    private class LicenseTypeForm : Form
    {
        public LicenseTypeForm(LicenseType type, bool isEnabled, bool canHaveLicenseNumber) : base(false)
        {
            Type = type;
            // The initial values come from the constructor arguments captured by these delegates.
            IsEnabled = new(() => isEnabled);
            CanHaveLicenseNumber = new(() => canHaveLicenseNumber);
        }

        public LicenseType Type { get; }

        public BoolEditField IsEnabled { get; }

        public BoolEditField CanHaveLicenseNumber { get; }
    }

    private class DefaultExpirationForm : Form
    {
        public DefaultExpirationForm(DefaultExpiration defaultExpiration) : base(false)
        {
            Type = new(() => defaultExpiration.LicenseType);
            ExpirationDefinition = new(() => defaultExpiration.Definition);
        }

        public EditField<LicenseType> Type { get; }

        public EditField<ExpirationDefinition> ExpirationDefinition { get; }

        /// <summary>
        /// None and Airships are excluded from the licence types offered. Never and EndOfYear get
        /// labels, and any other value falls through to Log.MissingTranslation.
        /// </summary>
        public VNode Render() => Row(EnumPicker(Type, t => t.T(), [LicenseType.None, LicenseType.Airships], PopperComponent.Placement.Bottom),
            EnumPicker(ExpirationDefinition, e => e switch { BC.Manifest.Config.ExpirationDefinition.Never => Tr.Never, BC.Manifest.Config.ExpirationDefinition.EndOfYear => Tr.EndOfYear, _ => Log.MissingTranslation() }));

        /// <summary>
        /// Built from the pickers' current values, not the record passed to the constructor.
        /// </summary>
        public DefaultExpiration GetInfo() => new DefaultExpiration(Type.Value, ExpirationDefinition.Value);
    }

    private class CurrencyForm : Form
    {
        public CurrencyForm(JumpCurrencyType type, int days) : base(false)
        {
            Type = type;
            // The text is parsed with int.Parse, and the field is given the NoNegativeNumber
            // erroneous state.
            Days = new(() => days, int.Parse, ErroneousState.NoNegativeNumber);
        }

        public JumpCurrencyType Type { get; }

        public EditField<int> Days { get; }
    }
}
