/*
 * Builds the backend manifest screen as virtual DOM: a header of controls, a side panel of tabbed
 * queues of people waiting to be put on a load, one card per open load sheet, and an optional edit
 * window. Most UI state lives in a shared ManifestControllerState that click handlers change, and
 * Render reads it again on each refresh. Queue tabs are produced lazily by GetQueues. Each tab's
 * content builder also fills a PersonCounter, and that count decides whether the tab is shown.
 * Load sheet cards are split into header, body and footer renderers that read per-sheet view
 * state. Commands such as rain checks and state changes are wrapped in CommandAction objects for
 * the UI to dispatch.
 */
using ACL;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using ACL.ES;
using ACL.MUI.Components;
using ACL.MQ;
using ACL.NUI;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.Location.Command;
using BC.Manifest;
using BC.Manifest.Aircraft;
using BC.Manifest.Config;
using BC.Manifest.HalfSheet;
using BC.Manifest.HalfSheet.Command;
using BC.Manifest.JumpRequest;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.OrderItems;
using BC.Person;
using MainApp.Manifest.Controller.RenderHelpers;
using MainApp.Manifest.TranslationExtensions;
using static ACL.MUI.DOM;
using ACL.MUI;
using MainApp.Manifest.Export.Printers;
using MainApp.Webshop;

namespace MainApp.Manifest.Controller.Backend.ManifestView
{
    class ManifestController
    {
        /// <summary>
        /// Which queue tab is active; None until the first non-empty tab is rendered and claims the
        /// selection.
        /// </summary>
        private QueueSelectionMode QueueSelection;
        /// <summary>
        /// Shared state for the date, location filter, selected jumpers, edit window and
        /// per-load-sheet view options; handlers created in this class close over it.
        /// </summary>
        private readonly ManifestControllerState State = new();
        private readonly LoadSheetPrinter LoadSheetPrinter = new();

        /// <summary>
        /// Yields each custom jump type whose definitions are missing from the configuration, so
        /// the header never offers a mode that has nothing to configure it. Each null definition
        /// set hides exactly one jump type.
        /// </summary>
        internal static IEnumerable<JumpType> GetUnavailableJumpTypes()
        {
            var config = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig;
            if (config.ObserverDefinitions == null) yield return JumpType.Observer;
            if (config.SpecialtyJumpDefinitions == null) yield return JumpType.Specialty;
            if (config.TandemInstructorTrainingDefinitions == null) yield return JumpType.TandemTraining;
        }

        /// <summary>
        /// Runs the content builder before anything else, so the counter it fills is complete when
        /// tested. A tab with zero people yields null and is left out. The header is returned as a
        /// function of "is active", so RenderQueues can pick the active style after all tabs exist.
        /// </summary>
        private (QueueSelectionMode mode, Func<bool, VNode> header, VNode[] entries)? RenderSourceTabWithCounter(
            string caption,
            QueueSelectionMode mode,
            Func<PersonCounter, VNode[]> getContent)
        {
            var counter = new PersonCounter();
            var content = getContent(counter);
            if (counter.Count == 0) return null;
            // The first non-empty tab rendered becomes the default selection; later tabs never
            // take it over.
            if (QueueSelection == QueueSelectionMode.None) QueueSelection = mode;
            return (
                mode,
                isActive => Row(
                    Styles.ItemsBaseline & Styles.PL1 & Styles.GapX2 & (isActive ? null : BasicStyles.CardHover) & Styles.Rounded3xl,
                    () => QueueSelection = mode,
                    Text(caption, isActive ? Styles.FontBold : null),
                    Text(counter.Count.ToString(), Styles.PX1 & Styles.PY0p5 & Styles.Rounded2xl & Styles.BgAmber300 & Styles.TextXs)
                ),
                content
            );
        }

        /// <summary>
        /// Lazily yields at most two tabs, tandem first and then sport requests, each present only
        /// if it counted at least one person.
        /// </summary>
        private IEnumerable<(QueueSelectionMode mode, Func<bool, VNode> header, VNode[] entries)> GetQueues()
        {
            // The caption is chosen by later assignments overriding earlier ones: with both half
            // sheets and webshop orders enabled, the orders caption wins.
            string tabCaption = Tr.Waivers;
            if (Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.UseHalfsheets)
                tabCaption = Tr.CheckedInTandems;
            if (Projection<ConfigProjection>.Instance.ProgramConfig.WebshopManifest.UseWebshopOrders)
                tabCaption = Tr.Orders;
            var tandemTab = RenderSourceTabWithCounter(
                caption: tabCaption,
                mode: QueueSelectionMode.Tandem,
                getContent: RenderTandemSchool
            );

            if (tandemTab is not null) yield return tandemTab.Value;

            var sportTab = RenderSourceTabWithCounter(
                caption: Tr.SportJump,
                mode: QueueSelectionMode.SportRequest,
                getContent: RenderJumpRequests
            );

            if (sportTab is not null) yield return sportTab.Value;
        }

        public int GetBadgeCount() => State.GetQueueCount();

        /// <summary>
        /// Renders the top controls. It also repairs State.NewJumpMode when the current mode became
        /// unavailable, falling back to the first available mode, or to the enum default if none
        /// remain.
        /// </summary>
        public VNode RenderHeader()
        {
            var jumpModes = Enum.GetValues<JumpType>().Except(GetUnavailableJumpTypes()).ToArray();
            if (!jumpModes.Contains(State.NewJumpMode))
                State.NewJumpMode = jumpModes.FirstOrDefault();

            return Div(
                Row(
                    ManifestStyles.HeaderStyle,
                    Button(T.Add2(Tr.LoadSheet)).WithOnClick(State.SetEditWindow(() => new LoadSheetEdit(State.LocationSelection.GetSelectedLocations().FirstOrDefault(), State.Date, State))),
                    Row(
                        ManifestStyles.JumpModeContainer,
                        jumpModes.Select(jumpMode =>
                        {
                            var selected = State.NewJumpMode == jumpMode ? MarkerStyles.Selected : null;
                            return Div(
                                ManifestStyles.JumpMode & selected,
                                () => State.NewJumpMode = jumpMode,
                                jumpMode.T()
                            );
                        })
                    ),
                    State.SelectedJumpers?.Count > 0 ? Button(Tr.ClearSelection, ButtonType.Light, () => State.SelectedJumpers = null) : null,
                    State.SelectedJumpers is ManifestControllerState.HalfSheetSelection { Count: > 0 } hs &&
                        hs.SelectedEntries.Any(h => h.HalfSheet is IOrderLinkedHalfSheetInfo { OrderLink: WebshopOrderLink } or SportJumpingCompanionHalfsheetInfo)
                            ? Button(Tr.RainCheck, ButtonType.Danger, () => IssueRaincheck(hs))
                            : null,
                    Div(CheckBox(Tr.ManualDate, () => State.SetDateManually, b => State.SetDateManually = b)),
                    State.SetDateManually ? DateInput(Tr.Date, State.Date, d => State.Date = d) : null,
                    SearchInput(Tr.Search, State.ManifestSearch.Query, s => State.ManifestSearch = (SearchQuery)s, BasicStyles.W10C)
                ),
                Row(ManifestStyles.HeaderStyle, State.LocationSelection.Render())
            );
        }

        /// <summary>
        /// Removes every selected half sheet and reschedules the webshop order items behind them,
        /// all in one batch. Companion half sheets are removed but contribute no order items,
        /// because only IOrderLinkedHalfSheetInfo with a WebshopOrderLink yields an ID. After the
        /// command succeeds, the selection is cleared.
        /// </summary>
        private CommandAction IssueRaincheck(ManifestControllerState.HalfSheetSelection hs)
        {
            var entries = hs.SelectedEntries.ToArray();
            // An empty selection produces no action at all.
            if (entries.Length == 0) return null;
            var faultyItems = entries.Select(e => e.HalfSheet as IOrderLinkedHalfSheetInfo).Select(l => l?.OrderLink).OfType<WebshopOrderLink>().Select(l => l.OrderItemID).ToArray();
            var command = GetIssueRaincheckCommand(faultyItems, SchedulingType.JumpRequestDelayed);

            return new(
                new BatchCommand(true, entries
                    .Select(e => new RemoveHalfSheet(e.HalfSheetID))
                    .Append(command)
                    .ToArray()),
                null,
                () => State.SelectedJumpers = null
            );
        }

        /// <summary>
        /// Turns order item IDs into scheduling commands grouped by location. For example, three
        /// items where two sit at location A and one at B give two ScheduleOrderItems commands.
        /// Items with no scheduled entry, or whose location cannot be resolved, are silently
        /// dropped, so an empty input or all-missing input yields an empty batch.
        /// </summary>
        public static ICommand GetIssueRaincheckCommand(AggregateID<OrderItem>[] orderItemIDs, SchedulingType reason)
        {
            ICommand[] commands =
            [
                ..orderItemIDs
                    .Select(id =>
                    {
                        var scheduledItem = Projection<LocationProjection>.Instance[id]?.Info;
                        var scheduledLocation = Projection<LocationProjection>.Instance[scheduledItem?.LocationID ?? default];
                        var locationID = scheduledLocation?.LocationID ?? default;
                        // Both the scheduled entry and a non-default resolved location are
                        // required; anything else becomes null and is filtered out below.
                        if (scheduledItem is null || locationID == default) return null;
                        return new ScheduledOrderItem(id, scheduledItem.OrderID, default, reason, scheduledItem.LocationID);
                    })
                    .Where(w => w is not null)
                    .GroupBy(s => s.LocationID)
                    .Select(locationGroup => new ScheduleOrderItems(locationGroup.Key, [.. locationGroup])),
            ];

            return new BatchCommand(commands);
        }

        /// <summary>
        /// Entry point of the screen. It reads the clock and state on each call, so it must be
        /// called repeatedly to stay current.
        /// </summary>
        public VNode Render()
        {
            // Without a manual date, the view follows the current day, so it rolls over at
            // midnight.
            if (!State.SetDateManually) State.Date = Time.Today;
            // Runs before rendering so load sheets closed here do not appear in OpenLoadSheets
            // below.
            State.AutoCloseLandingLoads();
            // Schedules the next re-render in ten seconds, which keeps countdowns and auto-closing
            // up to date without user input.
            UIContext.RefreshIn(TimeSpan.FromSeconds(10));

            return Row(ManifestStyles.MainWindow,
                RenderQueues(),
                Fragment(State.OpenLoadSheets.OrderBy(l => l.ProjectedStartTime).Select(l => RenderLoadSheet(l))),
                State.EditWindow?.Render(w => State._EditWindow = w)
            );
        }

        public VNode RenderLoadTimeline() => LoadTimeline.Render(State);

        /// <summary>
        /// Returns null when no tab has any entries. With a single tab, that tab is always shown as
        /// active whatever QueueSelection holds. With two tabs, both headers are listed and only
        /// the selected tab's entries are rendered.
        /// </summary>
        VNode RenderQueues()
        {
            var items = GetQueues().ToArray();

            if (items.Length == 0)
                return null;

            if (items.Length == 1)
                return ScrollContainer(
                    items[0].header(true),
                    Fragment(items[0].entries),
                    footer: null
                ).WithKey(this);

            return ScrollContainer(
                Fragment(items.Select(t => t.header(t.mode == QueueSelection))),
                Fragment(items.FirstOrDefault(t => t.mode == QueueSelection).entries),
                footer: null
            ).WithKey(this);
        }

        /// <summary>
        /// Picks the tandem data source from configuration. Half sheets are checked first, then
        /// webshop orders, and otherwise the school tandem waivers for State.Date are used.
        /// </summary>
        VNode[] RenderTandemSchool(PersonCounter counter)
        {
            if (Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.UseHalfsheets)
                return [.. Projection<HalfSheetProjection>.Instance.AllGroups.Where(g => ManifestControllerState.GetManifestableHalfSheets(g.Entries).Any()).Select(g => RenderHalfSheetGroup(g, counter))];
            if (Projection<ConfigProjection>.Instance.ProgramConfig.WebshopManifest.UseWebshopOrders)
                return RenderWebshopOrders(counter);

            return [.. Projection<SchoolTandemProjection>.Instance[State.Date].Select(waiver => RenderTandemSchoolEntry(waiver, counter))];
        }

        VNode[] RenderWebshopOrders(PersonCounter counter)
        {
            // Slots of the selected locations in start-time order; slots that render null are
            // dropped.
            return [.. State.GetSlotsForSelectedLocations().OrderBy(s => s.Slot.StartTime).Select(t => RenderSlot(t.Location, t.Slot, counter)).WhereNotNull()];
        }

        /// <summary>
        /// Returns null when the slot has no booked capacity or none of its order items can still
        /// be used for a tandem ticket, so empty slots vanish from the queue.
        /// </summary>
        VNode RenderSlot(LocationEntry location, SlotEntry slot, PersonCounter counter)
        {
            if (slot.UsedCapacity == 0 || slot.OrderItems.All(id => !Projection<TandemTicketProjection>.Instance.CanOrderItemBeUsed(id))) return null;

            return Div(
                Row(
                    H3(slot.StartTime.ToShortTimeString()),
                    location.LocationID.RenderLocationPill(State.LocationSelection)
                ),
                Fragment(
                    [.. slot.OrderItems.Where(id => Projection<TandemTicketProjection>.Instance.CanOrderItemBeUsed(id))
                        .Select(id => Projection<OrderProjection>.Instance[id])
                        .WhereNotNull()
                        .GroupBy(i => i.OrderID)
                        .Select(g => RenderOrderColumn(g.ToArray()))]
                )
            );

            // Counts every item in the order and renders them as a chain. For example, with three
            // items the first has only a bottom connection, the middle has both, and the last has
            // only a top connection.
            VNode RenderOrderColumn(OrderItemEntry[] group)
            {
                counter.AddCount(group.Length);

                // Clicking a slot toggles that order item in the webshop selection; the booking
                // action jumps to the order in the backend.
                return Fragment([
                    ..group.Select((i, index) => Jumper.RenderJumperSlot(ConvertToEntry(i), (State.SelectedJumpers as ManifestControllerState.WebshopOrderSelection)?.SelectedItems.Contains(i) ?? false, false, () => State.ToggleWebshopOrderSelection(i), null, () => Session.Instance.BackendController.GoToTandemBooking(i.OrderID, i.OrderItem.OrderItemID), index > 0, index < group.Length - 1))
                ]);
            }
        }

        /// <summary>
        /// Turns a school tandem waiver into a synthetic tandem jumper for display. Each waiver
        /// counts as one person, and the camera marker is set when the waiver asks for an outside
        /// photo or video.
        /// </summary>
        VNode RenderTandemSchoolEntry(SchoolTandemEntry entry, PersonCounter counter)
        {
            bool isSelected = (State.SelectedJumpers as ManifestControllerState.SchoolTandemSelection)?.SelectedItems.Contains(entry.SchoolTandemID) ?? false;

            counter.AddCount(1);

            var student = new TandemStudentPerson(new PersonInfo(FirstName: entry.WaiverEntry.FirstName, LastName: entry.WaiverEntry.LastName), entry.WaiverEntry.Weight, entry.WaiverEntry.EMail, null);
            var jumper = new JumperEntry(TandemJumpInfo.Default, JumperType.Tandem, student, JumpRideDownType.Normal, false, default, true, true);
            return Jumper.RenderJumperSlot(
                jumper,
                isSelected,
                false,
                () => State.ToggleSchoolTandemSelection(entry.SchoolTandemID),
                null,
                null,
                false,
                false,
                Jumper.AttentionType.None,
                false,
                false,
                entry.WaiverEntry.OutsidePhoto || entry.WaiverEntry.OutsideVideo
            );
        }

        /// <summary>
        /// Renders one half-sheet group. Selection is per group, so clicking any jumper toggles the
        /// whole group, and every slot shows the same selected state.
        /// </summary>
        VNode RenderHalfSheetGroup(HalfSheetGroupEntry entry, PersonCounter counter)
        {
            bool isSelected = (State.SelectedJumpers as ManifestControllerState.HalfSheetSelection)?.SelectedItems.Contains(entry.GroupID) ?? false;

            // Each manifestable half sheet expands to one or more jumper rows, flattened so the
            // connection lines run across the whole group.
            var entries = ManifestControllerState.GetManifestableHalfSheets(entry.Entries).SelectMany(GetJumpers).ToArray();

            return Div(entries.Select((t, index) =>
            {
                // Only HalfsheetInfo carries remarks, rain-check state and camera packages;
                // companion half sheets get the defaults.
                var halfSheet = t.Item2?.HalfSheet as HalfsheetInfo;
                return Fragment(
                    Jumper.RenderJumperSlot(t.Item1, isSelected, isSelected, () => State.ToggleHalfSheetSelection(entry.GroupID), null, GetBookingAction(t.Item2), index != 0, index != entries.Length - 1, Jumper.AttentionType.None, false, halfSheet?.WasRainChecked ?? false, halfSheet?.PackageInfo.OutsideCamera.HasAny() ?? false, entry.GroupNumber),
                    halfSheet?.Remark is { } remark ? Text(remark, BasicStyles.DangerText & Styles.ML2).WithCustomStyle("margin-top: -8px;") : null
                );
            }));

            // For HalfsheetInfo it yields an optional requested instructor first (shown with the
            // observer type), then the student, then an optional requested videographer, but only
            // when an outside camera was booked. Extra rows carry a null half-sheet entry, so they
            // get no booking action.
            IEnumerable<(JumperEntry, HalfSheetEntry)> GetJumpers(HalfSheetEntry e)
            {
                if (e.HalfSheet is HalfsheetInfo w)
                {
                    if (w.RequestedInstructor != default)
                        yield return (CreateJumperEntry(JumperType.Observer, Projection<PersonProjection>.Instance[w.RequestedInstructor]), null);

                    yield return (GetJumper(e), e);

                    if (w.RequestedVideographer != default && w.PackageInfo.OutsideCamera.HasAny())
                        yield return (CreateJumperEntry(JumperType.Videographer, Projection<PersonProjection>.Instance[w.RequestedVideographer]), null);
                }
                else
                {
                    yield return (GetJumper(e), e);
                }
            }

            // Only this path increments the counter, so instructors and videographers added by
            // GetJumpers are not counted as waiting people.
            JumperEntry GetJumper(HalfSheetEntry e)
            {
                counter.AddCount(1);
                return e.HalfSheet switch
                {
                    HalfsheetInfo h => ConvertToEntry(e.HalfSheetID, h),
                    SportJumpingCompanionHalfsheetInfo h => h.GetJumperEntry(),
                    _ => throw ThrowHelper.UnknownHalfSheetInfoType(e.HalfSheet),
                };
            }
        }

        /// <summary>
        /// Builds a tandem jumper from a webshop order item, linking the jump back to the order and
        /// order item.
        /// </summary>
        static JumperEntry ConvertToEntry(OrderItemEntry item)
        {
            var ticket = item.OrderItem as TandemTicketOrderItem;
            var contact = ticket?.Contact;
            // The ticket's own contact is used unless it is missing or has neither a first nor a
            // last name; in that case the order's contact fills in.
            if (contact == null || string.IsNullOrWhiteSpace(contact.FirstName) && string.IsNullOrWhiteSpace(contact.LastName))
                contact = item.OrderInfo.Contact;

            var info = new PersonInfo(null, null, contact?.FirstName, null, contact?.LastName, null, null, default, contact?.Birthday ?? default, null, null);
            var student = new TandemStudentPerson(info, ticket?.TandemInfo.Weight ?? default, contact?.EMail, contact?.Phone1);
            return new JumperEntry(
                TandemJumpInfo.Default with { TandemJumpLink = new WebshopOrderLink(item.OrderID, item.OrderItem.OrderItemID) },
                JumperType.Tandem, student, JumpRideDownType.Normal, false, default, true, true);
        }

        /// <summary>
        /// Builds a tandem jumper for a half sheet using the linked waiver's personal data. If the
        /// waiver is not found, names stay null and weight and birth date fall back to their
        /// defaults.
        /// </summary>
        static JumperEntry ConvertToEntry(AggregateID<BC.Manifest.HalfSheet.HalfSheet> halfSheetID, HalfsheetInfo halfSheet)
        {
            var waiver = Projection<SchoolTandemProjection>.Instance[halfSheet.WaiverID]?.WaiverEntry;
            var studentInfo = new TandemStudentInfo(waiver?.Weight ?? default, waiver?.FirstName, waiver?.LastName, waiver?.EMail, null, waiver?.DateOfBirth ?? default, null);
            var jump = new TandemJumpInfo(default, studentInfo, default, default, new HalfsheetLink(halfSheetID), default, halfSheet.TandemLevel, CameraPackageInfo.FromPhotoVideoInfo(default, default), false, JumpRideDownType.Normal);
            var student = TandemStudentPerson.FromTandemStudent(studentInfo);
            return new JumperEntry(jump, JumperType.Tandem, student, JumpRideDownType.Normal, false, default, true, true);
        }

        /// <summary>
        /// Returns an Action that opens the tandem booking, or null when the half sheet is absent,
        /// not linked to a webshop order, or linked without an order item.
        /// </summary>
        static object GetBookingAction(HalfSheetEntry e)
        {
            if (e?.HalfSheet is not IOrderLinkedHalfSheetInfo { OrderLink: WebshopOrderLink link }) return null;
            if (link.OrderItemID == default) return null;
            return new Action(() => Session.Instance.BackendController.GoToTandemBooking(link.OrderID, link.OrderItemID));
        }

        static JumperEntry CreateJumperEntry(JumperType type, PersonProjection.PersonEntry person) =>
            new JumperEntry(null, type, person, JumpRideDownType.Normal, false, default, true, true);

        /// <summary>
        /// Active jump requests for the viewed date, earliest requested take-off first; the counter
        /// is filled while each request renders.
        /// </summary>
        VNode[] RenderJumpRequests(PersonCounter counter)
        {
            return
            [
                ..Projection<JumpRequestProjection>.Instance.GetActiveRequests().OfDay(State.Date).OrderBy(r => r.RequestedTakeOff)
                    .Select(r => RenderJumpRequest(r, counter))
            ];
        }

        /// <summary>
        /// Renders one request as a block of connected jumper slots. Clicking anywhere on the block
        /// toggles the request in the selection.
        /// </summary>
        VNode RenderJumpRequest(JumpRequestProjection.JumpRequestEntry entry, PersonCounter counter)
        {
            var isSelected = (State.SelectedJumpers as ManifestControllerState.JumpRequestSelection)?.SelectedItems.Contains(entry.JumpRequestID) ?? false;

            // Adds one per jump in the request, not one per rendered jumper row.
            counter.AddCount(entry.Request.Jumps.Length);

            return Div(
                State.SetDateIsToday && entry.RequestedTakeOff.Time >= Time.NowTime ? entry.RequestedTakeOff.Time.Use() : null,
                entry.Request.RequestedAircraft == default ? null : Text(Projection<AircraftProjection>.Instance[entry.Request.RequestedAircraft]?.GetDisplayString()),
                Fragment(entry.Request.Jumps.SelectMany(j => LoadSheetEntry.GetJumpersOfJump(j, entry.JumpGroupID)).ConnectJumpGroups().Select(e =>
                {
                    return Jumper.RenderJumperSlot(e, isSelected, isSelected, null, null, null, !e.IsFirstInGroup, !e.IsLastInGroup, Jumper.AttentionType.None, false, false, false, -1, TryGetJumpRequestHighlightColor(e, out var c) ? c : null);
                }))
            ).WithOnClick(State.ToggleJumpRequestSelection(entry));
        }

        /// <summary>
        /// Returns true when a jumper should be highlighted for lacking a matching ticket. The out
        /// color is assigned before any check, so callers must use it only on a true result.
        /// </summary>
        public static bool TryGetJumpRequestHighlightColor(JumperEntry jumper, out string color)
        {
            color = "#cc644e";
            // Only sport jumps are checked; every other jump type is never highlighted.
            if (jumper.Jump is not SportJumpInfo jump) return false;
            // The ticket is looked up for whoever pays, falling back to the jumper when no payer
            // is set.
            var ticketHolder = jump.PayableBy != default ? jump.PayableBy : jump.Jumper.PersonID;
            var jumpTicketEntry = Projection<TicketProjection>.Instance.GetJumpTicketEntry(ticketHolder);
            if (jumpTicketEntry is null) return true;
            PersonTicketInfo neededTicket = new SportTicket(ticketHolder, jump.JumpAltitude);

            // A ticket matches only if its info equals a sport ticket for the same holder and jump
            // altitude, so a ticket for another altitude still triggers the highlight.
            return !jumpTicketEntry.AvailableTickets.Any(t => t.Info == neededTicket);
        }

        VNode RenderLoadSheet(LoadSheetEntry loadSheet)
        {
            // Per-sheet view options, such as the jumper order, shared by the header, body and
            // footer.
            var loadSheetState = State[loadSheet.LoadSheetID];

            return Div(
                ManifestStyles.LoadSheet & State.GetLoadSheetStyles(loadSheet),
                RenderLoadSheetHeader(loadSheet, loadSheetState),
                RenderLoadSheetBody(loadSheet, loadSheetState),
                RenderLoadSheetFooter(loadSheet, loadSheetState)
            );
        }

        /// <summary>
        /// Header with code, used versus total slots, optional total weight, start times, delay
        /// icon, location, action menu and close button. Clicking the header opens the load sheet
        /// editor.
        /// </summary>
        VNode RenderLoadSheetHeader(LoadSheetEntry loadSheet, ManifestControllerState.LoadSheetViewState state)
        {
            (string code, string id) = loadSheet.EffectiveCodeParts;
            var projectedStartTime = loadSheet.ProjectedStartTime;
            // When no total weight can be computed, zero is shown.
            var totalWeight = loadSheet.GetTotalWeight()?.TotalWeight ?? default;
            var selectedWeightUnit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit;

            return Div(
                ManifestStyles.LoadSheetHeader & ManifestStyles.LoadSheetHeaderRow & Styles.GapX2,
                Div(
                    ManifestStyles.LoadSheetCode,
                    Text(code),
                    Text(id)
                ),
                Col(
                    Text($"{loadSheet.UsedSlots} / {loadSheet.Info.Capacity}"),
                    Projection<ConfigProjection>.Instance.ProgramConfig.DisableWeight ? null : Text($"{totalWeight.ToString(selectedWeightUnit, "N0")} {UnitTranslations.I(selectedWeightUnit)}")
                ),
                loadSheet.NoPlannedStart ? null : Col(
                    Row(
                        Text($"{projectedStartTime}"),
                        RenderAbsoluteStart()
                    ),
                    State.Date == Time.Today ? projectedStartTime.Use() : null
                ),
                Col(
                    DelayIconRenderer.Render(loadSheet.DelayType)
                ),
                loadSheet.Info.LocationID.RenderLocationPill(false),
                RenderLoadSheetActions(loadSheet),
                IconButton(IconButtonType.Close, () => State.CloseLoadSheet(loadSheet), null, Styles.TextGray300, true)
            ).WithOnClick(State.SetEditWindow(() => new LoadSheetEdit(loadSheet, State.Date, State))).WithCustomStyle(loadSheet.Info.Aircraft.GetColorStyle());

            // Shows the planned absolute start in parentheses only when it differs from the
            // projected start; relative starts show nothing extra.
            VNode RenderAbsoluteStart()
            {
                if (loadSheet.Info.LoadsheetStart is not AbsoluteStart absStart || absStart.PlannedStart == projectedStartTime) return null;

                return Text($"({absStart.PlannedStart})", ManifestStyles.LoadSheetPlannedTime);
            }
        }

        /// <summary>
        /// Lays the jumpers out in columns of a fixed height derived from capacity. For example,
        /// capacity 14 with 3 columns gives ceil(14 / 3) = 5 entries per column, so a full load
        /// fills columns of 5, 5 and 4.
        /// </summary>
        VNode RenderLoadSheetBody(LoadSheetEntry loadSheet, ManifestControllerState.LoadSheetViewState state)
        {
            var entriesPerColumn = (int)Math.Ceiling((double)loadSheet.Info.Capacity / loadSheet.Info.ColumnCount);

            return Div(
                ManifestStyles.LoadSheetBody,
                Row(RenderColumns())
            );

            IEnumerable<VNode> RenderColumns()
            {
                // Computed once per sheet, so every jumper on the sheet gets the same move-target
                // flag.
                bool isMoveTarget = State.CanMoveJumpers(loadSheet);
                var persons = loadSheet.GetSurroundingPersons();

                // Sorted either by real slot or by the order in which jumpers were added. An
                // unknown order logs an error and renders an empty body instead of throwing.
                IEnumerable<JumperWrapper> sortedJumpers = state.Order switch
                {
                    ManifestControllerState.LoadSheetJumpOrder.RealSlot => loadSheet.GetSortedJumpers(),
                    ManifestControllerState.LoadSheetJumpOrder.AddedToLoad => loadSheet.GetSortedJumpersByManifestOrder(),
                    _ => $"{state.Order} not implemented".Error(Array.Empty<JumperWrapper>()),
                };

                return sortedJumpers
                    .Select(j => Jumper.Render(State, j, isMoveTarget, persons))
                    .Batchify(entriesPerColumn)
                    .Select(c => Div(c));
            }
        }

        /// <summary>
        /// Fixed-width wrapper so person names line up across rows.
        /// </summary>
        public static VNode WrapPerson(params VNode[] content) => Div(BasicStyles.W6C, content);

        /// <summary>
        /// With a nickname, the nickname leads and an abbreviated real name follows; without one,
        /// the first and last names are shown. A null person renders two empty text lines.
        /// </summary>
        public static VNode RenderPerson(SkydivingPerson person)
        {
            return string.IsNullOrWhiteSpace(person?.Info.Nickname)
                ? PersonContent(person?.Info.FirstName, person?.Info.LastName)
                : PersonContent(person?.Info.Nickname, person?.FirstNameFirstLetterLastName);
        }

        static VNode PersonContent(string firstLine, string secondLine)
        {
            return WrapPerson(
                Text(firstLine, ManifestStyles.PersonEntryFirstLine),
                Text(secondLine, ManifestStyles.PersonEntrySecondLine)
            );
        }

        /// <summary>
        /// Inline background style for a jumper type, with a fixed fallback color when the type is
        /// null.
        /// </summary>
        public static string CircleBackgroundColor(JumperType? type) => $"background-color: {type?.Bg() ?? "#706565"};";

        /// <summary>
        /// Draws a round jumper badge. Small overlay circles mark photo, video, rain check and
        /// external camera, and connection bars above or below link members of a jump group using
        /// the badge's own color.
        /// </summary>
        public static VNode RenderJumperIcon(
            JumperType? type,
            VNode content = null,
            Action onclick = null,
            PhotoVideoInfo? pvInfo = null,
            bool topConnection = false,
            bool bottomConnection = false,
            bool rainCheck = false,
            bool externalCam = false
        )
        {
            var bg = CircleBackgroundColor(type);
            var photoStyle = CircleBackgroundColor(JumperType.Videographer);
            // The label falls back from explicit content, to the type's short form, to a question
            // mark.
            return Div(ManifestStyles.CircleIconContainer, onclick, content ?? type?.I() ?? "?",
                pvInfo is { WithPhoto: true } ? Div(ManifestStyles.PhotoCircle, Tr.PhotoInitial).WithCustomStyle(photoStyle) : null,
                pvInfo is { WithVideo: true } ? Div(ManifestStyles.VideoCircle, Tr.VideoInitial).WithCustomStyle(photoStyle) : null,
                rainCheck ? Div(ManifestStyles.RainCheckCircle, "R").WithCustomStyle("background-color: lightblue;") : null,
                externalCam ? Div(ManifestStyles.ExternalCamCircle, "V").WithCustomStyle(photoStyle) : null,
                topConnection ? Div(ManifestStyles.JumpGroupConnectionTop).WithCustomStyle(bg) : null,
                bottomConnection ? Div(ManifestStyles.JumpGroupConnectionBottom).WithCustomStyle(bg) : null
            ).WithCustomStyle(bg);
        }

        /// <summary>
        /// Footer with a toggle for manifest order and, when jumps on this sheet are selected,
        /// buttons to group, remove or copy them.
        /// </summary>
        VNode RenderLoadSheetFooter(LoadSheetEntry loadSheet, ManifestControllerState.LoadSheetViewState state)
        {
            var jumpSelection = State.SelectedJumpers as ManifestControllerState.JumpSelection;
            var selectedJumpers = (jumpSelection?.SelectedItems).EmptyIfNull();
            // The actions appear only on the sheet that owns the first selected jumper, so a
            // selection is acted on from one card only.
            var hasSelection = jumpSelection != null && selectedJumpers.Any() && selectedJumpers.First().LoadSheet.LoadSheetID == loadSheet.LoadSheetID;

            return Div(
                ManifestStyles.LoadSheetFooter,
                Row(
                    BasicStyles.AlignItemsBaseline,
                    IconButton("fas fa-user-clock", () => ToggleJumpOrder(ManifestControllerState.LoadSheetJumpOrder.AddedToLoad), ManifestStyles.OrderButton & (state.Order == ManifestControllerState.LoadSheetJumpOrder.AddedToLoad ? MarkerStyles.Selected : null)),
                    !hasSelection ? null : Fragment(
                        Button(Tr.GroupVerb, ButtonType.Primary, () => new(
                            new GroupJumps(loadSheet.LoadSheetID, GetSelectedJumpIDs(), true),
                            null,
                            () => State.SelectedJumpers = null
                        )),
                        ACL.MUI.Components.DeletionConfirmationComponent.Use(
                            reason => new RemoveJumps(loadSheet.LoadSheetID, GetSelectedJumpIDs(), reason),
                            T.Remove,
                            () => State.SelectedJumpers = null
                        ),
                        Button(Tr.Copy, ButtonType.Warning, () => jumpSelection.CopyModeEnabled = true, !jumpSelection.CopyModeEnabled)
                    )
                )
            );

            AggregateID<IJump>[] GetSelectedJumpIDs() => selectedJumpers.Select(j => j.Jumper.Jump.JumpID).ToArray();

            // Clicking the active order again switches back to real-slot order, so the button
            // behaves as a toggle.
            void ToggleJumpOrder(ManifestControllerState.LoadSheetJumpOrder order)
            {
                if (state.Order == order) state.Order = ManifestControllerState.LoadSheetJumpOrder.RealSlot;
                else state.Order = order;
            }
        }

        /// <summary>
        /// Builds the hamburger menu of state transitions for a load sheet, with a print entry
        /// always added first.
        /// </summary>
        VNode RenderLoadSheetActions(LoadSheetEntry loadSheet)
        {
            // Each item dispatches a SetLoadSheetState with the target state and an optional time,
            // and has no follow-up callback.
            DropdownPickerComponent<VNode>.CommandActionWrapper CommandItem(string label, LoadSheetState state, TimeOnly? time) =>
                new(label, () => new CommandAction(new SetLoadSheetState(loadSheet.LoadSheetID, state, time), null, null), null);

            var commandFirstCall = CommandItem(
                label: InternationalString.T("Put on call", "Aufruf starten"),
                state: LoadSheetState.FirstCall,
                time: Time.NowTime.Add(Projection<AircraftProjection>.Instance[loadSheet.AircraftID]?.Info.FirstcallOffset ?? default)
            );
            var commandCancelCall = CommandItem(
                label: InternationalString.T("Cancel call", "Aufruf widerrufen"),
                state: LoadSheetState.Inactive,
                time: null
            );
            var commandTakeoff = CommandItem(
                label: InternationalString.T("Take off", "Start"),
                state: LoadSheetState.Takeoff,
                time: Time.NowTime
            );
            var commandCancelTakeoff = CommandItem(
                label: InternationalString.T("Cancel take off", "Start widerrufen"),
                state: LoadSheetState.FirstCall,
                time: null
            );
            var commandConfirmLanding = CommandItem(
                label: InternationalString.T("Confirm landing", "Landung bestätigen"),
                state: LoadSheetState.Landed,
                time: null
            );

            // A derived landing or landed state overrides the manual state. Landing offers only
            // the landing confirmation, and landed offers nothing.
            DropdownPickerComponent<VNode>.CommandActionWrapper[] availableCommands = loadSheet.EffectiveState switch
            {
                LoadSheetState.Landing => [commandConfirmLanding],
                LoadSheetState.Landed => [],
                _ => null,
            };

            // Otherwise, the transitions depend on the manually set state. For example, Inactive
            // offers put on call and take off. An unexpected state logs an error and yields no
            // transitions.
            DropdownPickerComponent<VNode>.CommandActionWrapper[] commands = availableCommands ?? loadSheet.ManualState switch
            {
                LoadSheetState.Inactive => [commandFirstCall, commandTakeoff],
                LoadSheetState.FirstCall => [commandCancelCall, commandTakeoff],
                LoadSheetState.Takeoff => [commandCancelCall, commandCancelTakeoff],
                LoadSheetState.Landing => [],
                LoadSheetState.Landed => [],
                _ => $"changing load sheet state from {loadSheet.ManualState} is not implemented".Error(Array.Empty<DropdownPickerComponent<VNode>.CommandActionWrapper>()),
            };

            return DropdownPickerComponent<VNode>.HamburgerMenu(null, commands
                .Prepend<DropdownPickerComponent<VNode>.IOnClick>(new DropdownPickerComponent<VNode>.ActionWrapper(BC.Webshop.Translation.Print, null, () => LoadSheetPrinter.GetMimeContent(loadSheet)))
                .ToArray());
        }

        /// <summary>
        /// Mutable tally passed into content builders and their local functions, so a tab can show
        /// how many people its content represents.
        /// </summary>
        private class PersonCounter
        {
            public int Count { get; private set; }

            /// <summary>
            /// Adds to the running total and returns the new total.
            /// </summary>
            public int AddCount(int count) => Count += count;
        }

        private enum QueueSelectionMode
        {
            /// <summary>
            /// No tab chosen yet; the first non-empty tab rendered replaces it.
            /// </summary>
            None,
            Tandem,
            SportRequest,
        }
    }
}
