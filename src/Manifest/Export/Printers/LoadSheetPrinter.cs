/*
 * Renders one load sheet as an HTML page. Render reads unit settings and the weight-disable flag
 * from the config projection and looks up the aircraft and both pilots, then builds the header
 * lines, the crew rows, the jumpers grouped by altitude and jump group, and the weight totals.
 * RenderJumpers numbers the jumpers in exit order across all groups. Every person row goes through
 * RenderPerson and RenderWeightInfo. The nested style class supplies the CSS rules that GetRules
 * returns, and when weights are disabled the aircraft and total weight lines are left out.
 */
using System.Linq;
using ACL.CSS;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Manifest.Aircraft;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using MainApp.Manifest.TranslationExtensions;
using ACL.ES;

namespace MainApp.Manifest.Export.Printers;

public class LoadSheetPrinter : HtmlPrinter<LoadSheetEntry>
{
    /// <summary>
    /// The static Style fields serve as selectors in Rules and as classes on rendered nodes. The
    /// static constructor passes the type to DOM.RegisterStyles before either use.
    /// </summary>
    private class LoadSheetStyles : StylesBase<LoadSheetStyles>
    {
        public static Style GroupWrapper;
        public static Style Group;
        public static Style Number;
        public static Style Role;
        public static Style Name;
        public static Style FullName; 
        public static Style Br;

        static LoadSheetStyles() => DOM.RegisterStyles<LoadSheetStyles>();

        public LoadSheetStyles() : base("default")
        {
        }

        /// <summary>
        /// Adds the rules DOM.GetRulesOfType collects from this instance to the rules of the base
        /// "default" style set.
        /// </summary>
        public Rule[] GetRules() => base.GetRules().Concat(DOM.GetRulesOfType(this)).ToArray();

        /// <summary>
        /// Every group wrapper gets the same 2px left border, transparent when ungrouped and black
        /// when grouped, so grouped and ungrouped rows keep the same horizontal offset.
        /// </summary>
        Declaration GroupBorder(string color) => DOM.BorderLeft("2px solid " + color);

        /// <summary>
        /// Number and Role have fixed widths, with Number right-aligned, so the columns line up
        /// from row to row.
        /// </summary>
        private Rule[] Rules => DOM.RuleSet(
            DOM.Def("div",
                DOM.MarginRight("0.25rem")
            ),
            DOM.Def(".ACL_fr",
                DOM.Display("flex"),
                DOM.FlexFlow("row nowrap")
            ),
            DOM.Def(GroupWrapper,
                GroupBorder("transparent"),
                DOM.MarginLeft("2rem"),
                DOM.PaddingLeft("0.25rem"),
                DOM.MarginTop("0.25rem")
            ),
            DOM.Def(Group,
                GroupBorder("black")
            ),
            DOM.Def(Number,
                DOM.Width("1rem"),
                DOM.TextAlign("end"),
                DOM.MarginRight("0.5rem")
            ),
            DOM.Def(Role,
                DOM.Width("5rem")
            ),
            DOM.Def(FullName,
                DOM.MaxWidth("20rem"),
                DOM.TextOverflow("elipsis")
            ),
            DOM.Def(Br,
                DOM.Height("1rem")
            )
        );
    }

    /// <summary>
    /// The name joins the load's effective code, its short date and its projected start time, so
    /// loads that differ in any of these get separate file names.
    /// </summary>
    protected override string GetFileName(LoadSheetEntry loadSheet) => $"loadSheet_{loadSheet.EffectiveCode}_{loadSheet.Info.Date.ToShortDateString()}_{loadSheet.ProjectedStartTime}.html";
    protected override Rule[] GetRules() => new LoadSheetStyles().GetRules();
    protected override VNode Render(LoadSheetEntry loadSheet)
    {
        // Settings are read once per render and passed down, so all rows use the same units.
        AltitudeUnit altitudeUnit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;
        WeightUnit weightUnit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit;
        bool weightDisabled = Projection<ConfigProjection>.Instance.ProgramConfig.DisableWeight;

        var aircraftInfo = Projection<AircraftProjection>.Instance[loadSheet.AircraftID]?.Info;

        var pilot = Projection<PersonProjection>.Instance[loadSheet.Info.PilotID];
        // With weights disabled, or when the pilot or their weight record at the load date is
        // missing, the pilot counts as an empty Weight. The co-pilot is handled the same way, and
        // crewWeight sums the two.
        var pilotWeight = weightDisabled ? new Weight() : pilot?.GetWeightAt(loadSheet.Info.Date)?.Weight ?? new Weight();
        var coPilot = Projection<PersonProjection>.Instance[loadSheet.Info.CoPilotID];
        var coPilotWeight = weightDisabled ? new Weight() : coPilot?.GetWeightAt(loadSheet.Info.Date)?.Weight ?? new Weight();
        var crewWeight = pilotWeight + coPilotWeight;

        // GetTotalWeight may return null, which gives a jumper weight of an empty Weight and a
        // parachute count of 0.
        var totalWeight = loadSheet.GetTotalWeight();
        var totalJumperWeight = totalWeight?.TotalWeight ?? new Weight();
        // Weight? values combine through lifted operators. If the aircraft is not found,
        // EmptyWeight + crewWeight is null and RenderWeight prints nothing for that line.
        return DOM.Div(
            DOM.Text($"{Tr.Date}: {loadSheet.Info.Date.ToShortDateString()}"),
            DOM.Text($"{Tr.Time}: {loadSheet.ProjectedStartTime.ToShortTimeString()}"),
            DOM.Text($"{T.Code}: {loadSheet.EffectiveCode}"),
            DOM.Text($"{Tr.Slots}: {loadSheet.UsedSlots} / {loadSheet.Info.Capacity}"),
            DOM.Text($"{Tr.AircraftSingular}: {aircraftInfo?.Name}" 
                     + (!weightDisabled ? $"({AircraftWeightDefinition.Empty.I()}: {RenderWeight(aircraftInfo?.EmptyWeight, weightUnit)})" : null)),
            DOM.Text($"{Tr.Registration}: {aircraftInfo?.Registration}"),
            RenderPilot(Tr.Pilot, pilot, pilotWeight, weightUnit),
            coPilot == null ? null : RenderPilot(Tr.CoPilot, coPilot, coPilotWeight, weightUnit),
            !weightDisabled ? DOM.Text($"{AircraftWeightDefinition.EmptyWithCrew.I()}: {RenderWeight(aircraftInfo?.EmptyWeight + crewWeight, weightUnit)}") : null,
            Br(),
            RenderJumpers(loadSheet, weightUnit, altitudeUnit),
            Br(),
            DOM.Text($"{Tr.Parachutes} ({Tr.Total}): {totalWeight?.ParachuteCount ?? 0}"),
            !weightDisabled
                ? DOM.Fragment(
                    DOM.Text($"{Tr.Weight} ({Tr.Total}): {RenderWeight(crewWeight + totalJumperWeight, weightUnit)}"),
                    Br(),
                    DOM.Text($"{AircraftWeightDefinition.EmptyWithCrewJumpers.I()}: {RenderWeight(aircraftInfo?.EmptyWeight + crewWeight + totalJumperWeight, weightUnit)}"),
                    Br(),
                    DOM.Text($"{Tr.Fuel}:"),
                    Br(),
                    DOM.Text($"{AircraftWeightDefinition.MaximumTotalWeight.I()}: {RenderWeight(aircraftInfo?.MaximumTotalWeight, weightUnit)}"),
                    Br(),
                    DOM.Text($"{AircraftWeightDefinition.MaximumLandingWeight.I()}:"))
                : null
        );
    }

    /// <summary>
    /// Wraps the crew weight in a WeightInfo with an empty rig weight. Pilots are never marked as
    /// renting.
    /// </summary>
    private static VNode RenderPilot(string label, PersonProjection.PersonEntry person, Weight weight, WeightUnit weightUnit)
    {
        return DOM.Row(
            DOM.Text($"{label}:"),
            RenderPerson(person, new WeightInfo(weight, new Weight(), 0), weightUnit, false));
    }

    /// <summary>
    /// The captured counter is incremented before each row, so numbering runs 1..n through all
    /// altitude groups in exit order. A group gets the black border if it has a JumpGroupID or if
    /// its first jump needs more than one slot. For example, a single jump needing 2 slots is
    /// bordered even without a group ID.
    /// </summary>
    private VNode RenderJumpers(LoadSheetEntry loadSheet, WeightUnit weightUnit, AltitudeUnit altitudeUnit)
    {
        var number = 0;
        return DOM.Fragment(
            loadSheet.GetExitOrder(Application.Instance.CustomerExitOrder).Select(altitudeGroup => DOM.Div(
                DOM.H3(RenderAltitude(altitudeGroup.Altitude, altitudeUnit)),
                DOM.Fragment(
                    altitudeGroup.Groups.Select(jumpGroup => DOM.Div(LoadSheetStyles.GroupWrapper & (jumpGroup.JumpGroupID != default || jumpGroup.Jumpers[0].Jump.GetNeededSlots() > 1 ? LoadSheetStyles.Group : null), jumpGroup.Jumpers.Select(j =>
                            RenderJumperWrapper(new JumperWrapper(j, loadSheet, -1), ++number, weightUnit))))
                    )
                )));
    }
    
    /// <summary>
    /// The role shows the jumper's II() text and falls back to the translated jumper type when that
    /// is null.
    /// </summary>
    private static VNode RenderJumperWrapper(JumperWrapper w, int number, WeightUnit unit)
    {
        return DOM.Row(
            DOM.Text(number.ToString(), LoadSheetStyles.Number),
            DOM.Text(w.Jumper.II() ?? w.Jumper.JumperType.I(), LoadSheetStyles.Role),
            RenderPerson(w.Jumper.Person, w.GetWeight(), unit, w.IsRenting)
            );
    }

    /// <summary>
    /// Renting jumpers are prefixed with "(R)".
    /// </summary>
    private static VNode RenderPerson(SkydivingPerson person, WeightInfo weightInfo, WeightUnit unit, bool isRenting)
    {
        return DOM.Fragment(
            isRenting ? DOM.Text("(R)") : null,
            DOM.Text(person?.NickLastName, LoadSheetStyles.FullName),
            RenderWeightInfo(weightInfo, unit)
        );
    }

    /// <summary>
    /// Returns null for missing info or a zero total. With zero rig weight only the total is shown;
    /// otherwise a total of 95 with person 80 and rig 15 renders as "95 kg (80 kg + 15 kg)" when
    /// the unit displays as kg.
    /// </summary>
    private static string RenderWeightInfo(WeightInfo weightInfo, WeightUnit displayUnit)
    {
        if (weightInfo == null || weightInfo.TotalWeight.Value == 0) return null;
        var totalWeight = RenderWeight(weightInfo.TotalWeight, displayUnit);
        return weightInfo.RigWeight.Value == 0 ? totalWeight : $"{totalWeight} ({RenderWeight(weightInfo.PersonWeight, displayUnit)} + {RenderWeight(weightInfo.RigWeight, displayUnit)})";
    }

    /// <summary>
    /// Format "N0" drops decimals and adds group separators, so 4000 can appear as "4,000"
    /// depending on the culture.
    /// </summary>
    private static string RenderAltitude(Altitude? altitude, AltitudeUnit displayUnit)
    {
        if (!altitude.HasValue) return null;
        return $"{altitude.Value.ToString(displayUnit, "N0")} {displayUnit.I()}";
    }

    /// <summary>
    /// A null weight yields null, so DOM.Text receives no value for that part of the line.
    /// </summary>
    private static string RenderWeight(Weight? weight, WeightUnit displayUnit)
    {
        if (!weight.HasValue) return null;
        return $"{weight.Value.ToString(displayUnit)} {displayUnit.I()}";
    }
    
    /// <summary>
    /// Vertical spacer 1rem high.
    /// </summary>
    private static VNode Br() => DOM.Div(LoadSheetStyles.Br);
}
