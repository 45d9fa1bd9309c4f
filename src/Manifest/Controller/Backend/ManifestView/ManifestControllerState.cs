/*
 * Holds the manifest screen's view state: which load sheets are expanded, the chosen day and
 * locations, the open edit window, and the pending selection of jumps, tandems, half sheets,
 * webshop orders or jump requests. Changing Date clears the open sheets, the selection and the
 * edit window. SelectedJumpers holds one selection kind at a time behind IJumpSelection. Each kind
 * checks whether a target load has room (and, for some kinds, no person clash) and builds a
 * deferred command for the drop. That command ends with the cleanup action, ResetSelection. Queue
 * counts and manifestable half sheets are read from the shared projections.
 */
#nullable enable
using MainApp.Manifest.Helpers;
using GarreMex.Waiver.Api;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.Manifest.Config;
using BC.Manifest.HalfSheet;
using BC.Manifest.JumpRequest;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.SchoolTandem;
using BC.Manifest;
using BC.Manifest.Gear;
using BC.Manifest.Ticket;
using BC.OrderItems;
using BC.Person;
using MainApp.Webshop.Controller.Backend;
using LoadSheet = BC.Manifest.LoadSheet.LoadSheet;
using SchoolTandem = BC.Manifest.SchoolTandem.SchoolTandem;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

/// <summary>
/// A class that contains the current state of the manifest controller. Holds POCO properties and 
/// and small amounts of logic.
/// </summary>
internal class ManifestControllerState
{
    /// <summary>
    /// Per-load-sheet view settings, filled lazily by the indexer below rather than up front.
    /// </summary>
    private readonly Dictionary<AggregateID<LoadSheet>, LoadSheetViewState> LoadSheetViewStates = new();

    /// <summary>
    /// First access for an ID creates a fresh state whose Order is the default enum value,
    /// RealSlot; later accesses return that same instance.
    /// </summary>
    public LoadSheetViewState this[AggregateID<LoadSheet> loadSheetID] => LoadSheetViewStates.GetOrCreate(loadSheetID, id => new(id));

    /// <summary>
    /// Sheets the user expanded by hand; as a set, opening a sheet twice keeps one entry, matched
    /// by LoadSheetEntry equality.
    /// </summary>
    private readonly HashSet<LoadSheetEntry> _OpenLoadSheets = new();

    /// <summary>
    /// Search matches come first, then hand-opened sheets; each is swapped for the projection's
    /// current entry when one exists, else the held entry is kept, and Distinct drops sheets that
    /// are both matched and opened.
    /// </summary>
    public IEnumerable<LoadSheetEntry> OpenLoadSheets => GetRelevantLoadSheetsForSearch().Concat(_OpenLoadSheets).Select(l => ACL.ES.Projection<LoadSheetProjection>.Instance[l.LoadSheetID] ?? l).Distinct();

    public SearchQuery ManifestSearch { get; set; } = SearchQuery.Empty;

    public EditWindow? EditWindow => _EditWindow;
    /// <summary>
    /// Written by SetEditWindow and cleared by the Date setter.
    /// </summary>
    public EditWindow? _EditWindow;

    public JumpType NewJumpMode;

    public enum LoadSheetJumpOrder { RealSlot, AddedToLoad }

    /// <summary>
    /// Mutable per-sheet settings keyed by LoadSheetID; the instances live in LoadSheetViewStates.
    /// </summary>
    public class LoadSheetViewState(AggregateID<LoadSheet> loadSheetID)
    {
        public AggregateID<LoadSheet> LoadSheetID { get; } = loadSheetID;

        public LoadSheetJumpOrder Order { get; set; }
    }

    private DateOnly _Date;
    /// <summary>
    /// Setting the same day again is a no-op, so open sheets and the selection survive redundant
    /// assignments.
    /// </summary>
    public DateOnly Date
    {
        get => _Date;
        set
        {
            if (_Date == value) return;

            // Open sheets, selection and edit window all refer to the old day's loads, so they are
            // dropped together when the day changes.
            _Date = value;
            CloseAllLoadSheets();
            SelectedJumpers = null;
            _EditWindow = null;
        }
    }

    public bool SetDateManually { get; set; }
    /// <summary>
    /// True when the date follows the default, or when it was chosen by hand but equals today.
    /// </summary>
    public bool SetDateIsToday => !SetDateManually || Date == Time.Today;

    public LocationSelectionModule LocationSelection = new(ScheduleType.Jumps);


    /// <summary>
    /// Starts at the default TimeOnly (midnight), so the first run treats everything since midnight
    /// as the previous window.
    /// </summary>
    private TimeOnly LastAutoCloseRun;

    /// <summary>
    /// Closes open sheets whose projected return (start plus cycle time) fell strictly between the
    /// last run and now; e.g. start 10:00, cycle 25 min, previous run 10:20, now 10:30 → 10:25
    /// closes. A sheet is closed only in the run whose window holds its return time, so a user can
    /// reopen it.
    /// </summary>
    public void AutoCloseLandingLoads()
    {
        var previousRun = LastAutoCloseRun;
        LastAutoCloseRun = Time.NowTime;

        // Copied to an array because CloseLoadSheet removes from the set while it is being
        // iterated.
        foreach (var loadSheet in _OpenLoadSheets.ToArray())
        {
            var projectedReturnTime = loadSheet.ProjectedStartTime.Add(loadSheet.Info.CycleTime);
            if (projectedReturnTime > previousRun && projectedReturnTime < LastAutoCloseRun)
                CloseLoadSheet(loadSheet);
        }
    }

    public void OpenLoadSheet(LoadSheetEntry loadSheet) => _OpenLoadSheets.Add(loadSheet);
    public void CloseLoadSheet(LoadSheetEntry loadSheet) => _OpenLoadSheets.Remove(loadSheet);

    public void ToggleLoadSheet(LoadSheetEntry loadSheet)
    {
        // Add returns false when the sheet is already open, which turns the call into a close.
        if (!_OpenLoadSheets.Add(loadSheet)) _OpenLoadSheets.Remove(loadSheet);
    }

    public void CloseAllLoadSheets() => _OpenLoadSheets.Clear();

    private IEnumerable<LoadSheetEntry> GetRelevantLoadSheetsForSearch()
    {
        // With no search text, no extra sheets are shown beyond those opened by hand.
        if (ManifestSearch.IsEmpty) return [];
        return ACL.ES.Projection<LoadSheetProjection>.Instance
            .GetLoadSheetsForDay(Date)
            .Where(ManifestSearch.Matches);
    }

    /// <summary>
    /// Returns something for the caller to run. If the current window is an unsaved new jump
    /// (JumpID default and form changed), it is a Func that applies that form first and switches
    /// windows only in OnSuccess; otherwise it is an Action that switches right away. getNewWindow
    /// may return null to close the window.
    /// </summary>
    public object? SetEditWindow(Func<EditWindow?> getNewWindow, Action? additionalAction = null)
    {
        return EditWindow is JumpEditWindow j && j.JumpID == default && j.Form.HasChanged
            ? new Func<CommandAction>(() => j.Apply(false) with { OnSuccess = () => setEditWindowAndAdditional() })
            : new Action(setEditWindowAndAdditional);

        void setEditWindowAndAdditional()
        {
            _EditWindow = getNewWindow?.Invoke();
            additionalAction?.Invoke();
        }
    }

    /// <summary>
    /// With nothing selected no load is a valid drop target.
    /// </summary>
    public bool CanMoveJumpers(LoadSheetEntry target) => SelectedJumpers?.CanMoveJumpers(target) ?? false;

    /// <summary>
    /// Passed to every selection as its cleanup action, so a finished or failed drop command clears
    /// the selection.
    /// </summary>
    private void ResetSelection() => SelectedJumpers = null;

    /// <summary>
    /// Picking a different kind of item replaces the current selection instead of mixing kinds; the
    /// same pattern repeats in the toggles below.
    /// </summary>
    public void ToggleJumperSelection(JumperWrapper jumperWrapper)
    {
        if (SelectedJumpers is not JumpSelection selection)
            SelectedJumpers = selection = new JumpSelection(ResetSelection);
        selection.Toggle(jumperWrapper);
    }

    public void ToggleSchoolTandemSelection(AggregateID<SchoolTandem> id)
    {
        if (SelectedJumpers is not SchoolTandemSelection selection)
            SelectedJumpers = selection = new SchoolTandemSelection(ResetSelection);
        selection.Toggle(id);
    }

    public void ToggleHalfSheetSelection(AggregateID<HalfsheetInfo> id)
    {
        if (SelectedJumpers is not HalfSheetSelection selection)
            SelectedJumpers = selection = new HalfSheetSelection(ResetSelection);
        selection.Toggle(id);
    }

    public void ToggleWebshopOrderSelection(OrderItemEntry item)
    {
        if (SelectedJumpers is not WebshopOrderSelection selection)
            SelectedJumpers = selection = new WebshopOrderSelection(ResetSelection);
        selection.Toggle(item);
    }

    /// <summary>
    /// Goes through SetEditWindow so an unsaved new jump is applied first; only then are the
    /// request viewer opened and the request toggled.
    /// </summary>
    public object? ToggleJumpRequestSelection(JumpRequestProjection.JumpRequestEntry request)
        => SetEditWindow(() => new RequestViewer(request), () =>
        {
            if (SelectedJumpers is not JumpRequestSelection selection)
                SelectedJumpers = selection = new JumpRequestSelection(ResetSelection);
            selection.Toggle(request.JumpRequestID);
        });

    public Style? GetLoadSheetStyles(LoadSheetEntry loadSheet)
    {
        // The selection marker applies only while the edit window edits this very sheet.
        Style? selected = EditWindow is LoadSheetEdit edit && edit.LoadSheetID == loadSheet.LoadSheetID ? MarkerStyles.Selected : null;

        Style? state = loadSheet.EffectiveState switch
        {
            LoadSheetState.OnCall => ManifestStyles.OnCall,
            LoadSheetState.TakenOff => ManifestStyles.TakenOff,
            LoadSheetState.Landed => ManifestStyles.Landed,
            LoadSheetState.LandingConfirmed => ManifestStyles.LandingConfirmed,
            _ => null,
        };

        // States other than the four listed give a null state style; the two styles are merged
        // with Style's & operator.
        return selected & state;
    }

    private static LoadSheetSettings GetSettings() => Projection<ConfigProjection>.Instance.ManifestConfig.GetLoadSheetSettings();

    /// <summary>
    /// Sums tandems and/or requested jumps according to the configured display mode; None
    /// short-circuits to 0.
    /// </summary>
    public int GetQueueCount()
    {
        var config = Projection<ConfigProjection>.Instance;
        var mode = config.ManifestConfig.ManifestQueueCountDisplayMode;
        if (mode == ManifestQueueCountDisplayMode.None) return 0;

        var countTandems = mode is ManifestQueueCountDisplayMode.Tandems or ManifestQueueCountDisplayMode.All;
        var countRequests = mode is ManifestQueueCountDisplayMode.JumpRequests or ManifestQueueCountDisplayMode.All;

        var tandemCount = 0;
        if (countTandems)
        {
            // Tandem source is picked in priority order: half sheets, then webshop order items,
            // then school tandems for Date; only one source is counted.
            if (config.ProgramConfig.Halfsheet.UseHalfsheets)
                tandemCount = Projection<HalfSheetProjection>.Instance.AllGroups
                    .Sum(group => GetManifestableHalfSheets(group.Entries).Count());
            else if (config.ProgramConfig.WebshopManifest.UseWebshopOrders)
                tandemCount = GetSlotsForSelectedLocations()
                    .Sum(t => t.Slot.OrderItems.Count(id => Projection<TandemTicketProjection>.Instance.CanOrderItemBeUsed(id)));
            else
                tandemCount = Projection<SchoolTandemProjection>.Instance[Date].Count();
        }

        var requestCount = 0;
        if (countRequests)
            requestCount = Projection<JumpRequestProjection>.Instance.GetActiveRequests()
                .OfDay(Date)
                .Sum(group => group.Request.Jumps.Length);

        return tandemCount + requestCount;
    }

    /// <summary>
    /// Pairs each time slot with its location; unknown location IDs are skipped and locations
    /// without a schedule for Date add nothing.
    /// </summary>
    public IEnumerable<(LocationEntry Location, SlotEntry Slot)> GetSlotsForSelectedLocations() =>
        LocationSelection.GetSelectedLocations()
            .Select(id => Projection<LocationProjection>.Instance[id])
            .WhereNotNull()
            .SelectMany(l => Tools.EmptyIfNull(l[Date]?.AllTimeSlots).Select(s => (l, s)));

    /// <summary>
    /// Filters to half sheets that can be placed on a load now; shared by the queue count and
    /// HalfSheetSelection.
    /// </summary>
    public static IEnumerable<HalfSheetEntry> GetManifestableHalfSheets(IEnumerable<HalfSheetEntry> collection)
    {
        return collection.Where(IsManifestable);

        static bool IsManifestable(HalfSheetEntry e)
        {
            // When class attendance is enabled, an entry that has not been to class is never
            // manifestable, whatever its type.
            if (Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.EnableClass && !e.WentToClass)
                return false;

            // Webshop-linked tandems need a usable ticket item; WooCommerce links never qualify;
            // sport companions qualify until manifested; unknown link or half-sheet types are
            // reported through Log.Error.
            return e.HalfSheet switch
            {
                HalfsheetInfo h => h.OrderLink switch
                {
                    WebshopOrderLink ol => Projection<TandemTicketProjection>.Instance.CanOrderItemBeUsed(ol.OrderItemID),
                    WooCommerceOrderLink => false,
                    var v => Log.Error($"{h.OrderLink.GetType().FullName} not implemented", false),
                },
                SportJumpingCompanionHalfsheetInfo => !e.IsManifested,
                var v => Log.Error($"{e.HalfSheet.GetType().FullName} not implemented", false),
            };
        }
    }

    /// <summary>
    /// Common surface of all selection kinds: a count, a drop-target check and a deferred move
    /// command taking the key state at drop time.
    /// </summary>
    public interface IJumpSelection
    {
        int Count { get; }
        bool CanMoveJumpers(LoadSheetEntry target);
        Func<KeyInfo, CommandAction?>? GetMoveCommand(JumperWrapper jumperWrapper);
    }

    /// <summary>
    /// At most one selection kind at a time; null means nothing is selected.
    /// </summary>
    public IJumpSelection? SelectedJumpers;

    public abstract class BaseSelection<T>
    {
        public int Count => SelectedItems.Count;

        public readonly HashSet<T> SelectedItems = [];

        public virtual void Toggle(T id)
        {
            // Add returns false for an item already present, which turns the toggle into a
            // removal.
            if (!SelectedItems.Add(id)) SelectedItems.Remove(id);
        }
    }

    /// <summary>
    /// Selection of jumps already placed on load sheets, moved or copied between loads.
    /// </summary>
    public class JumpSelection(Action cleanup) : BaseSelection<JumperWrapper>, IJumpSelection
    {
        public bool CopyModeEnabled { get; set; }

        public bool CanMoveJumpers(LoadSheetEntry target)
        {
            // Checks run in order: empty selection, same-load reorder, person clash, then slot
            // capacity.
            if (SelectedItems.Count == 0) return false;

            var areSomeSelectedsInThisLoad = SelectedItems.Any(j => j.LoadSheet.LoadSheetID == target.LoadSheetID);
            if (areSomeSelectedsInThisLoad) return SelectedItems.Count == 1; //If we clicked on a selection from the same load we can ONLY do that if just a single jump is selected

            // Persons already on the target load block the move, since a person cannot be on one
            // load twice.
            var usedPersons = SelectedItems.SelectMany(j => j.Jumper.Jump.GetPersons()).ToHashSet();
            if (usedPersons.Overlaps(target.GetJumpers())) return false;

            // Compares the selection's total slots with the target's free slots; e.g. 5 needed
            // against 4 remaining refuses the drop.
            var neededSlots = SelectedItems.Sum(j => j.Jumper.Jump.GetNeededSlots());
            if (neededSlots > target.RemainingSlots) return false;

            return true;
        }

        public override void Toggle(JumperWrapper jumperWrapper)
        {
            // Wrappers without a jumper (such as empty slots) cannot be selected.
            if (jumperWrapper.Jumper == null) return;

            var jumper = jumperWrapper.Jumper;
            // Looks for an already selected item with the same jump or sharing a non-default jump
            // group; a hit is removed instead of adding the new item, so one group is never
            // selected twice.
            var find = SelectedItems.FirstOrDefault(j => j.Jumper!.Jump.JumpID == jumper.Jump.JumpID || (j.Jumper.JumpGroupID != default
                    && j.Jumper.JumpGroupID == jumper.JumpGroupID));

            if (find == null)
            {
                if (!SelectedItems.Add(jumperWrapper)) //Add returns "false" if it already exists, so we basically noop that
                    SelectedItems.Remove(jumperWrapper);//But if someone clicks on the same jumper twice, we remove it from the selection
            }
            else
                SelectedItems.Remove(find);//Moving within the same group, we remove the "other" selection
        }

        /// <summary>
        /// Null when nothing is selected. Otherwise the returned function decides move or copy only
        /// when the drop happens. The source load is taken from the first selected item.
        /// </summary>
        public Func<KeyInfo, CommandAction?>? GetMoveCommand(JumperWrapper jumperWrapper)
        {
            if (SelectedItems.Count == 0) return null;

            return key =>
            {
                var moveFrom = SelectedItems.First().LoadSheet.LoadSheetID;
                var moveTo = jumperWrapper.LoadSheet.LoadSheetID;

                ICommand command;

                if (moveFrom == moveTo)
                {
                    //Within the same load we can't copy a jump - it wouldn't really make sense, would it?
                    if (SelectedItems.Count != 1) return null;
                    // Reordering within one load handles a single jump only; larger selections
                    // give no command.
                    command = new MoveJumpsInSameLoad(moveTo, jumperWrapper.Slot, SelectedItems.FirstOrDefault()?.Jumper?.Jump.JumpID ?? default);
                }
                else
                {
                    // Each grouped selected jump contributes its whole group, resolved through the
                    // source sheet's indexers. A final group with the default ID gathers the
                    // ungrouped jumps and may be empty.
                    var jumpGroups = SelectedItems
                        .Where(j => j.Jumper!.JumpGroupID != default)
                        .Select(j => new JumpGroup(j.Jumper.JumpGroupID, j.LoadSheet[j.Jumper.JumpGroupID]
                            .Select(jid => j.LoadSheet[jid]).ToArray()))
                        .Append(new JumpGroup(default, SelectedItems.Where(j => j.Jumper!.JumpGroupID == default)
                            .Select(j => j.LoadSheet[j.Jumper.Jump.JumpID]).ToArray()))//Don't forget moving any jumps without a group ID
                        .ToArray();
                    // Holding Shift or enabling copy mode copies the jumps instead of moving them.
                    if (key.Shift || CopyModeEnabled)
                        command = new CopyJumps(moveTo, jumperWrapper.Slot, moveFrom, jumpGroups, GetSettings());
                    else
                        command = new MoveJumps(moveTo, jumperWrapper.Slot, moveFrom, jumpGroups, GetSettings());
                }

                return new CommandAction(command, null, cleanup);
            };
        }
    }

    /// <summary>
    /// Selection of school tandems from waivers, each scheduled as a new tandem jump.
    /// </summary>
    public class SchoolTandemSelection(Action cleanup) : BaseSelection<AggregateID<SchoolTandem>>, IJumpSelection
    {
        public bool CanMoveJumpers(LoadSheetEntry target)
        {
            if (SelectedItems.Count == 0) return false;

            var selections = SelectedItems
                .Select(id => Projection<SchoolTandemProjection>.Instance[id])
                .WhereNotNull();

            // A tandem takes 2 slots, or 3 when outside video or photo is booked; tandems missing
            // from the projection count nothing.
            var neededSlots = selections.Sum(t => !t.WaiverEntry.OutsideVideo && !t.WaiverEntry.OutsidePhoto ? 2 : 3);
            if (neededSlots > target.RemainingSlots) return false;

            return true;
        }

        public Func<KeyInfo, CommandAction?>? GetMoveCommand(JumperWrapper jumperWrapper)
        {
            if (SelectedItems.Count == 0) return null;

            return key =>
            {
                var commands = new List<ICommand>();

                // Every tandem gets its own new jump ID, a waiver link and the configured default
                // altitude, all aimed at the dropped slot; entries missing from the projection are
                // skipped.
                foreach (var id in SelectedItems)
                {
                    var entry = Projection<SchoolTandemProjection>.Instance[id];
                    if (entry == null) continue;

                    var waiver = entry.WaiverEntry;

                    commands.Add(new ScheduleJump(jumperWrapper.LoadSheet.LoadSheetID, jumperWrapper.Slot,
                        new TandemJumpInfo(
                            JumpID: AggregateID<IJump>.Create(),
                            new TandemStudentInfo(waiver.Weight, waiver.FirstName, waiver.LastName, waiver.EMail, null, waiver.DateOfBirth, null),
                            default,
                            default,
                            new WaiverLink(entry.SchoolTandemID),
                            AltitudeInFeet: Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitude,
                            TandemLevel.Unknown,
                            CameraPackageInfo.FromPhotoVideoInfo(waiver.HandcamPhoto, waiver.HandcamVideo, waiver.OutsidePhoto, waiver.OutsideVideo),
                            false,
                            JumpRideDownType.PayingJump),
                        GetSettings()));
                }

                // All schedules go out as one batch, and the cleanup action is passed both as the
                // callback taking an argument and as the final argument.
                return new CommandAction(new BatchCommand(commands.ToArray()), e => cleanup(), cleanup);
            };
        }
    }

    /// <summary>
    /// Selection of half-sheet groups; each group expands into its manifestable entries at check
    /// and drop time.
    /// </summary>
    public class HalfSheetSelection(Action cleanup) : BaseSelection<AggregateID<HalfsheetInfo>>, IJumpSelection
    {
        public bool CanMoveJumpers(LoadSheetEntry target)
        {
            if (SelectedItems.Count == 0) return false;

            // Slots per entry: tandem with outside camera 3, other tandem 2, sport companion 1; an
            // unknown half-sheet type throws.
            var neededSlots = SelectedEntries.Sum(e => e.HalfSheet switch
            {
                HalfsheetInfo h => h.PackageInfo.OutsideCamera.HasAny() ? 3 : 2,
                SportJumpingCompanionHalfsheetInfo h => 1,
                var u => throw ThrowHelper.UnknownHalfSheetInfoType(e.HalfSheet),
            });
            if (neededSlots > target.RemainingSlots) return false;

            // Any instructor, videographer or sport jumper already on the target load blocks the
            // drop.
            var usedPersons = target.GetJumpers().Intersect(SelectedEntries.SelectMany(e => GetJumperPersonIDs(e)));
            if (usedPersons.Any()) return false;

            return true;
        }

        public IEnumerable<HalfSheetEntry> SelectedEntries => SelectedItems.SelectMany(GetEntriesForGroup);

        private IEnumerable<HalfSheetEntry> GetEntriesForGroup(AggregateID<HalfsheetInfo> groupID) =>
            GetManifestableHalfSheets(Tools.EmptyIfNull(Projection<HalfSheetProjection>.Instance[groupID]?.Entries));

        /// <summary>
        /// Entries are placed one after another from the dropped slot, each advancing the offset by
        /// its slot count. E.g. drop at slot 4: a camera tandem fills 4 to 6 and the next starts at
        /// 7. Entries that yield no jump are skipped without advancing.
        /// </summary>
        public Func<KeyInfo, CommandAction?>? GetMoveCommand(JumperWrapper jumperWrapper)
        {
            if (SelectedItems.Count == 0) return null;

            return key =>
            {
                var commands = new List<ICommand>();
                var slot = 0;

                var moveTo = jumperWrapper.LoadSheet.LoadSheetID;

                foreach (var id in SelectedItems)
                {
                    var jumps = new List<AggregateID<IJump>>();
                    foreach (var entry in GetEntriesForGroup(id))
                    {
                        var (jump, slotsTaken) = GetJump(entry);
                        if (jump == null) continue;

                        jumps.Add(jump.JumpID);

                        commands.Add(new ScheduleJump(moveTo, jumperWrapper.Slot + slot, jump, GetSettings()));
                        slot += slotsTaken;
                    }

                    //If there are multiple jumps in the half sheet, we group them,
                    //so they stay together in the load sheet
                    if (jumps.Count > 1) commands.Add(new GroupJumps(moveTo, jumps.ToArray(), false));
                }

                return new CommandAction(new BatchCommand(true, commands.ToArray()), e => cleanup(), cleanup);
            };
        }

        /// <summary>
        /// Returns the jump to schedule plus the slots it occupies, using the same counts as
        /// CanMoveJumpers.
        /// </summary>
        private (IJump? Jump, int SlotsTaken) GetJump(HalfSheetEntry entry) => entry.HalfSheet switch
        {
            HalfsheetInfo h => (GetHalfSheetJump(entry.HalfSheetID, h), h.PackageInfo.OutsideCamera.HasAny() ? 3 : 2),
            SportJumpingCompanionHalfsheetInfo h => (GetSportJump(entry.HalfSheetID, h), 1),
            var u => throw ThrowHelper.UnknownHalfSheetInfoType(entry.HalfSheet),
        };

        /// <summary>
        /// Null when no school tandem exists for the half sheet's waiver, which makes the caller
        /// skip the entry. Instructor and videographer are set only when one was requested.
        /// </summary>
        private static TandemJumpInfo? GetHalfSheetJump(AggregateID<HalfSheet> halfSheetID, HalfsheetInfo halfSheet)
        {
            var schoolTandem = Projection<SchoolTandemProjection>.Instance[halfSheet.WaiverID];
            if (schoolTandem == null) return null;

            return new TandemJumpInfo(
                JumpID: AggregateID<IJump>.Create(),
                new TandemStudentInfo(
                    halfSheet.Weight,
                    schoolTandem.WaiverEntry.FirstName,
                    schoolTandem.WaiverEntry.LastName,
                    schoolTandem.WaiverEntry.EMail,
                    null,
                    schoolTandem.WaiverEntry.DateOfBirth,
                    halfSheet.Remark),
                halfSheet.RequestedInstructor == default ? default :
                    new StaffMemberInfo(halfSheet.RequestedInstructor, default, PayAsPackage: true),
                halfSheet.RequestedVideographer == default ? default :
                    new StaffMemberInfo(halfSheet.RequestedVideographer, default, PayAsPackage: true),
                new HalfsheetLink(halfSheetID),
                AltitudeInFeet: halfSheet.Altitude,
                halfSheet.TandemLevel,
                halfSheet.PackageInfo,
                false,
                JumpRideDownType.PayingJump);
        }

        /// <summary>
        /// Builds a sport jump for the companion, carrying any gear rental the gear projection
        /// holds for that person.
        /// </summary>
        private SportJumpInfo GetSportJump(AggregateID<HalfSheet> halfSheetID, SportJumpingCompanionHalfsheetInfo s) => new(
            JumpID: AggregateID<IJump>.Create(),
            new JumperInfo(s.PersonID, Projection<GearProjection>.Instance.GetRental(s.PersonID)),
            AltitudeInFeet: s.Altitude,
            SportjumperDiscountType.None,
            s.GetSportType(),
            null,
            default,
            new HalfsheetLink(halfSheetID));

        /// <summary>
        /// Gets all persons that are associated with a given half sheet entry
        /// </summary>
        /// <param name="e">The half sheet entry to get the jumper persons for</param>
        /// <returns>All the IDs of persons linked to the half sheet entry. Could be instructor, videographer or the jumper</returns>
        private static IEnumerable<AggregateID<Person>> GetJumperPersonIDs(HalfSheetEntry e)
        {
            // A requested videographer counts only when the package includes an outside camera.
            switch (e.HalfSheet)
            {
                case HalfsheetInfo h:
                    if (h.RequestedInstructor != default)
                        yield return h.RequestedInstructor;

                    if (h.RequestedVideographer != default && h.PackageInfo.OutsideCamera.HasAny())
                        yield return h.RequestedVideographer;

                    break;
                case SportJumpingCompanionHalfsheetInfo h:
                    yield return h.PersonID;
                    break;
                default:
                    throw ThrowHelper.UnknownHalfSheetInfoType(e.HalfSheet);
            }
        }
    }

    /// <summary>
    /// Selection of webshop order items, each turned into a scheduled jump by CommandHelpers.
    /// </summary>
    public class WebshopOrderSelection(Action cleanup) : BaseSelection<OrderItemEntry>, IJumpSelection
    {
        public bool CanMoveJumpers(LoadSheetEntry target)
        {
            if (SelectedItems.Count == 0) return false;

            //We always need the minimum of 2 slots per tandem
            var neededSlots = SelectedItems.Sum(i => 2);
            if (neededSlots > target.RemainingSlots) return false;

            return true;
        }

        public Func<KeyInfo, CommandAction?>? GetMoveCommand(JumperWrapper jumperWrapper)
        {
            // No empty check here, unlike the other kinds: an empty selection yields a batch with
            // no commands.
            return key =>
            {
                IEnumerable<ScheduleJump> GetCommands()
                {
                    var slot = 0;
                    foreach (var orderItem in SelectedItems)
                    {
                        // Items for which no schedule command is built are skipped and do not
                        // advance the slot offset; otherwise the offset grows by the slots the
                        // helper reports.
                        var scheduleCommand = CommandHelpers.ScheduleJumpFromOrderItem(orderItem, jumperWrapper.LoadSheet.LoadSheetID,
                            jumperWrapper.Slot + slot, out var slotsNeeded);

                        if (scheduleCommand is not null)
                        {
                            yield return scheduleCommand;
                            slot += slotsNeeded;
                        }
                    }
                }

                //We do this, since we need to calculate the list anyways, to calculate the group commands
                //and getting the order items, is O(1), but it touches the projection, which we would need to lock.

                //If we'd call the function twice, we'd have to lock the projections twice, which seems wasteful when
                //we just could improve that locking function.
                var cmds = GetCommands().ToArray();

                return new CommandAction(new BatchCommand(true, [
                    ..cmds,
                    ..CommandHelpers.GroupWebshopOrderTandems(cmds),
                    ]),
                    e => cleanup(), cleanup);
            };
        }
    }

    /// <summary>
    /// Selection of open jump requests, each scheduled as its requested group.
    /// </summary>
    public class JumpRequestSelection(Action cleanup) : BaseSelection<AggregateID<JumpRequest>>, IJumpSelection
    {
        public bool CanMoveJumpers(LoadSheetEntry target)
        {
            if (!SelectedItems.Any()) return false;

            var selections = SelectedItems
                .Select(id => Projection<JumpRequestProjection>.Instance[id])
                .WhereNotNull();

            //First check if we have enough space in the load sheet for the given jump count
            var neededSlots = selections.Sum(r => r.Request.Jumps.Sum(j => j.GetNeededSlots()));
            if (neededSlots > target.RemainingSlots) return false;

            //Next we check, if any of the events' jumpers are already placed/occupied in the load sheet
            var usedPersons = target.GetJumpers().Intersect(SelectedEntries.SelectMany(e => e.Request.Jumps.SelectMany(j => j.GetPersons())));
            if (usedPersons.Any()) return false;

            return true;
        }

        public IEnumerable<JumpRequestProjection.JumpRequestEntry> SelectedEntries =>
            SelectedItems.Select(id => Projection<JumpRequestProjection>.Instance[id]).WhereNotNull();

        /// <summary>
        /// Each request becomes one ScheduleRequestedGroup aimed at the dropped slot, carrying its
        /// group ID and jumps.
        /// </summary>
        public Func<KeyInfo, CommandAction?>? GetMoveCommand(JumperWrapper jumperWrapper)
        {
            if (SelectedItems.Count == 0) return null;

            return key =>
            {
                var commands = SelectedEntries.Select(e => new ScheduleRequestedGroup(jumperWrapper.LoadSheet.LoadSheetID,
                    jumperWrapper.Slot, e.JumpRequestID, e.JumpGroupID, e.Request.Jumps)).ToArray();

                return new CommandAction(new BatchCommand(commands), e => cleanup(), cleanup);
            };
        }
    }
}
