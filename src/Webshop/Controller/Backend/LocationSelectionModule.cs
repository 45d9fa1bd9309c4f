/*
 * Keeps a user's choice of locations in a mutable set that is seeded from a caller-supplied
 * original selection. It renders the enabled locations as clickable texts that toggle membership
 * in that set. An empty set stands for "all enabled locations". Readers such as
 * GetSelectedLocations and IsSelected first drop selected IDs whose location is no longer enabled.
 * Reset restores the original selection, and HasChanged compares the set against it.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using BC.Location;
using MainApp.Controller.ProductView.Webshop;
using System;
using System.Collections.Generic;
using System.Linq;
using Translation = BC.Webshop.Translation;

namespace MainApp.Webshop.Controller.Backend
{
    public class LocationSelectionModule : BaseEditField
    {
        private readonly ScheduleType? Type;
        private readonly Func<IEnumerable<AggregateID<Location>>> GetOriginalSelection;
        private HashSet<AggregateID<Location>> SelectedLocationIDs;
        private readonly Func<IEnumerable<LocationEntry>> GetEnabledLocations;
        private readonly Func<IEnumerable<AggregateID<Location>>, bool> _IsErroneous;

        public LocationSelectionModule(ScheduleType? type, Func<IEnumerable<AggregateID<Location>>> getOriginalSelection = null, Func<IEnumerable<AggregateID<Location>>, bool> isErroneous = null)
        {
            Type = type;
            GetOriginalSelection = getOriginalSelection ?? (() => Enumerable.Empty<AggregateID<Location>>());
            _IsErroneous = isErroneous ?? (collection => false);
            // The projection is queried on every access, so the enabled list follows its current
            // state instead of a snapshot taken at construction.
            GetEnabledLocations = () => Projection<LocationProjection>.Instance[Type];
            SelectedLocationIDs = new HashSet<AggregateID<Location>>(GetOriginalSelection());
        }

        public IEnumerable<LocationEntry> EnabledLocations => GetEnabledLocations();

        // additionalOnclick will be called, if not null, after the click event
        // return null when there's only 1 location => nothing selectable/user interaction
        public VNode Render(Action additionalOnclick = null, bool noMargin = false, bool showFilter = true)
        {
            // Zero enabled locations still renders, giving an empty row.
            if (EnabledLocations.Count() == 1) return null;

            // The row style is omitted when either noMargin is set or showFilter is false.
            return DOM.Row(noMargin || !showFilter ? null : Styles.LocationRow,
                EnabledLocations.Select(a =>
                    DOM.Text(a.Info.Title,
                        (SelectedLocationIDs.Contains(a.LocationID) ? MarkerStyles.Selected : null) & Styles.LocationForm,
                        () =>
                        {
                            ToggleLocation(a.LocationID);
                            additionalOnclick?.Invoke();
                        }
                    )
                )
            );
        }

        public VNode RenderProductVersion()
        {
            // return null when there's only 1 location => nothing selectable/user interaction
            if (EnabledLocations.Count() == 1) return null;

            return DOM.Div(
                DOM.Text($"{Translation.Locations}:", ProductStyles.HeaderText),
                DOM.Row(ProductStyles.LocationFormRow,
                    Render()
                )
            );
        }

        public void ToggleLocation(AggregateID<Location> locationID)
        {
            // Remove returns false when the ID was absent, so the ID is added instead; calling
            // this twice restores the original state.
            if (!SelectedLocationIDs.Remove(locationID)) SelectedLocationIDs.Add(locationID);
        }
        public void EnableAndDeselectOthers(AggregateID<Location> locationID)
        {
            SelectedLocationIDs.Clear();
            // After Clear the toggle always adds, so exactly this one ID ends up selected.
            ToggleLocation(locationID);
        }
        public void EnableAndDeselectOthers(IEnumerable<AggregateID<Location>> locationIDs)
        {
            SelectedLocationIDs.Clear();
            // Duplicates cancel out: given [A, A], A is added and then removed, which leaves the
            // set empty and means all enabled locations.
            foreach (var locationID in locationIDs) ToggleLocation(locationID);
        }

        private IEnumerable<AggregateID<Location>> GetCurrentSelections()
        {
            // The set is copied with ToList because removing from a HashSet while enumerating it
            // would throw.
            foreach (var locationID in SelectedLocationIDs.ToList())
            {
                if (!EnabledLocations.Select(entry => entry.LocationID).Contains(locationID))
                    // location not enabled anymore => remove location, cleanup
                    SelectedLocationIDs.Remove(locationID);
            }

            return SelectedLocationIDs;
        }

        //nothing selected, or contains && is enabled => location is selected
        public bool IsSelected(AggregateID<Location> locationID) => SelectedLocationIDs.Count == 0 || GetCurrentSelections().Contains(locationID);

        /// <summary>
        /// Counts the raw set, so IDs that are no longer enabled still make this false.
        /// </summary>
        public bool NoneSelected() => SelectedLocationIDs.Count == 0;

        // all enabled locations when nothing is selected
        public IEnumerable<AggregateID<Location>> GetSelectedLocations()
        {
            // If every selected ID has since been disabled, the pruned set is empty and is
            // returned as such, without falling back to all enabled locations.
            return SelectedLocationIDs.Count > 0 ?
                GetCurrentSelections() :
                EnabledLocations.Select(a => a.LocationID);
        }
        /// <summary>
        /// Returns the live set without pruning disabled IDs.
        /// </summary>
        public IEnumerable<AggregateID<Location>> GetSelectedLocationsEvenWhenDisabled() => SelectedLocationIDs;

        //sometimes we don't want an automatic mode => make it possible to reset
        public override void Reset() => SelectedLocationIDs = new HashSet<AggregateID<Location>>(GetOriginalSelection());


        public IEnumerable<TandemLocationEntry> SelectedTandemLocations => GetSelectedLocations()
            .Select(id => Projection<LocationProjection>.Instance[id])
            .OfType<TandemLocationEntry>();


        /// <summary>
        /// An empty result also counts as multiple, because only a count of exactly one is treated
        /// as single.
        /// </summary>
        public bool MultipleLocationsSelected => GetSelectedLocations().Count() != 1;

        /// <summary>
        /// Yields the default ID unless exactly one location resolves.
        /// </summary>
        public AggregateID<Location> SingleLocationIDOrDefault => MultipleLocationsSelected ? default : GetSelectedLocations().First();
        public LocationEntry SingleLocationOrDefault => MultipleLocationsSelected ? null : Projection<LocationProjection>.Instance[GetSelectedLocations().FirstOrDefault()];



        /// <summary>
        /// The raw set is passed, including IDs no longer enabled.
        /// </summary>
        public override bool IsErroneous => _IsErroneous(SelectedLocationIDs);
        public override string ErrorText => null;
        /// <summary>
        /// True when the set, in its enumeration order, differs from the original sequence in any
        /// element or in length.
        /// </summary>
        public override bool HasChanged => !GetOriginalSelection().SequenceEqual(SelectedLocationIDs);

    }
}
