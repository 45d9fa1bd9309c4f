/*
 * Renders today's load sheets as a row of cards, with a clock in the corner and, in tandem mode,
 * an extra card listing checked-in tandems not yet on a load. Render picks a window of loads
 * around the current time and filters it. It then maps each load through RenderLoad, which puts
 * together a header, the jumper list and a footer, coloured by the time left until start. The mode
 * given to the constructor decides which parts appear: weights for pilots, remarks, request stars
 * and overweight charges for staff, or only tandem groups. Config is read from the projection on
 * every call, and a refresh is requested every five seconds.
 */
using ACL.CSS;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.HalfSheet;
using BC.Manifest.LoadSheet;
using BC.Manifest.SchoolTandem;
using BC.Manifest.Work;
using BC.OrderItems;
using MainApp.Manifest.Controller.Backend.ManifestView;
using MainApp.Manifest.Controller.RenderHelpers;
using MainApp.Manifest.TranslationExtensions;
using static MainApp.Manifest.Controller.Backend.WorkRotationOverviewController;

namespace MainApp.Manifest.Controller
{
  /// <summary>
  /// Controller der ein Flugzeug als virtuellen Tisch darstellt mit allen Elementen von vornach hinten, linksnach rechts.
  /// </summary>
  public class LoadViewController
  {
    /// <summary>
    /// Bestimmt welche Informationen angezeigt werden.
    /// </summary>
    private LoadViewControllerMode viewMode;

    /// <summary>
    /// Sekunden bis die ansicht neu laden wird.
    /// </summary>
    private const Int32 RefreshSeconds = 5;

    /// <summary>
    /// Erstellt eine neue Instanz der LoadViewController-Klasse.
    /// </summary>
    /// <param name="mode">Bestimmt welche Informationen angezeigt werden.</param>
    public LoadViewController(LoadViewControllerMode mode)
      => viewMode = mode;

    /// <summary>
    /// Gets a value indicating whether diese Instanz das Standartmäßige ist.
    /// </summary>
    private Boolean IsDefaultView
      => viewMode == LoadViewControllerMode.Default;

    /// <summary>
    /// Gets a value indicating whether diese Instanz für den ersten Piloten ist.
    /// </summary>
    private Boolean IsPilotView
      => viewMode == LoadViewControllerMode.Pilot;

    /// <summary>
    /// Gets a value indicating whether diese Instanz für das Personal ist.
    /// </summary>
    private Boolean IsStaffView
      => viewMode == LoadViewControllerMode.Staff;

    /// <summary>
    /// Gets a value indicating whether diese Instanz für die Tandem-Betten Ansicht ist.
    /// </summary>
    private Boolean IsTandemView
      => viewMode == LoadViewControllerMode.Tandem;

    /// <summary>
    /// Holt die Standart-Gewichtseinheit.
    /// </summary>
    /// <value>Die Standart-Gewichtseinheit.</value>
    private static WeightUnit DefaultWeightUnit
      => Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit;

    /// <summary>
    /// Holt die Standart-Höheneinheit.
    /// </summary>
    /// <value>Die Standart-Höheneinheit.</value>
    private static AltitudeUnit DefaultAltitudeUnit
      => Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;

    /// <summary>
    /// Rendert diese Instanz.
    /// </summary>
    /// <returns>Die virtuelle Note dieser Komponente.</returns>
    public VNode Render()
    {
      //Laden der Datenbasis ( filter )
      LoadViewerConfigInfo config = Projection<ConfigProjection>.Instance.LoadViewerConfig;
      // The loads are sorted by projected start time, ascending. The skip and take window below
      // relies on this order.
      LoadSheetEntry[] loads = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(Time.Today).OrderBy(l => l.ProjectedStartTime).ToArray();
      TimeOnly now = Time.NowTime;
      // Because of the sort, the loads that started before now form a prefix of the array, and
      // this counts that prefix.
      int skippedCount = 0;
      foreach (var load in loads)
        if (load.ProjectedStartTime < now)
          skippedCount++;
      // Keeps OldLoadsheetCount of the past loads visible. For example, 7 past loads with
      // OldLoadsheetCount 2 skips 5. With only 1 past load, 1 - 2 is clamped to 0 and nothing is
      // skipped.
      skippedCount = Math.Max(0, skippedCount - config.OldLoadsheetCount);
      // Takes the kept past loads plus LoadsheetCount more. The optional filters run after Take,
      // so they can leave fewer cards than configured. When now plus or minus a distance wraps
      // past midnight, TimeOnly.Add reports the wrapped days through overlap, and every load
      // passes that filter. For example, at 23:30 with a one-hour distance the result is 00:30
      // with overlap 1. Each load is rendered only when the sequence is enumerated.
      IEnumerable<VNode> ShowLoads = loads
        .Skip(skippedCount)
        .Take(config.OldLoadsheetCount + config.LoadsheetCount)
        .ConditionalWhere(!config.ShowLandedLoads, l => l.EffectiveState is not LoadSheetState.Landed and not LoadSheetState.Closed)
        .ConditionalWhere(config.MaxUpcomingStartTimeDistance != default, l => l.ProjectedStartTime < now.Add(config.MaxUpcomingStartTimeDistance, out int overlap) || overlap != 0)
        .ConditionalWhere(config.MaxTakenOffStartTimeDistance != default, l => l.ProjectedStartTime > now.Add(-config.MaxTakenOffStartTimeDistance, out int overlap) || overlap != 0)
        .Select(RenderLoad);

      //Darstellung
      UIContext.RefreshIn(TimeSpan.FromSeconds(RefreshSeconds));
      // The tandem card sits after the load cards in the same row. It is null outside tandem mode.
      return
        DOM.Div(
          DOM.Row(DOM.Fragment(ShowLoads), RenderNotManifestedTandems()),
          DOM.Text(now.ToShortTimeString(), LoadViewStyles.Clock)
        );
    }

    /// <summary>
    /// Erstellt einen Ladezettel.
    /// </summary>
    /// <param name="load">Gibt den ladezettel an.</param>
    /// <returns>Die Graphische Repräsentation des Ladezettels.</returns>
    private VNode RenderLoad(LoadSheetEntry load)
    {
      // Returns two siblings: an icon column (a recycle icon while the load is turning, plus the
      // delay icon) and the card itself. The header carries the aircraft colour, and the whole
      // card gets its background from GetColor.
      return DOM.Fragment(
        DOM.Div(
          LoadViewStyles.LoadViewIconContainer,
          load.IsTurning ? DOM.Icon("fas fa-recycle") : null,
          DelayIconRenderer.Render(load.DelayType)),
        DOM
          .Div(
            DOM.Div(ManifestStyles.LoadSheet,
                    RenderLoadHeader(load).WithCustomStyle(load.Info.Aircraft.GetColorStyle()),
                    RenderLoadDetail(load),
                    RenderLoadFooter(load))
              .WithCustomStyle("background-color: " + GetColor(load) + ";"))
      );
    }

    /// <summary>
    /// Rendert die Tandem-Betten.
    /// </summary>
    /// <returns>Die Tandem-Betten.</returns>
    private VNode? RenderNotManifestedTandems()
    {
      // The unmanifested tandem card exists only in tandem mode.
      if (IsTandemView is false)
        return null;
      // Without halfsheets, today's school tandem entries that are not manifested are used. Each
      // gets the default altitude, level zero, a camera package built from the waiver's photo and
      // video choices, a default group and its position as slot. With halfsheets, the unmanifested
      // entries of all unmanifested groups are flattened into one sequence.
      IEnumerable<JumperWrapper> jumpers = Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.UseHalfsheets is false
                                            ? Projection<SchoolTandemProjection>.Instance[Time.Today]
                                              .Where(t => t.IsManifested is false)
                                              .Select((t, index) => BuildTandemJump(t, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitude, TandemLevel.Zero, CameraPackageInfo.FromPhotoVideoInfo(t.WaiverEntry.HandcamPhoto, t.WaiverEntry.HandcamVideo, t.WaiverEntry.OutsidePhoto, t.WaiverEntry.OutsideVideo), default, index))
                                            : from g in Projection<HalfSheetProjection>.Instance.UnmanifestedGroups
                                              from h in g.UnmanifestedEntries
                                              select BuildTandemJumpFromHalfsheetEntry(h, g);
      // Reuses the load sheet styles so the card looks like a load. The jumpers pass through
      // ConnectJumpGroups first. Surrounding persons are null here, so no attention icons appear.
      // Because tandem mode is active, the detail overload again keeps only tandems and their
      // groups.
      return
        DOM.Div(ManifestStyles.LoadSheet,
                DOM.Div(ManifestStyles.LoadSheetHeader & ManifestStyles.LoadSheetHeaderRow,
                        DOM.Text(Tr.CheckedInTandems)),
                RenderLoadDetail(jumpers.ConnectJumpGroups(), null),
                DOM.Div(ManifestStyles.LoadSheetFooter))
              .WithCustomStyle("margin-left: auto; margin-top: 5rem;");

      // Builds the student info from the waiver's weight, names, e-mail and date of birth. The
      // remaining fields are null.
      static TandemStudentInfo BuildStudentInfo(SchoolTandemEntry entry)
        => new TandemStudentInfo(entry.WaiverEntry.Weight, entry.WaiverEntry.FirstName, entry.WaiverEntry.LastName, entry.WaiverEntry.EMail, null, entry.WaiverEntry.DateOfBirth, null);

      // Builds a person from the waiver names, date of birth and weight so that the name rendering
      // code can treat the entry like any jumper.
      static BC.Manifest.Person.SkydivingPerson BuildStudentPerson(SchoolTandemEntry entry)
        => new BC.Manifest.Person.TandemStudentPerson(
          new BC.Person.PersonInfo(null, null, entry.WaiverEntry.FirstName, null, entry.WaiverEntry.LastName, null, null, default, entry.WaiverEntry.DateOfBirth, null, null),
          entry.WaiverEntry.Weight,
          null,
          null);

      // Chains TandemJumpInfo into a JumperEntry of type Tandem and then into a JumperWrapper at
      // the given slot.
      static JumperWrapper BuildTandemJump(SchoolTandemEntry entry, Altitude altitude, TandemLevel tandemLevel, CameraPackageInfo cameraPackage, AggregateID<JumpGroup> jumpGroupID, Int32 slot)
      {
        // The instructor stays default, so GetOverweightCharge returns null for these entries. The
        // waiver link points back to the school tandem entry.
        TandemJumpInfo jump = new TandemJumpInfo(default, BuildStudentInfo(entry), default, default, new WaiverLink(entry.SchoolTandemID), altitude, tandemLevel, cameraPackage, false, default);
        JumperEntry jumper = new JumperEntry(jump, JumperType.Tandem, BuildStudentPerson(entry), default, false, jumpGroupID, true, true);
        return new JumperWrapper(jumper, null, slot);
      }

      // For a tandem halfsheet, the waiver is looked up by ID and takes the halfsheet's altitude,
      // level and package. It also takes the group's ID, so it links up with companions of that
      // group. Companion halfsheets supply their own jumper entry. Any other halfsheet type
      // throws.
      static JumperWrapper BuildTandemJumpFromHalfsheetEntry(HalfSheetEntry entry, HalfSheetGroupEntry group)
        => entry.HalfSheet switch
        {
          HalfsheetInfo info => BuildTandemJump(Projection<SchoolTandemProjection>.Instance[info.WaiverID], info.Altitude, info.TandemLevel, info.PackageInfo, new AggregateID<JumpGroup>(group.GroupID.ID), 0),
          SportJumpingCompanionHalfsheetInfo companion => new JumperWrapper(companion.GetJumperEntry(), null, 0),
          _ => throw ThrowHelper.UnknownHalfSheetInfoType(entry.HalfSheet)
        };
    }

    /// <summary>
    /// Rechnet die Startzeit des Ladezettels aus.
    /// </summary>
    /// <param name="load">Gibt den Ladezettel an.</param>
    /// <returns>Die ausgerechnete Startzeit.</returns>
    private TimeOnly GetDisplayStartTime(LoadSheetEntry load)
    {
      // When HideRefuelDelay is set and the load proceeds without passengers, the undelayed time
      // is shown. Header times, the gear-up time and the colour all use this value.
      if (Projection<ConfigProjection>.Instance.LoadViewerConfig.StartTime.HideRefuelDelay && load.DelayType is DelayType.ProceedsWithoutPassengers)
        return load.NonDelayedStartTime;
      return load.ProjectedStartTime;
    }

    /// <summary>
    /// Errechnet die farbe aufgrund der verbleibenden Zeit bis zum Start.
    /// </summary>
    /// <param name="load">Gibt die konfiguration des Ladezettels an.</param>
    /// <returns>Die farbe des Ladezettels.</returns>
    private String GetColor(LoadSheetEntry load)
    {
      // Both times are put on today's date so that their difference is a signed TimeSpan. It turns
      // negative once the start time has passed. For example, start 10:20 and now 10:05 give +15
      // minutes.
      DateOnly today = Time.Today;
      TimeSpan distance = today.ToDateTime(GetDisplayStartTime(load)) - today.ToDateTime(Time.NowTime);

      LoadViewerConfigInfo config = Projection<ConfigProjection>.Instance.LoadViewerConfig;
      String color = config.DefaultColor;
      // Offsets are walked from largest to smallest, and every offset above the distance
      // overwrites the colour, so the smallest matching offset wins. With 30 min yellow and 10 min
      // red: 15 minutes left gives yellow, 5 gives red, 40 keeps the default. A null OffsetColors
      // keeps the default.
      foreach (var c in config.OffsetColors?.OrderByDescending(c => c.Offset).EmptyIfNull() ?? [])
        if (distance < c.Offset)
          color = c.Color;

      return color;
    }

    /// <summary>
    /// Formatiert ein Gewicht für die Anzeige.
    /// </summary>
    /// <param name="weight">Gibt das Gewicht an.</param>
    /// <returns>Das formatierte Gewicht.</returns>
    private static String FormatWeight(Weight weight)
      => $"{weight.ToString(DefaultWeightUnit, "N0")} {DefaultWeightUnit.I()}";

    /// <summary>
    /// Stellt den Kopf des Ladezettels dar.
    /// </summary>
    /// <param name="load">Gibt den Ladezettel an.</param>
    /// <returns>Die graphische Repräsentation des Ladezettels.</returns>
    private VNode RenderLoadHeader(LoadSheetEntry load)
    {
      String slotsText;
      // Whether the gear-up time is shown is decided by config from the current mode.
      Boolean showGearupTime = Projection<ConfigProjection>.Instance.LoadViewerConfig.GearUpTime.Show(IsDefaultView, IsTandemView);
      // Pilot and staff mode always show the altitude, and the config decides only for default and
      // tandem mode.
      Boolean showAltitude = Projection<ConfigProjection>.Instance.LoadViewerConfig.Altitude.Show(IsDefaultView, IsTandemView) || (IsDefaultView is false && IsTandemView is false);
      // The total weight can be null, and then the pilot's weight text is left out.
      WeightInfo? weight = load.GetTotalWeight();

      // Pilot mode skips the larger header font. The other styles are combined with &.
      Style headerRowStyle = ManifestStyles.LoadSheetHeader & ManifestStyles.LoadSheetHeaderRow & (IsPilotView ? null : LoadViewStyles.LoadViewHeader) & Styles.MultiTextRow;

      VNode loadCode = DOM.Text(load.EffectiveCode),
            aircraftName = DOM.Text(load.Info.Aircraft.GetName());
      // A boarding load shows a running timer to its display start. Flying and landed or closed
      // loads show a status text. All other states show the start time.
      VNode departTime = load.EffectiveState switch
      {
        LoadSheetState.Boarding => TimerComponent.Use(GetDisplayStartTime(load)),
        LoadSheetState.Flying => DOM.Text(Tr.Flying),
        LoadSheetState.Landed or LoadSheetState.Closed => DOM.Text(Tr.Landed),
        _ => DOM.Text(GetDisplayStartTime(load).ToShortTimeString())
      };
      VNode firstRow = DOM.Div(headerRowStyle, loadCode, aircraftName, departTime);

      Style gearupStyle = LoadViewStyles.GearUpLine;
      // With capacity 23 and 18 used, the four modes give "18", "5", "18 / 23" and "5 / 23". The
      // switch has no default arm, so any other mode value throws a SwitchExpressionException.
      slotsText = Projection<ConfigProjection>.Instance.LoadViewerConfig.UsedSlotDisplayMode switch
      {
        UsedSlotDisplayMode.ShowUsedSlots => load.UsedSlots.ToString(),
        UsedSlotDisplayMode.ShowFreeSlots => (load.Info.Capacity - load.UsedSlots).ToString(),
        UsedSlotDisplayMode.ShowUsedAndTotalSlots => $"{load.UsedSlots} / {load.Info.Capacity}",
        UsedSlotDisplayMode.ShowFreeAndTotalSlots => $"{(load.Info.Capacity - load.UsedSlots)} / {load.Info.Capacity}"
      };
      VNode slotsNode = DOM.Text(slotsText);
      // Only pilots see the load's total weight.
      VNode weightRow = IsPilotView && weight is not null ? DOM.Text(FormatWeight(weight.TotalWeight)) : null;
      // The largest altitude on the load is shown in the configured unit, followed by the unit
      // label.
      VNode altitude = showAltitude ? DOM.Text(load.LargestAltitude.ToString(DefaultAltitudeUnit) + DefaultAltitudeUnit.I()) : null;
      // Gear-up time is the display start minus FirstCallOffset; for example, 10:30 with 20
      // minutes gives 10:10. It is hidden once the state is past Boarding, which depends on the
      // enum's order.
      VNode lastRow = DOM.Div(gearupStyle, slotsNode, weightRow, altitude,
        !showGearupTime || load.EffectiveState > LoadSheetState.Boarding ? null : DOM.Row(DOM.Text($"{Tr.GearUpTime}:", LoadViewStyles.GearUpText), DOM.Text(GetDisplayStartTime(load).Add(-load.FirstCallOffset).ToShortTimeString() ?? "")));

      return DOM.Div(firstRow, lastRow);
    }

    /// <summary>
    /// Stellt die Mitte des Ladezettels dar.
    /// </summary>
    /// <param name="load">Zeigt den Ladezettel an.</param>
    /// <returns>Die graphische Repräsentation des Ladezettels.</returns>
    private VNode RenderLoadDetail(LoadSheetEntry load)
    {
      // Jumpers come either in exit order, using the customer's exit order setting, or in the
      // load's sorted order.
      IEnumerable<JumperWrapper> jumpers = Projection<ConfigProjection>.Instance.LoadViewerConfig.LoadViewInExitOrder ? load.GetExitOrderJumpers(Application<Application>.Instance.CustomerExitOrder) : load.GetSortedJumpers();
      // Persons in this array get an exclamation icon next to their name.
      AggregateID<BC.Person.Person>[] surroundingPersons = load.GetSurroundingPersons();
      return RenderLoadDetail(jumpers, surroundingPersons);
    }

    /// <summary>
    /// Stellt die Mitte des Ladezettels dar.
    /// </summary>
    /// <param name="jumpers">Gibt die leute im Flugzeug an.</param>
    /// <param name="surroundingPersons">Gibt die leute an die den Ladezettel in der Nähe betreffen.</param>
    /// <returns>Die graphische Repräsentation des Ladezettels.</returns>
    private VNode RenderLoadDetail(IEnumerable<JumperWrapper> jumpers, AggregateID<BC.Person.Person>[]? surroundingPersons)
    {
      if (IsTandemView)
      {
        // Collects the jump group IDs of all tandem jumpers, leaving out the default ID so
        // ungrouped tandems don't match every ungrouped jumper.
        AggregateID<JumpGroup>[] groupsWithTandem = jumpers
                                                   .Select(w => w.Jumper is { Jump: TandemJumpInfo } ? w.Jumper.JumpGroupID : default)
                                                   .Where(id => id != default)
                                                   .ToArray();
        // Keeps tandems and everyone in a tandem's group, such as a camera flyer. Empty slots
        // without a jumper are dropped.
        jumpers = jumpers.Where(w => w.Jumper is { } && (groupsWithTandem.Contains(w.Jumper.JumpGroupID) || w.Jumper.Jump is TandemJumpInfo));
      }

      // A null surrounding list, as passed by the tandem card, is treated as empty.
      return
        DOM.Div(ManifestStyles.LoadSheetBody,
                jumpers.Select(s => RenderLoadEntry(s, surroundingPersons.EmptyIfNull())));
    }

    /// <summary>
    /// Stellt den Fuß des Ladezettels dar.
    /// </summary>
    /// <param name="load">Gibt den Ladezettel an.</param>
    /// <returns>Die graphische Repräsentation des Ladezettels.</returns>
    private VNode RenderLoadFooter(LoadSheetEntry load)
      => DOM.Div(ManifestStyles.LoadSheetFooter);

    /// <summary>
    /// Stellt einen Springer im Ladezettel dar.
    /// </summary>
    /// <param name="skydiver">Gibt den Springer mit Meta-Informationen an.</param>
    /// <param name="surroundingPersons">Gibt die leute an die den Ladezettel in der Nähe betreffen.</param>
    /// <returns>Die graphische Repräsentation des Springers im Ladezettel.</returns>
    private VNode RenderLoadEntry(JumperWrapper skydiver, AggregateID<BC.Person.Person>[] surroundingPersons)
    {
      // Pilots see only the weight per slot, rig included, and it is null when the wrapper has no
      // weight. This check comes before the person check, so empty slots still get a line.
      if (IsPilotView)
        return Wrapper(DOM.Text(GetWeight(true), LoadViewStyles.LoadViewPersonFirst));
      // A slot without a person shows only the jumper icon.
      if (skydiver.Jumper?.Person is not { } person)
        return Wrapper(null);

      // The name format depends on the jumper type, with the default format when no type is known.
      LoadViewPersonNameDisplay nameDisplay = skydiver.Jumper?.JumperType is { } jumperType ? Projection<ConfigProjection>.Instance.LoadViewerConfig.GetNameDisplay(jumperType) : LoadViewPersonNameDisplay.Default;
      VNode nameNode = GetPersonNameNode(person, nameDisplay);

      ManifestConfigInfo manifestConfig = Projection<ConfigProjection>.Instance.ManifestConfig;
      // For team jumps the name is replaced by the team name. Unless DisplayTeamNamesInAllSlots is
      // set, only the first jumper of the jump shows it, and the others show empty text.
      if (skydiver.IsTeamJump && manifestConfig.DisplayTeamNames)
        nameNode = DOM.Text(manifestConfig.DisplayTeamNamesInAllSlots || skydiver.Jumper.IsFirstInJump ? skydiver.TeamName : null, LoadViewStyles.LoadViewPersonSecond);

      // For tandems and tandem passengers, staff also see the person's own weight without rig.
      Boolean showNormalWeight = skydiver.Jumper?.JumperType is JumperType.Tandem or JumperType.TandemPassenger;
      // Jumper types in StaffJumps, from the static import, get an amber rounded background.
      Boolean showsStaffStar = skydiver.Jumper is not null && StaffJumps.Contains(skydiver.Jumper.JumperType);
      // The first row holds the name, a star for requests in staff mode, a right-floating spacer,
      // "R" for rented gear and an attention icon. Staff mode adds a second row with weight,
      // overweight charge and a red remark.
      return Wrapper(
        DOM.Div(LoadViewStyles.LoadViewPerson,
          DOM.Row(BasicStyles.AlignItemsBaseline & (showsStaffStar ? Styles.BgAmber200 & Styles.RoundedLg : null),
            nameNode,
            IsStaffView && skydiver.IsRequest ? DOM.Icon("fas fa-star") : null,
            DOM.Div(BasicStyles.FloatRight),
            DOM.Text(skydiver.IsRenting ? "R" : null),
            surroundingPersons.Contains(person.PersonID) ? DOM.Icon("fas fa-exclamation", BasicStyles.AttentionText, ManifestStyles.JumperAttention) : null
          ),
          !IsStaffView
            ? null
            : DOM.Row(Styles.MultiTextRow,
                showNormalWeight ? DOM.Text(GetWeight(false)) : null,
                GetAlsText(skydiver),
                DOM.Text(person.Info.Remark).WithCustomStyle("color: #e62c2c;")
              )
        )
      );

      // Every line starts with the jumper's program icon. The connection flags let it draw links
      // to the neighbouring slots of the same group.
      VNode Wrapper(VNode? content)
        => DOM.Row(LoadViewStyles.LoadViewPersonLine,
          DOM.Div(ManifestController.RenderJumperIcon(skydiver.Jumper?.JumperType, JumperTypeTranslation.II(skydiver.Jumper), null, skydiver.Jumper?.GetPhotoVideoInfo(), skydiver.HasTopConnection, skydiver.HasBottomConnection) //Programm-Icon
          ),
          content //Personen-Icon
        );

      // Returns null when the wrapper has no weight info. Otherwise it returns the total weight or
      // only the person's weight, formatted with the default unit.
      String? GetWeight(Boolean includeRig)
      {
        WeightInfo? w = skydiver.GetWeight();
        if (w == null)
          return null;
        return FormatWeight(includeRig ? w.TotalWeight : w.PersonWeight);
      }
    }

    /// <summary>
    /// Generiert die Graphische Repräsentation des Springers.
    /// </summary>
    /// <param name="person">Gibt den Jumper an.</param>
    /// <param name="config">Gibt die Konfiguration der anzeige an.</param>
    /// <returns>Die Graphische Repräsentation des Springers.</returns>
    private VNode GetPersonNameNode(BC.Manifest.Person.SkydivingPerson person, LoadViewPersonNameDisplay config)
    {
      // Each name part is shortened or hidden according to its own mode.
      String first = GetPersonNameText(person.Info.FirstName, config.FirstNameMode),
             second = GetPersonNameText(person.Info.LastName, config.LastNameMode);
      // With a nickname, the nickname becomes the first text. The second text becomes the already
      // shortened names, joined with a space, if either mode shortens or hides. Otherwise it
      // becomes the person's first-initial-plus-last-name form. For example, with the last-name
      // mode set to FirstLetter, the second text becomes the full first name followed by the last
      // name's initial and a dot.
      if (config.ShowNickname && !String.IsNullOrWhiteSpace(person.Info.Nickname))
      {
        if (new[] { config.LastNameMode, config.FirstNameMode }.Any(mode => mode is LoadViewPersonNameDisplayMode.FirstLetter or LoadViewPersonNameDisplayMode.Hidden))
          second = first + " " + second;
        else
          second = person.FirstNameFirstLetterLastName;
        first = person.Info.Nickname;
      }

      return DOM.Fragment(
        DOM.Text(first, LoadViewStyles.LoadViewPersonFirst),
        DOM.Text(second, LoadViewStyles.LoadViewPersonSecond));

      // Names are trimmed first. FirstLetter turns a name longer than one character into its first
      // letter plus a dot. A one-letter name or null is returned unchanged.
      static String? GetPersonNameText(String? name, LoadViewPersonNameDisplayMode mode)
      {
        name = name?.Trim();
        return mode switch
        {
          LoadViewPersonNameDisplayMode.Hidden => null,
          LoadViewPersonNameDisplayMode.FullName => name,
          LoadViewPersonNameDisplayMode.FirstLetter => name?.Length > 1 ? $"{name[0]}." : name,
          _ => Log.Error($"{mode} not implemented", name)
        };
      }
    }

    /// <summary>
    /// Holt den ALS-Text des Springers.
    /// </summary>
    /// <param name="wrapper">Gibt den Springer an.</param>
    /// <returns>Der ALS-Text.</returns>
    private VNode? GetAlsText(JumperWrapper wrapper)
    {
      // Only tandem jumpers can have an overweight charge, and its name is shown in red.
      ThresholdOverweightCharge? charge = GetOverweightCharge(wrapper, JumperType.Tandem);
      if (charge == null)
        return null;
      return DOM.Text(charge.Name).WithCustomStyle("color: #e62c2c;");
    }

    /// <summary>
    /// Holt den überschreitungs-tarif eines springers je nach Gewicht.
    /// </summary>
    /// <param name="wrapper">Gibt den jumpr an.</param>
    /// <param name="typeRestriction">Gibt den ObjektTyp der soll genutzt werden.</param>
    /// <returns>Der Tarif.</returns>
    public static ThresholdOverweightCharge? GetOverweightCharge(JumperWrapper wrapper, JumperType typeRestriction)
    {
      // Returns null unless the jumper has the requested type and a tandem jump.
      if (wrapper.Jumper is not { } jumper || jumper.JumperType != typeRestriction || jumper.Jump is not TandemJumpInfo { } tj)
        return null;

      // A tandem without an assigned instructor has no payment to read charges from.
      if (tj.Instructor == default)
        return null;
      // Uses the instructor's payment that is in effect on the load sheet's date.
      WorkPaymentEntry? payment = Projection<WorkProjection>.Instance.GetEffectivePayment(tj.Instructor.PersonID, wrapper.LoadSheet.Info.Date);
      IOverweightCharge[]? charges = payment?.Info.Payment.TandemInstructor.OverweightCharges;
      // Picks the highest threshold the student's weight exceeds. With thresholds of 100, 110 and
      // 120 and a weight of 115, the 110 charge is returned. Null charges or a null weight give
      // null.
      return charges?.OfType<ThresholdOverweightCharge>()
                                         .OrderByDescending(c => c.Threshold)
                                         .FirstOrDefault(c => tj.Student?.Weight > c.Threshold);
    }

    /// <summary>
    /// Contains the visual styles for the load view.
    /// </summary>
    public class LoadViewStyles
    {
      /// <summary>
      /// Style handles for the load view. The matching CSS for each is defined in Rules.
      /// </summary>
      public static Style Clock,
                          LoadViewContainer,
         LoadViewHeader,
         GearUpLine,
         GearUpText,
         LoadViewPersonLine,
         LoadViewPerson,
         LoadViewPersonFirst,
         LoadViewPersonSecond,
         LoadViewIconContainer;

      /// <summary>
      /// A static constructor runs before any static field is first used, so the styles are
      /// registered before the first render reads them.
      /// </summary>
      static LoadViewStyles()
        => DOM.RegisterStyles<LoadViewStyles>();

      /// <summary>
      /// The clock is fixed to the bottom-right corner. A nested rule spaces the icon div in front
      /// of each person line, and the icon column is a vertical stack pushed down from the top.
      /// </summary>
      private Rule[] Rules
        => DOM.RuleSet(
          DOM.Def(Clock,
            DOM.Position("fixed"),
            DOM.Bottom("0"),
            DOM.Right("0"),
            DOM.Padding("1rem"),
            DOM.BackgroundColor("aliceblue"),
            DOM.FontSize("2rem")
          ),
          DOM.Def(LoadViewContainer,
            DOM.Display("flex"),
            DOM.FlexDirection("row")
          ),
          DOM.Def(LoadViewHeader,
            DOM.FontSize("1.5rem")
          ),
          DOM.Def(GearUpLine,
            DOM.Display("flex"),
            DOM.JustifyContent("space-between"),
            DOM.FlexWrap("wrap")
          ),
          DOM.Def(GearUpText,
            DOM.FontSize("0.7rem"),
            DOM.MarginTop("auto")
          ),
          DOM.Def(LoadViewPersonLine,
            DOM.MarginBottom("0.5rem"),
            DOM.Display("flex"),
            DOM.AlignItems("center"),
            DOM.Def(".& > div:first-child",
              DOM.MarginRight("0.25rem")
            )
          ),
          DOM.Def(LoadViewPerson,
            DOM.Width("13rem")
          ),
          DOM.Def(LoadViewPersonFirst,
            DOM.FontSize("1.3rem"),
            DOM.MarginLeft(".25rem"),
            DOM.MarginRight(".5rem"),
            DOM.MaxWidth("6rem"),
            DOM.TextOverflow("ellipsis"),
            DOM.Overflow("hidden"),
            DOM.WhiteSpace("nowrap")
          ),
          DOM.Def(LoadViewPersonSecond,
            DOM.FontSize("1.1rem"),
            DOM.Color("#3a3a3a"),
            DOM.TextOverflow("ellipsis"),
            DOM.Overflow("hidden"),
            DOM.WhiteSpace("nowrap")
          ),
          DOM.Def(LoadViewIconContainer,
            DOM.Display("flex"),
            DOM.FlexFlow("column"),
            DOM.MarginTop("4rem"),
            DOM.FontSize("2rem"),
            DOM.Def("> div",
              DOM.MarginBottom("0.5rem")
            )
          )
        );
    }
  }
}
