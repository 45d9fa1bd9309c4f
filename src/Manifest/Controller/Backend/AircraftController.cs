/*
 * Builds a backend screen that lists aircraft and edits them by setting up a generic edit-list
 * component with table columns, a text filter, and create, enable/disable, delete and apply
 * handlers. Rows come from the aircraft projection. A row or a new blank entry gets an
 * AircraftForm whose fields take their starting values from that entry. The form's Apply turns the
 * edited values into a register command when the entry has no ID yet, or into a change command
 * otherwise.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Manifest.Aircraft;
using static BC.Manifest.Aircraft.AircraftProjection;
using Command = BC.Manifest.Aircraft.Command;
using ACL.Units;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend
{
    class AircraftController
    {
        /// <summary>
        /// Built once in the constructor, and Render hands this same instance to the component on
        /// every call.
        /// </summary>
        readonly EditListComponent<AircraftEntry, AircraftForm, AggregateID<Aircraft>>.Args EditListArgs;

        /// <summary>
        /// The color string goes straight into an inline style, so each cell shows a 20 by 10 pixel
        /// swatch of the stored color.
        /// </summary>
        static VNode RenderColorDiv(string color)
        {
            return Div().WithCustomStyle("width: 20px; height: 10px; background-color: " + color + ";");
        }

        public VNode Render()
        {
            return EditListComponent<AircraftEntry, AircraftForm, AggregateID<Aircraft>>.Use(EditListArgs);
        }

        public AircraftController()
        {
            // entryCount and entries read Projection.Instance each time they run, so the list
            // follows the projection's current contents. list renders the open form, or yields
            // null when there is none.
            EditListArgs = new EditListComponent<AircraftEntry, AircraftForm, AggregateID<Aircraft>>.Args(
                entryCount: () => Projection<AircraftProjection>.Instance.Count,
                entries: () => Projection<AircraftProjection>.Instance,
                list: args => args.Form?.Render(),
                createForm: (entry) => new AircraftForm(entry),
                new TableComponent<AircraftEntry>.BaseColumn[]
                {
                    new TableComponent<AircraftEntry>.TextColumn(
                        name: T.Name,
                        getValue: e => e.Info.Name,
                        flexGrowFactor: 20),
                    new TableComponent<AircraftEntry>.TextColumn(
                        name: Tr.Registration,
                        getValue: e => e.Info.Registration,
                        flexGrowFactor: 10),
                    new TableComponent<AircraftEntry>.TextColumn(
                        name: Tr.Type,
                        getValue: e => e.Info.Type,
                        flexGrowFactor: 15),
                    new TableComponent<AircraftEntry>.RenderedColumn(
                        name: Tr.TextColor,
                        render: e => RenderColorDiv(e.Info.TextColor),
                        flexGrowFactor: 5,
                        getOrderingKeyFromValue: e => e.Info.TextColor),
                    new TableComponent<AircraftEntry>.RenderedColumn(
                        name: Tr.BackColor,
                        render: e => RenderColorDiv(e.Info.BackColor),
                        flexGrowFactor: 5,
                        getOrderingKeyFromValue: e => e.Info.BackColor),
                    new TableComponent<AircraftEntry>.TextColumn(
                        name: Tr.Capacity,
                        getValue: e => e.Info.Capacity.ToString(),
                        flexGrowFactor: 10,
                        getOrderingKeyFromValue: e => e.Info.Capacity),
                    new TableComponent<AircraftEntry>.TextColumn(
                        name: Tr.ColumnCount,
                        getValue: e => e.Info.LoadsheetColumnCount.ToString(),
                        flexGrowFactor: 10,
                        getOrderingKeyFromValue: e => e.Info.LoadsheetColumnCount),
                    new TableComponent<AircraftEntry>.CheckboxColumn(
                        name: T.Enabled,
                        getValue: e => !(e.IsDisabled),
                        flexGrowFactor: 5)
                })
            {
                // A row matches the filter through the strings that the entry, cast to
                // ISearchable, returns from GetPropertyStrings.
                GetFilterMatchStrings = e => ((ISearchable)e).GetPropertyStrings()
                        .ToArray(),
                ApplyChanges = form => form.Apply(),
                Create = new(() => new AircraftForm()),
                Disable = new(
                    canDisable: f => f.Entry.IsDisabled,
                    disable: f => new Command.DisableAircraft(f.Entry.AircraftID),
                    enable: f => new Command.EnableAircraft(f.Entry.AircraftID)
                ),
                Delete = new(
                    null,
                    (f, reason) => new Command.RemoveAircraft(f.Entry.AircraftID, reason),
                    null
                )
            };
        }

        /// <summary>
        /// Edits one AircraftEntry with one field per AircraftInfo value, and Apply reads those
        /// fields back out.
        /// </summary>
        class AircraftForm : Form<AircraftEntry>
        {
            readonly EditField<string> Name;
            readonly EditField<string> LoadSheetCodePrefix;
            readonly EditField<string> Registration;
            readonly EditField<string> Type;
            readonly ColorEditField TextColor;
            readonly ColorEditField BackColor;
            readonly EditField<int> Capacity;
            readonly EditField<int> LoadSheetColumnCount;
            readonly WeightEditField EmptyWeight;
            readonly WeightEditField MTOM;
            readonly TimeSpanEditField FirstCallOffset;
            readonly TimeSpanEditField BoardingCallOffset;
            readonly TimeSpanEditField CycleTime;
            readonly EditField<string> Premium;
            /// <summary>
            /// Reads the manifest config from its projection on each access. The constructor reads
            /// it to choose the default weight unit.
            /// </summary>
            BC.Manifest.Config.ManifestConfigInfo Config => Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig;

            /// <summary>
            /// Makes a blank entry with a default ID and default values, except for black text on a
            /// white background. Because the ID is default, Apply later issues RegisterAircraft for
            /// it.
            /// </summary>
            public AircraftForm()
                : this(new AircraftEntry(default, new AircraftInfo(default, default, default, default, "#000000", "#ffffff", default, default, default, default, default, default, default, default)))
            {

            }

            public AircraftForm(AircraftEntry entry)
                : base(entry)
            {
                // Each field gets a getter that reads the current Entry.Info, a parser from the
                // input text, and an optional validation state. Name and Registration use
                // NoWhiteSpaceString.
                Name = new EditField<string>(() => Entry.Info.Name, s => s, ErroneousState.NoWhiteSpaceString);

                LoadSheetCodePrefix = new EditField<string>(() => Entry.Info.LoadsheetCodePrefix, s => s);

                Registration = new EditField<string>(() => Entry.Info.Registration, s => s, ErroneousState.NoWhiteSpaceString);
                Type = new EditField<string>(() => Entry.Info.Type, s => s);
                TextColor = new ColorEditField(() => Entry.Info.TextColor);
                BackColor = new ColorEditField(() => Entry.Info.BackColor);
                // Both integer fields parse with int.Parse and use NoLowerOrEqual0Number as their
                // validation state.
                Capacity = new EditField<int>(() => Entry.Info.Capacity, int.Parse, ErroneousState.NoLowerOrEqual0Number);
                LoadSheetColumnCount = new EditField<int>(() => Entry.Info.LoadsheetColumnCount, int.Parse, ErroneousState.NoLowerOrEqual0Number);
                // The weight fields use the config's default weight unit as it is when the form is
                // built. A later config change does not reach an open form.
                EmptyWeight = new WeightEditField(() => Entry.Info.EmptyWeight, Config.DefaultWeightUnit);
                MTOM = new WeightEditField(() => Entry.Info.MaximumTotalWeight, Config.DefaultWeightUnit);
                FirstCallOffset = new TimeSpanEditField(() => Entry.Info.FirstcallOffset);
                BoardingCallOffset = new TimeSpanEditField(() => Entry.Info.BoardingCallOffset);
                // Of the three time fields, only CycleTime has a validation state. The two call
                // offsets accept any value.
                CycleTime = new TimeSpanEditField(() => Entry.Info.CycleTime, ErroneousState.NotZeroOrNegativeTimeSpan);
                // Premium has no parser. Render edits it through RenderPremiumPicker instead of a
                // text input.
                Premium = new EditField<string>(() => Entry.Info.Premium, null);
            }

            /// <summary>
            /// Fields render in a fixed order, and the three time spans show in minutes.
            /// </summary>
            public VNode Render()
            {
                return Div(
                    Name.Render(T.Name),
                    LoadSheetCodePrefix.Render(Tr.LoadSheetCodePrefix),
                    Registration.Render(Tr.Registration),
                    Type.Render(Tr.Type),
                    TextColor.Render(Tr.TextColor),
                    BackColor.Render(Tr.BackColor),
                    Capacity.Render(Tr.Capacity),
                    LoadSheetColumnCount.Render(Tr.ColumnCount),
                    EmptyWeight.Render(Tr.EmptyWeight),
                    MTOM.Render(Tr.MTOM),
                    FirstCallOffset.Render(Tr.FirstCallOffset, timeDisplay: TimeDisplayModes.Minutes),
                    BoardingCallOffset.Render(Tr.BoardingCallOffset, timeDisplay: TimeDisplayModes.Minutes),
                    CycleTime.Render(Tr.CycleTime, timeDisplay: TimeDisplayModes.Minutes),
                    Premium.RenderPremiumPicker()
                );
            }

            /// <summary>
            /// The arguments are positional and must follow AircraftInfo's parameter order, the
            /// same order the blank entry uses with the two colors in fifth and sixth place.
            /// Swapping two values of the same type, such as Capacity and LoadSheetColumnCount,
            /// would still compile but store the wrong data.
            /// </summary>
            public ICommand Apply()
            {
                AircraftInfo info = new AircraftInfo(
                    Name.Value,
                    LoadSheetCodePrefix.Value,
                    Registration.Value,
                    Type.Value,
                    TextColor.Value,
                    BackColor.Value,
                    Capacity.Value,
                    LoadSheetColumnCount.Value,
                    EmptyWeight.Value,
                    MTOM.Value,
                    FirstCallOffset.Value,
                    BoardingCallOffset.Value,
                    CycleTime.Value,
                    Premium.Value
                );
                // A default AircraftID marks an entry that was never registered, so a new
                // aggregate ID is made for it. Any other ID updates that aircraft in place.
                if (Entry.AircraftID == default)
                    return new Command.RegisterAircraft(AggregateID<Aircraft>.Create(), info);
                else
                    return new Command.ChangeAircraft(Entry.AircraftID, info);
            }
        }
    }
}
