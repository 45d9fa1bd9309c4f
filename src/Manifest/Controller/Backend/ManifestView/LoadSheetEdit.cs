/*
 * Creates a new load sheet or edits an existing one, turning the form's input into commands sent
 * over the application bus. The constructor builds a LoadSheetForm from the existing entry's info,
 * or from a blank info at a default location, and presets an aircraft for new sheets.
 * LoadSheetForm holds the field edits and hands the start time to one of three start sub-forms,
 * picked by StartDefinition; its change and error counts include only that sub-form's. Apply
 * builds a change command, a single open command or a batch of chained open commands. On success
 * it opens the newly created sheet, if any, and closes the window. Delay edits on an existing
 * sheet skip Apply and send their commands at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;

using BC;
using BC.Location;
using BC.Manifest.Aircraft;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using LoadSheet = BC.Manifest.LoadSheet.LoadSheet;
using Command = BC.Manifest.LoadSheet.Command;
using LoadSheetRideDownType = BC.LoadSheet.RideDownType;
using BC.Person;
using BC.Permit;
using BC.Webshop;
using MainApp.Manifest.TranslationExtensions;

namespace MainApp.Manifest.Controller.Backend.ManifestView
{
    class LoadSheetEdit : EditWindowWithPersons
    {
        /// <summary>
        /// Null when a new sheet is being created. LoadSheetID is then default, and that switches
        /// the title, the button labels, the delay controls and the Remove button.
        /// </summary>
        readonly BC.Manifest.LoadSheet.LoadSheetEntry Entry;

        readonly LoadSheetForm Form;

        /// <summary>
        /// Runs only after CloseLoadSheet succeeds. It closes this window and then tells the
        /// controller state to close the sheet, using the entry captured by the constructor.
        /// </summary>
        readonly System.Action Remove;
        readonly System.Action<BC.Manifest.LoadSheet.LoadSheetEntry> OpenSheet;

        /// <summary>
        /// Last command failure message, shown in danger text under the buttons. Both Apply and the
        /// Remove button write to it.
        /// </summary>
        string Error;

        public AggregateID<LoadSheet> LoadSheetID => Entry?.LoadSheetID ?? default;



        /// <summary>
        /// Delay type of an existing sheet. A change is sent as a command at once, not through
        /// Apply.
        /// </summary>
        readonly EditField<DelayType> DelayType;
        /// <summary>
        /// Amount used by the add and remove delay buttons. It starts at a zero TimeSpan.
        /// </summary>
        readonly TimeSpanEditField DelayTime;
        /// <summary>
        /// Several chained loads are offered only for Scheduled or Turning starts, not for
        /// Building. GetCommand checks this again, because the start definition can change after
        /// the multiple-loads checkbox is ticked.
        /// </summary>
        bool CanOpenMultipleLoads => Form.StartDefinition.Value != StartDefinition.NotSet;
        /// <summary>
        /// Null means a single load. Ticking the multiple-loads checkbox sets a
        /// TurningMultiLoadSheetOpeningOptions, and unticking sets null again.
        /// </summary>
        IMultiLoadSheetOpeningOptions MultiLoadSheets;


        public LoadSheetEdit(AggregateID<BC.Location.Location> locationID, DateOnly date, ManifestControllerState state) : this(locationID, null, date, state) { }

        public LoadSheetEdit(BC.Manifest.LoadSheet.LoadSheetEntry entry, DateOnly date, ManifestControllerState state) : this(default, entry, date, state) { }


        /// <summary>
        /// The public constructors pass either a location for a new sheet or an existing entry. The
        /// other argument is left null or default.
        /// </summary>
        private LoadSheetEdit(AggregateID<BC.Location.Location> locationID, BC.Manifest.LoadSheet.LoadSheetEntry entry, DateOnly date, ManifestControllerState state) : base(date)
        {
            Entry = entry;

            // Uses the constructor's entry parameter, not the field, although both refer to the
            // same object.
            Remove = () =>
            {
                CloseWindow();
                state.CloseLoadSheet(entry);
            };
            OpenSheet = state.OpenLoadSheet;
            // A new sheet starts from an info with the default location, zero capacity and every
            // other value default. The form's initial values come from this info.
            Form = new LoadSheetForm(date,
                                     entry?.LoadSheetID ?? default,
                                     entry?.Info ?? new(GetDefaultLocation(), null, 0, false, 0, default, default, default, default, default, default, default, default));


            // Das ist nur ein Notbehelf um eine manifestDestination vorab zu fuellen, wenn es sonst default (234) waere 
            if (entry == null && locationID != default) Form.LocationID.Value = locationID;


            DelayTime = new TimeSpanEditField(() => default);


            // New sheets have no ID to address yet, so changes are ignored for them. The delay
            // type picker is only rendered when Entry is set anyway.
            ValueChangedEventHandler<DelayType> delayTypeChanged = (sender, e) =>
            {
                if (Entry != null) Application.Bus.Send(new Command.SetLoadSheetDelayType(Entry.LoadSheetID, e.NewValue));
            };
            DelayType = new(() => entry?.DelayType ?? default);
            DelayType.ValueChanged += delayTypeChanged;

            // Must run after the location override above, because SetDefaults looks for the day's
            // last sheet at Form.LocationID.
            if (entry == null) SetDefaults();

            // Takes the first current location from the projection, or Location.DefaultLocation
            // when none exists.
            static AggregateID<Location> GetDefaultLocation() => Projection<LocationProjection>.Instance[ScheduleType.IsCurrent].FirstOrDefault()?.LocationID ?? Location.DefaultLocation;
        }


        /// <summary>
        /// Picks an aircraft for a new sheet in two steps. If exactly one aircraft exists, it is
        /// used. Otherwise it takes the aircraft of the last sheet of the day at the chosen
        /// location. If neither step finds one, the aircraft stays empty.
        /// </summary>
        void SetDefaults()
        {
            AggregateID<Aircraft> id = default;

            // If only one aircraft is available, preset to it
            if (Projection<AircraftProjection>.Instance.Count == 1)
            {
                id = Projection<AircraftProjection>.Instance.FirstOrDefault()?.AircraftID ?? default;
            }

            // if loadsheet was not closed under normal circumstances last time it will most likely be closed the next time, therefore get last loadsheet from this day that ISN'T default
            // --> aircraft will most likely be the same the next time
            if (id == default)
            {
                id = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(Date).LastOrDefault(l => l.Info.LocationID == Form.LocationID.Value)?.AircraftID ?? default;
            }

            if (id != default)
            {
                // SetAircraft also copies capacity, column count, cycle time, premium and the last
                // crew of that aircraft. If the indexer yields null, it only clears the aircraft
                // ID.
                Form.SetAircraft(Projection<AircraftProjection>.Instance[id]);
            }
        }

        /// <summary>
        /// Yields the pilot and copilot IDs as they stand in the form. Either can be default when
        /// unset.
        /// </summary>
        protected override IEnumerable<AggregateID<Person>> GetPersons()
        {
            yield return Form.Pilot.PersonID.Value;
            yield return Form.CoPilot.PersonID.Value;
        }

        /// <summary>
        /// Rebuilt on each render, so every conditional part reflects the current form state. The
        /// save button appears only after a change and is disabled while the form has errors.
        /// </summary>
        protected override VNode RenderEditContent()
        {
            return DOM.Div(
                DOM.H3(LoadSheetID == default ? Tr.NewLoadSheet : $"{Tr.EditingLoadSheet} {Projection<LoadSheetProjection>.Instance[LoadSheetID]?.EffectiveCode}"),

                // Only one location
                Projection<LocationProjection>.Instance[ScheduleType.IsCurrent].Count() == 1 ? null :
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    BC.Webshop.Translation.Location,
                    DropdownPickerComponent<LocationEntry>.Use(
                        Projection<LocationProjection>.Instance[Form.LocationID.Value]?.Info.Title ?? BC.Webshop.Translation.NoLocationSelected,
                        Projection<LocationProjection>.Instance[ScheduleType.IsCurrent],
                        l => DOM.Text(l.Info.Title),
                        l => Form.LocationID.Value = l.LocationID)
                    ),

                RenderAircraftSearch(),
                Form.Capacity.Render(Tr.Capacity),
                Form.ColumnCount.Render(Tr.ColumnCount),
                RenderPersonField(Form.Pilot, Tr.Pilot, PermitType.Pilot, null),
                RenderPersonField(Form.CoPilot, Tr.CoPilot, PermitType.Pilot, null),

                DOM.Div(BasicStyles.CardSubChild & BasicStyles.Section,
                    DOM.Row(Enum.GetValues<StartDefinition>().Select(d => DOM.CheckBox(Translate(d), () => d == Form.StartDefinition.Value, b => { if (b) Form.StartDefinition.Value = d; }))),
                    Form.EffectiveStartDefinition.Render(),
                    Entry == null ? null
                    : DOM.Fragment(
                        DOM.Row(Styles.ItemsBaseline & Styles.MT4,
                            // Hier Anzeige einer bestehende Delay                    
                            DOM.Text($"{Tr.CurrentAdjustment}: {Entry.Delay.Hours}h {Entry.Delay.Minutes}m"),
                            DOM.EnumPicker<DelayType>(DelayType, t => t.T())
                        ),
                        DOM.Row(Styles.ItemsBaseline,
                            // Hier Anzeige was neue Delay werden wuerde
                            DelayTime.Render(""),
                            DOM.IconButton("fas fa-plus", () => new CommandAction(new Command.AddLoadSheetDelay(Entry.LoadSheetID, DelayTime.Value))),
                            DOM.IconButton("fas fa-minus", () => new CommandAction(new Command.RemoveLoadSheetDelay(Entry.LoadSheetID, DelayTime.Value))),
                            DOM.IconButton(IconButtonType.Clear, () => new CommandAction(new Command.ClearLoadSheetDelay(Entry.LoadSheetID)))
                        )
                    )
                ),

                Form.CycleTime.Render(Tr.CycleTime),
                Form.Premium.RenderPremiumPicker(),
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    DOM.Text(Tr.RideDown),
                    DOM.EnumPicker(Form.RideDownType, t => t.T())
                ),


                !(LoadSheetID == default && CanOpenMultipleLoads) ? null : DOM.Fragment(
                    DOM.CheckBox(Tr.MultipleLoads, () => MultiLoadSheets != null, b => MultiLoadSheets = b ? new TurningMultiLoadSheetOpeningOptions() : null),
                    MultiLoadSheets?.Render()
                ),


                DOM.Row(BasicStyles.AlignItemsBaseline & Styles.MT4,
                    Form.HasChanged
                        ? DOM.Button(LoadSheetID == default ? T.Add2(Tr.LoadSheet) : T.ApplyChanges, ButtonType.Touchdown, Apply, !Form.HasErrors)
                        : null,
                    DOM.Button(LoadSheetID == default ? T.Cancel : T.Close, ButtonType.Clear, CloseWindow),
                    LoadSheetID == default ? null : DOM.Button(T.Remove, ButtonType.Abort, () => new CommandAction(new Command.CloseLoadSheet(LoadSheetID, null), e => Error = e.Message, Remove)),
                    DOM.Text(Error, BasicStyles.DangerText)
                )
            );
        }



        /// <summary>
        /// With an aircraft chosen, shows it with a modify button that clears the ID, and the next
        /// render shows the search field again. A search renderer exists only while the field has
        /// focus. The query setter ignores input when no AircraftSearchRenderer is active.
        /// </summary>
        private VNode RenderAircraftSearch()
        {
            AggregateID<Aircraft> id = Form.AircraftID.Value;
            var entry = Projection<AircraftProjection>.Instance[id];

            if (id != default)
            {
                return DOM.Row(ManifestStyles.PersonFieldContainer & BasicStyles.AlignItemsBaseline,
                            DOM.H4(entry?.GetDisplayString(), BackendStyles.PaddingLeft),
                            DOM.IconButton(IconButtonType.Modify, () => Form.AircraftID.Value = default));
            }
            else
            {
                return DOM.InputField(Tr.AircraftPlural,
                    SearchResultsRenderer?.SearchQuery,
                    s => { if (SearchResultsRenderer is AircraftSearchRenderer f) f.SearchQuery = s; })
                .WithNotify()
                .WithOnFocusIn(() => { SearchResultsRenderer = new AircraftSearchRenderer(a => Form.SetAircraft(a)); return true; })
                .WithOnFocusOut(() => { SearchResultsRenderer = null; return true; });
            }
        }



        /// <summary>
        /// Lists aircraft matching SearchQuery as cards. Clicking a card calls select, which
        /// RenderAircraftSearch wires to Form.SetAircraft.
        /// </summary>
        private class AircraftSearchRenderer : SearchResultsRenderer
        {
            readonly System.Action<AircraftProjection.AircraftEntry> select;

            public AircraftSearchRenderer(System.Action<AircraftProjection.AircraftEntry> select)
            {
                this.select = select;
            }

            public override VNode Render()
            {
                return DOM.Div(ManifestStyles.PersonSearchResultWindow,
                    Projection<AircraftProjection>.Instance.Search(SearchQuery).Select(RenderAircraftSearchResult));
            }

            private VNode RenderAircraftSearchResult(AircraftProjection.AircraftEntry aircraft)
            {
                return DOM.Div(ManifestStyles.PersonSearchResultCard, () => select(aircraft),
                    DOM.Text(aircraft.Info.Name),
                    DOM.Text(aircraft.Info.Registration),
                    DOM.Text(aircraft.Info.Type)
                );
            }
        }


        /// <summary>
        /// An existing sheet gets a ChangeLoadSheet together with the configured load sheet
        /// settings, and openAfterSuccess stays default. A new sheet gets a freshly created ID,
        /// returned through openAfterSuccess, so that Apply can open it after success.
        /// </summary>
        private ICommand GetCommand(out AggregateID<LoadSheet> openAfterSuccess)
        {
            LoadSheetInfo info = Form.GetInfo();
            openAfterSuccess = default;

            if (LoadSheetID != default)
            {
                return new Command.ChangeLoadSheet(LoadSheetID, info, Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig.GetLoadSheetSettings());
            }
            else
            {
                openAfterSuccess = AggregateID<LoadSheet>.Create();

                Command.OpenLoadSheet c = new(openAfterSuccess, info);
                // The options object is used only while multiple loads are still allowed. If the
                // start was switched to Building, a single sheet is opened even though options
                // were set.
                if (CanOpenMultipleLoads && MultiLoadSheets is TurningMultiLoadSheetOpeningOptions o)
                {
                    return new BatchCommand(TurningLoads(c, o).ToArray());
                }

                return c;
            }
        }

        /// <summary>
        /// Chains every further sheet after the one before it. Example: a count of 3 yields A, then
        /// B started after A, then C started after B. A count of 1 or less yields only A. All
        /// sheets share A's info except the start.
        /// </summary>
        private IEnumerable<ICommand> TurningLoads(Command.OpenLoadSheet firstLoad, TurningMultiLoadSheetOpeningOptions options)
        {
            yield return firstLoad;

            AggregateID<LoadSheet> previousID = firstLoad.ID;

            for (int i = 0; i < options.LoadSheetCount.Value - 1 /* the original not-opened is already added above */; i++)
            {
                AggregateID<LoadSheet> id = AggregateID<LoadSheet>.Create();
                yield return new Command.OpenLoadSheet(id, firstLoad.LoadSheet with { LoadsheetStart = new AfterLoadsheet(previousID) });
                previousID = id;
            }
        }


        /// <summary>
        /// On failure the message is stored for display and the window stays open. On success the
        /// window closes.
        /// </summary>
        private CommandAction Apply()
        {
            ICommand c = GetCommand(out var idToOpenAfterSuccess);

            return new CommandAction(c, e => Error = e.Message, () =>
            {
                // If the projection has no entry for the new ID, no sheet is opened, but the
                // window still closes.
                if (idToOpenAfterSuccess != default && Projection<LoadSheetProjection>.Instance[idToOpenAfterSuccess] is LoadSheetEntry entry)
                    OpenSheet(entry);

                CloseWindow();
            });
        }

        /// <summary>
        /// User-facing labels for the start modes in English and German. Any other value takes the
        /// result of Log.MissingTranslation.
        /// </summary>
        string Translate(StartDefinition def) => def switch
        {
            StartDefinition.Absolute => InternationalString.T("Scheduled", "Geplant"),
            StartDefinition.Relative => InternationalString.T("Turning", "Rotierend"),
            StartDefinition.NotSet => InternationalString.T("Building", "In Planung"),
            _ => Log.MissingTranslation()
        };


        /// <summary>
        /// Window-local start mode. LoadSheetForm maps it from and to the ILoadSheetStart kinds.
        /// </summary>
        private enum StartDefinition
        {
            Absolute = 0,
            Relative = 1,
            NotSet = 2,
        }


        /// <summary>
        /// Number of sheets to open in a chain. It starts at 2 and parses input with int.Parse.
        /// </summary>
        public class TurningMultiLoadSheetOpeningOptions : IMultiLoadSheetOpeningOptions
        {
            public EditField<int> LoadSheetCount { get; } = new(() => 2, int.Parse);

            public VNode Render() => LoadSheetCount.Render(Tr.LoadSheetCount);
        }

        public interface IMultiLoadSheetOpeningOptions
        {
            VNode Render();
        }


        /// <summary>
        /// Edit fields for one LoadSheetInfo, plus three start sub-forms of which only the selected
        /// one is used.
        /// </summary>
        private class LoadSheetForm : Form<LoadSheetInfo>
        {
            public EditField<AggregateID<BC.Location.Location>> LocationID { get; }
            public EditField<AggregateID<Aircraft>> AircraftID { get; }

            DateOnly Date { get; }
            /// <summary>
            /// Default for a new sheet. RelativeOrderForm uses it to keep the sheet out of its own
            /// predecessor list.
            /// </summary>
            AggregateID<LoadSheet> OwnID { get; } // in case of relative start, prevent circular dependency

            public EditField<StartDefinition> StartDefinition { get; }
            public AbsoluteTimeForm AbsoluteStart { get; private set; }
            public RelativeOrderForm RelativeStart { get; private set; }
            public NoSetStartForm NoSetStart { get; private set; }

            public EditField<int> Capacity { get; }
            public EditField<int> ColumnCount { get; }
            public PersonSelectionForm Pilot { get; }
            public PersonSelectionForm CoPilot { get; }
            public TimeSpanEditField CycleTime { get; }
            public EditField<string> Premium { get; }
            public EditField<LoadSheetRideDownType> RideDownType { get; }

            /// <summary>
            /// Picks the start sub-form for rendering, saving and the change and error counts.
            /// </summary>
            public StartDefinitionForm EffectiveStartDefinition => StartDefinition.Value switch
            {
                LoadSheetEdit.StartDefinition.Absolute => AbsoluteStart,
                LoadSheetEdit.StartDefinition.Relative => RelativeStart,
                LoadSheetEdit.StartDefinition.NotSet => NoSetStart,
            };


            public LoadSheetForm(DateOnly date, AggregateID<LoadSheet> ownID, LoadSheetInfo info) : base(info)
            {
                Date = date;
                OwnID = ownID;


                // Entry here is the base form's member. A nested class cannot read the window's
                // instance field.
                LocationID = new(() => Entry.LocationID);
                AircraftID = new(() => (Entry.Aircraft as AircraftIDLink)?.AircraftID ?? default);
                // Any location change clears the aircraft, which brings the aircraft search back.
                LocationID.ValueChanged += (sender, e) => AircraftID.Value = default;

                // Any start kind other than the three known ones shows as Scheduled.
                StartDefinition = new(() => Entry.LoadsheetStart switch { AbsoluteStart _ => LoadSheetEdit.StartDefinition.Absolute, AfterLoadsheet => LoadSheetEdit.StartDefinition.Relative, NoSetStart _ => LoadSheetEdit.StartDefinition.NotSet, _ => LoadSheetEdit.StartDefinition.Absolute });

                // Shows the seat taken by the copilot as free again, and GetInfo subtracts it when
                // saving. Example: stored capacity 4 with the reduced flag shows 5, and saving
                // with a copilot and the config flag set stores 4 again.
                Capacity = new(() => Entry.Capacity + (Entry.CapacityReducedByCopilot ? 1 : 0), int.Parse);
                ColumnCount = new(() => Entry.ColumnCount, int.Parse);

                Pilot = new(Entry.PilotID);
                CoPilot = new(Entry.CoPilotID);

                CycleTime = new(() => Entry.CycleTime);
                Premium = new(() => Entry.Premium);




                RideDownType = new(() => Entry.RideDownType);

                // Uses the stored planned start, or the current time. The config flag decides
                // whether the form opens in start-in mode.
                AbsoluteStart = new(((Entry.LoadsheetStart as AbsoluteStart)?.PlannedStart) ?? Time.NowTime, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultToRelativeTimesOnAbsoluteStartDefinition);
                // Built with the aircraft known at construction. SetAircraft replaces it when the
                // aircraft changes.
                RelativeStart = new(Date, AircraftID.Value, OwnID, (Entry.LoadsheetStart as AfterLoadsheet)?.LoadsheetID);
                NoSetStart = new NoSetStartForm();

                // Registering makes the two person sub-forms count toward the base change and
                // error state.
                RegisterForms(Pilot, CoPilot);
            }



            /// <summary>
            /// Only the selected start sub-form adds to these totals. Edits in a sub-form that is
            /// not selected neither count nor get saved.
            /// </summary>
            public override bool HasChanged => base.HasChanged || EffectiveStartDefinition.HasChanged;

            public override bool HasErrors => base.HasErrors || EffectiveStartDefinition.HasErrors;

            public override IEnumerable<string> Errors => base.Errors.Concat(EffectiveStartDefinition.Errors);

            public override int NumberOfChanges => base.NumberOfChanges + EffectiveStartDefinition.NumberOfChanges;

            public override int NumberOfErrors => base.NumberOfErrors + EffectiveStartDefinition.NumberOfErrors;

            public LoadSheetInfo GetInfo()
            {
                int capacity = Capacity.Value;

                // A seat is taken off only when the config asks for it and a copilot is chosen.
                // Otherwise the capacity is stored as entered, and the reduced flag is false.
                bool copilotReduces = Projection<ConfigProjection>.Instance.ManifestConfig.CopilotReducesLoadCapacity && CoPilot.PersonID.Value != default;
                if (copilotReduces) capacity--;

                // The aircraft is always stored as an AircraftIDLink, even when its ID is default.
                return new(LocationID.Value, null, capacity, copilotReduces, ColumnCount.Value, Pilot.PersonID.Value, CoPilot.PersonID.Value, Date, EffectiveStartDefinition.GetInfo(), CycleTime.Value, new AircraftIDLink(AircraftID.Value), Premium.Value, RideDownType.Value);
            }


            /// <summary>
            /// Copies the aircraft's defaults into the form. With null it only clears the aircraft
            /// ID, and the pilot, capacity and other fields keep their values.
            /// </summary>
            public void SetAircraft(AircraftProjection.AircraftEntry aircraft)
            {
                LoadSheetInfo lastFromAircraft = null;

                if (aircraft == null)
                {
                    AircraftID.Value = default;
                }
                else
                {
                    AircraftID.Value = aircraft.AircraftID;

                    Capacity.Value = aircraft.Info.Capacity;
                    ColumnCount.Value = aircraft.Info.LoadsheetColumnCount;
                    CycleTime.Value = aircraft.Info.CycleTime;
                    Premium.Value = aircraft.Info.Premium;

                    bool isSameAircraft(LoadSheetEntry l) => l.Info.Aircraft is AircraftIDLink li && li.AircraftID == AircraftID.Value;
                    // Takes pilot and copilot from the day's last sheet of the same aircraft. If
                    // there is no such sheet, both are cleared.
                    lastFromAircraft = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(Date).LastOrDefault(isSameAircraft)?.Info;

                    Pilot.PersonID.Value = lastFromAircraft?.PilotID ?? default;
                    CoPilot.PersonID.Value = lastFromAircraft?.CoPilotID ?? default;
                }

                // reset relative start edit form
                RelativeStart = new(Date, AircraftID.Value, OwnID);

                // Turning is picked only when the aircraft already has a sheet today and the
                // config does not prefer absolute times. Otherwise, and always for a null
                // aircraft, Scheduled is picked. The rebuilt RelativeStart has no existing link,
                // so its predecessor defaults to the aircraft's last eligible sheet.
                if (lastFromAircraft != null && !Projection<ConfigProjection>.Instance.ManifestConfig.DefaultToAbsoluteLoadTimes)
                    StartDefinition.Value = LoadSheetEdit.StartDefinition.Relative;
                else
                    StartDefinition.Value = LoadSheetEdit.StartDefinition.Absolute;
            }


        }


        /// <summary>
        /// Each subclass renders its own controls and produces the ILoadSheetStart that goes into
        /// LoadSheetInfo.
        /// </summary>
        private abstract class StartDefinitionForm : Form
        {
            public abstract VNode Render();

            public abstract ILoadSheetStart GetInfo();

            public StartDefinitionForm() : base(false) { }
        }

        /// <summary>
        /// Edits an absolute start either as a clock time or as a delay from now. Either way,
        /// GetInfo yields an AbsoluteStart.
        /// </summary>
        private class AbsoluteTimeForm : StartDefinitionForm
        {
            /// <summary>
            /// True shows the clock-time field, false the start-in field.
            /// </summary>
            bool UseAbsStartTime;

            /// <summary>
            /// Returned by GetInfo when the field of the active mode has not been changed.
            /// </summary>
            readonly TimeOnly OriginalValue;
            TimeEditField StartAt;
            TimeSpanEditField StartIn;
            public AbsoluteTimeForm(TimeOnly start, bool startWithRelativeDisplay)
            {
                UseAbsStartTime = !startWithRelativeDisplay;

                OriginalValue = start;
                StartAt = new(() => start);
                // Initial start-in value, cut to hours, minutes and seconds. Example: a start of
                // 10:30 at 10:00 gives 30 minutes, and a start of 09:00 at 10:00 gives zero.
                TimeSpan originalStartIn = GetOffset(OriginalValue, Time.NowTime);
                StartIn = new(() => { return new TimeSpan(originalStartIn.Hours, originalStartIn.Minutes, originalStartIn.Seconds); });
            }

            public override VNode Render()
            {
                return DOM.Row(BasicStyles.AlignItemsCenter,
                    DOM.IconButton("fas fa-" + (UseAbsStartTime ? "clock" : "history"), ToggleEditMode),
                    UseAbsStartTime ? StartAt.Render(Tr.PlannedStartAt) : StartIn.Render(Tr.PlannedStartIn));
            }

            /// <summary>
            /// Converts the current value into the other mode and resets the field being left.
            /// Example: at 10:00 with a start-in of 1h15m, StartAt becomes 11:15 with seconds
            /// dropped. TimeOnly.Add wraps past midnight.
            /// </summary>
            private void ToggleEditMode()
            {
                UseAbsStartTime = !UseAbsStartTime;

                TimeOnly now = Time.NowTime;
                if (UseAbsStartTime)
                {
                    TimeOnly absTime = now.Add(StartIn.Value);
                    StartAt.Value = new TimeOnly(absTime.Hour, absTime.Minute);
                    StartIn.Reset();
                }
                else
                {
                    TimeSpan spn = GetOffset(StartAt.Value, now);
                    StartIn.Value = new TimeSpan(spn.Hours, spn.Minutes, spn.Seconds);
                    StartAt.Reset();
                }
            }

            /// <summary>
            /// Clamps at zero, so a start time at or before the reference never gives a negative
            /// delay.
            /// </summary>
            private TimeSpan GetOffset(TimeOnly target, TimeOnly reference)
            {
                return target <= reference ? new() : target - reference;
            }

            /// <summary>
            /// Start-in is turned into a time when saving, keeping seconds. Example: at 14:20:05, a
            /// start-in of 30 minutes saves 14:50:05. Without a change in the active field, the
            /// original time is kept.
            /// </summary>
            public override ILoadSheetStart GetInfo()
            {
                if (UseAbsStartTime && StartAt.HasChanged)
                {
                    return new AbsoluteStart(StartAt.Value);
                }
                else if (!UseAbsStartTime && StartIn.HasChanged)
                {
                    DateTimeOffset actualTime = Time.Now.Add(StartIn.Value);
                    return new AbsoluteStart(new TimeOnly(actualTime.Hour, actualTime.Minute, actualTime.Second));
                }

                return new AbsoluteStart(OriginalValue);
            }
        }

        /// <summary>
        /// Turning start: the sheet follows a predecessor sheet of the same aircraft on the same
        /// day.
        /// </summary>
        private class RelativeOrderForm : StartDefinitionForm
        {
            readonly DateOnly Date;
            readonly AggregateID<Aircraft> AircraftID;
            readonly AggregateID<LoadSheet> OwnID;
            EditField<AggregateID<LoadSheet>> Predecessor { get; }

            public RelativeOrderForm(DateOnly date, AggregateID<Aircraft> aircraftID, AggregateID<LoadSheet> ownID, AggregateID<LoadSheet>? existingLink = null)
            {
                Date = date;
                AircraftID = aircraftID;
                OwnID = ownID;

                // Starts at the existing link or at the last eligible sheet. A default ID marks an
                // error, and through HasErrors it disables the save button.
                Predecessor = new(() => existingLink ?? GetLoadSheets()?.LastOrDefault()?.LoadSheetID ?? default, null, id => id == default ? ErroneousState.True : ErroneousState.False);
            }

            /// <summary>
            /// Eligible predecessors are the day's sheets that have a planned start and the same
            /// aircraft. The sheet itself and the loads already attached after it are left out.
            /// </summary>
            private IEnumerable<LoadSheetEntry> GetLoadSheets()
            {
                return Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(Date)?
                    .Where(l => !l.NoPlannedStart)
                    .Where(l => l.LoadSheetID != OwnID)
                    .Where(l => l.Info.Aircraft is AircraftIDLink i && i.AircraftID == AircraftID)
                    .ExceptBy((Projection<LoadSheetProjection>.Instance[OwnID]?.GetRelativeAttachedLoads()).EmptyIfNull(), e => e.LoadSheetID);
            }

            /// <summary>
            /// Shows the chosen predecessor's code, or T.None, with a dropdown of eligible sheets.
            /// </summary>
            public override VNode Render()
            {
                return DOM.Row(BasicStyles.AlignItemsBaseline,
                    DOM.Text(Tr.PreviousLoadSheet),
                    DropdownPickerComponent<AggregateID<LoadSheet>>.Use(
                        Projection<LoadSheetProjection>.Instance[Predecessor.Value]?.EffectiveCode ?? T.None,
                        (GetLoadSheets()?.Where(l => l.LoadSheetID != OwnID)?.Select(l => l.LoadSheetID)).EmptyIfNull(),
                        id => DOM.Text(Projection<LoadSheetProjection>.Instance[id]?.EffectiveCode),
                        id => Predecessor.Value = id
                    )
                );
            }

            public override ILoadSheetStart GetInfo()
            {
                return new AfterLoadsheet(Predecessor.Value);
            }
        }

        /// <summary>
        /// Building start: it renders nothing and yields a NoSetStart.
        /// </summary>
        private class NoSetStartForm : StartDefinitionForm
        {
            public override VNode Render() => null;

            public override ILoadSheetStart GetInfo() => new NoSetStart();
        }
    }
}
