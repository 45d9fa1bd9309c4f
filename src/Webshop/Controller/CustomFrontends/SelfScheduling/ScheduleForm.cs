using System;
using System.Collections.Generic;
using System.Linq;
using BC.Billing.HolidayCalendar;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Config;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.ES;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling
{
    /// <summary>
    /// Picks one location, date and time for all selected order items together and writes them back
    /// to each item on confirm.
    /// </summary>
    internal class ScheduleForm : Form
    {
        private readonly SelfschedulingModule state;
        private readonly EditField<AggregateID<Location>> LocationID = new EditField<AggregateID<Location>>(() => new AggregateID<Location>());
        /// <summary>
        /// Stays null until a location is chosen. While it is null the calendar is hidden, so no
        /// date can be picked.
        /// </summary>
        private SelectableLocation[] SelectedLocations = null; //Ein Entfaltungsbutton wird dadurch dargestellt, dass hier die SelectableLocations vorhanden ist. Sind es mehrere SelectableLocations sind es mehrere möglichkeiten zu buchen.
        private readonly DateEditField Date = new DateEditField(() => new DateOnly());
        private readonly TimeEditField Time = new TimeEditField(() => new TimeOnly());
        private readonly ACL.UI.React.Style MarkerStyle = GetMarkerStyle();

        //Pro Fragment je einen Key, um gezielt Focus zu setzen
        protected readonly object LocationKey = new object();
        protected readonly object CalendarKey = new object();
        protected readonly object SlotsKey = new object();
        protected readonly object CartKey = new object();

        public ScheduleForm(SelfschedulingModule state) : base(false)
        {
            this.state = state;
        }

        private LocationEntry ScheduleEntry => Projection<LocationProjection>.Instance[LocationID.Value];

        /// <summary>
        /// Customers without an entry get no marker style.
        /// </summary>
        public static ACL.UI.React.Style GetMarkerStyle() => (Application<Application>.Instance.Customer) switch
        {
            Customers.Solbeno => CartStyles.SolbenoMarker,
            Customers.AlvaTro => CartStyles.EvtaroMarker,
            Customers.TakeOff => CartStyles.TakeOffMarker,
            Customers.Hurricane => CartStyles.HurricaneMarker,
            Customers.Sysavia => CartStyles.SpacelandMarker,
            Customers.DaltaTra => CartStyles.TallaLorMarker,
            Customers.Telmerio => CartStyles.TelmerioMarker,
            _ => null
        };

        public virtual VNode Render(Action reset)
        {
            return DOM.Col(
                BasicStyles.AlignItemsCenter,
                RenderLocationSelection(),
                RenderCalendar(),
                RenderTimeslots(),
                RenderButtons(reset)
            );
        }

        /// <summary>
        /// Ermittelt anhand der ausgewählten Elemente (in den Warenkorb gelegt) die SelectableLocations und zeigt für jede Möglichkeit einen Entfaltungsbutton an.
        /// Können die Elemente an einem Airfield nicht gebucht werden, wird der Preisunterschied zu den Ersatzprodukten angezeigt.
        /// </summary>
        protected virtual VNode RenderLocationSelection()
        {
            IEnumerable<SelectableLocation[]> selectableLocations = SelectableLocation.SelectableLocationFactory(state.Selection);
            if (!selectableLocations.Any()) return DOM.Text(InternationalString.T("No airfields have products for jump options", "Kein Flugplatz hat Produkte für diese Sprungvariante"));
            if (selectableLocations.Count() == 1) //Wenn es nur einen Entfaltungsbutton gibt, wird dieser direkt ausgewählt
            {
                // Auto-selects only while nothing is selected. SelectLocation clears date and
                // time, so repeating it on every render would wipe the user's choice.
                if(SelectedLocations == null) SelectLocation(selectableLocations.First().First().NewLocation.LocationID, selectableLocations.First());
                return null;
            }
            //Gibt mehr als ein Entfalten button, zeige diese an
            return DOM.Div(DOM.H3(Translation.SelectLocation, CartStyles.Headline & MarkerStyle),
                           DOM.Row(BasicStyles.FlexWrap,
                           DOM.Fragment(selectableLocations
                                          .OrderByDescending(o => o.All(a => a.IsAllowed))
                                          .ThenBy(t => t.Sum(s => s.PriceDifference))
                                          .Select(selectables =>
                                          {
                                              LocationEntry airfieldEntry = selectables.First().NewLocation;
                                              string title = airfieldEntry.Info.Title;
                                              bool isAllowedSelectable = selectables.All(s => s.IsAllowed); //Alle Elemente, werden nur hinzugefügt, wenn alle für den Airfield verfügbar sind.
                                              decimal priceDifference = selectables.Sum(s => s.PriceDifference); //Wenn der Preis gleich 0.00€ ist, dann gibt es bei dem Produkt wechsel eigentlich keinen Preisunterschied. Ist der Preisunterschied allerdings vorhanden, bedeutet es das ein Element, das das Element ersetzt was man hinzufügen will um etwas teurer ist.
                                              // A surcharge is appended only for options that need
                                              // replacement products. For example, two
                                              // replacements at 15.00 each show "+30.00" in
                                              // currency format.
                                              if (priceDifference > 0 && !isAllowedSelectable) title += " +" + priceDifference.ToCurrencyString(); //Wenn der Preisunterschied größer als 0 ist und die Elemente allerdings nicht gebucht werden können, dann wird angezeigt wie hoch der Preisunterschied ist.

                                              return DOM.Div(
                                                      CartStyles.SelectableLocationText & MarkerStyle & 
                                                          ((LocationID.Value == airfieldEntry.LocationID) ? 
                                                          MarkerStyles.Selected : null
                                                      ), () => SelectLocation(airfieldEntry.LocationID, selectables),
                                                        DOM.Text(title),
                                                        DOM.Text(airfieldEntry.Info.Description, ACL.NUI.Styles.TextSm)
                                                      );
                                          })
                                          )
                                        ) //Zeige alle Entfaltungsbuttons nebeneinander dar (wenn Platz vorhanden ist)
                          ).WithKey(LocationKey);
        }

        /// <summary>
        /// Zeigt den Kalender an
        /// </summary>
        protected virtual VNode RenderCalendar()
        {
            if (SelectedLocations == null) return null;

            LocationEntry scheduleEntry = Projection<LocationProjection>.Instance[LocationID.Value];
            // OrderBy puts the default value first, so the predicate skips it and finds the
            // earliest real expiry. When no item has an expiry the result is default, and the
            // capacity check below is skipped.
            DateOnly earliestExpirationDate = state.Selection.Select(s => s.Tandem.GetExpiry()).OrderBy(expiry => expiry).FirstOrDefault(expiry => expiry != default);

            // The location must still offer slots for the whole selection before the earliest
            // expiry, otherwise only the no-space text is shown.
            if (scheduleEntry != null && earliestExpirationDate != default && !scheduleEntry.AnyValidTimeSlotsForExpiration(earliestExpirationDate, state.Selection.Count())) //Zeige wenn kein Platz verfügbar, und Teil der Produkte/Orderitems ein Expirydatum besitzen.
            {
                return DOM.H4(Projection<ConfigProjection>.Instance.FrontEndTextConfig.TextTemplates[FrontEndTextType.NoSpaceForQuantity]?.Text, CartStyles.NoSpaceInSlot);
            }

            CalendarComponent.CalendarPartRenderer? partRenderer = Application<Application>.Instance.Customer switch
            {
                Customers.AlvaTro => new TandemSkyDive.EvtaroCalendarPartRenderer(),
                _ => null,
            };

            // The calendar opens on the first date from today that passes EntryIsSelectable.
            DateOnly defaultDate = BaseBooking.GetFirstDateWithSlots(EntryIsSelectable(), ACL.Sys.Time.Today, 36);

            return DOM.Row(Styles.W100,
                    DOM.Div(Styles.W100,
                            DOM.H3(Translation.SelectDate, CartStyles.Headline & MarkerStyle),
                            CalendarComponent.Use(EntryIsSelectable(),
                                                  date => Date.Value == date,
                                                  selected: date =>
                                                  {                                                                 //Bei Auswahl wird aktuelle Auswahl gelöscht und TimeSlots zurückgesetzt.
                                                      // Changing the date clears the time, since slots
                                                      // differ per date, and moves focus to the slot list.
                                                      Time.Value = default;
                                                      Date.Value = date;
                                                      UIContext.SetFocusTo(SlotsKey);
                                                  }, 
                                                  partRenderer: partRenderer,
                                                  defaultDate: defaultDate)
                           )).WithKey(CalendarKey);
        }

        /// <summary>
        /// Zeigt alle verfügbaren TimeSlots an
        /// </summary>
        private VNode RenderTimeslots()
        {
            // No slots are shown until a date is chosen.
            if (Date.Value == default) return null;
            LocalDateTime nowLocal = ACL.Sys.Time.NowLocal;
            HolidayCalendarEntry holidayCalendar = Projection<HolidayCalendarProjection>.Instance[ScheduleEntry?.Info.HolidayCalendarID ?? new AggregateID<HolidayCalendar>()];
            var slots = ScheduleEntry?[Date.Value]                                  //Gehe in den ScheduleEntry der aktuellen Location und nimm das was unter aktuellem Datum liegt
                ?.PlannedTimeSlots.Where(t => t.IsEnabled                               //Wähle alle PlannedTimeSlots aus und filtere anschließend
                                              && t.HasSpace(state.Selection.Count())                                            //- ist TimeSlot akzeptabel (genug Platz)
                                              && nowLocal < t.StartDateTime                                                       //- Startzeit nach jetztiger Zeit
                                              && state.Selection.Select(v => v.Entry.OrderItem).OfType<IRestrictable>().All(restrictable => restrictable.IsValid(t.StartDateTime, holidayCalendar))) //- Einschränkungen der Elemente erfüllt
                                          .OrderBy(t => t.StartTime);                                                             //- anschließend nach StartZeit ordnen
            return DOM.Div(DOM.H3(Translation.SelectTime, CartStyles.Headline & MarkerStyle),
                           DOM.WrappingRow(CartStyles.QuantityTimeRowSingleSlot, 
                                           DOM.Fragment(slots?.Select(t => DOM.Text(t.StartTime.ToShortTimeString(),
                                                                                    CartStyles.QuantityTimeChildSingleSlot & MarkerStyle &
                                                                                    (Time.Value == t.StartTime ? MarkerStyles.Selected
                                                                                                                       : null),
                                                                                    () => Time.Value = t.StartTime))))
                          ).WithKey(SlotsKey);
        }

        /// <summary>
        /// Zeigt den Auswählen- und den Schließen-Button an
        /// </summary>
        private VNode RenderButtons(Action reset)
        {
            return DOM.Row(
                CartStyles.ScheduleFormButtons,
                DOM.Button(Translation.SelectDate, DOM.ButtonType.Primary, onClick: () =>
                {
                    // Selection must hold only ValidTandemOrderItemForm. foreach casts each
                    // element and throws InvalidCastException otherwise.
                    foreach (ValidTandemOrderItemForm form in state.Selection)
                    {
                        form.Date.Value = Date.Value;
                        form.Time.Value = Time.Value;
                        form.LocationID.Value = LocationID.Value;
                        var selectable = SelectedLocations?.FirstOrDefault(sa => sa.OrderItemID == form.Entry.OrderItem.OrderItemID);
                        //Diese Kondition wird benötigt, falls man neue Elemente/Produkte eigeben will, um ordering bzw restricted products zu übergehen.
                        //Außerdem wird dadurch das einzige Element welches hinzugefügt werden kann angepasst.
                        if(selectable != null && !selectable.IsAllowed && selectable.PriceDifference > 0)
                        {
                            form.ProductID.Value = selectable.NewProductEntry?.ProductID ?? new AggregateID<Product>();
                            form.Price.Value = selectable.NewPriceInfo;
                        }
                    }
                    // Called after every selected form has received the values.
                    reset();
                }, Date.Value != default && Time.Value != default && LocationID.Value != default).WithStyle(CartStyles.ButtonBackground & MarkerStyle), DOM.Button(Translation.Close, action: reset)
            );
        }

        /// <summary>
        /// Kalender wird verwendet um zu überprüfen wann es verfügbare TimeSlots gibt, anhand dieser Checks wird der hell-graue Hintergrund realisiert.
        /// </summary>
        private Func<DateOnly, bool> EntryIsSelectable()
        {
            // Count and current time are captured once, when the delegate is built, not per
            // calendar day.
            int count = state.Selection.Count();
            LocalDateTime nowLocal = ACL.Sys.Time.NowLocal;
            bool IsTimeSlotValidTandem(SlotEntry ts)
            {
                // The holiday calendar is looked up again for every slot tested.
                HolidayCalendarEntry holidayCalendar = Projection<HolidayCalendarProjection>.Instance[ScheduleEntry?.Info.HolidayCalendarID ?? new AggregateID<HolidayCalendar>()];
                return state.Selection.Select(v => v.Entry.OrderItem).OfType<IRestrictable>().All(restrictable => restrictable.IsValid(ts.StartDateTime, holidayCalendar));
            }
            // The "== true" turns a null result into false, when no location is set or the
            // location has no entry for the date. Slot capacity is checked for the whole selection
            // count.
            return (DateOnly date) => ScheduleEntry?[date]?.PlannedTimeSlots.Any(ts => ts.IsEnabled //Wichtig, um zu überprüfen ob wenn count = 2 es in 3x30 slots auch mehr als einmal verfügbare slots gibt.
                                                                                                && ts.HasSpace(count) &&
                                                                                                nowLocal < ts.StartDateTime && IsTimeSlotValidTandem(ts))
                                                                             == true 
                   && ExtensionMethods.HasValidTandemProducts(LocationID.Value, date) //Prüft ob ValidTandemProducts an aktueller Location unter aktuellem Datum vorhanden sind
                   && //Falls ein oder mehr Orderitems ein Ablaufdatum hat/haben wird es hier geprüft
                      state.Selection.Where(sa => sa.Tandem.GetExpiry() != default).All(sa => IsSelecteableDate(sa.Tandem, date)); 
        }

        /// <summary>
        /// Prüft, ob das Ablaufdatum des Produkts nach dem Datum liegt. Bei Gutscheinen wird stattdessen mit dem heutigen Datum verglichen.
        /// </summary>
        internal static bool IsSelecteableDate(BaseTandemOrderItem tandem, DateOnly date)
        {
            DateOnly referenceDate = date;
            // Vouchers are compared with today, not the chosen date. A voucher still valid today
            // can therefore be scheduled on any later date.
            if (tandem is BC.OrderItems.TandemVoucherOrderItem) referenceDate = ACL.Sys.Time.Today;
            // The expiry must lie strictly after the reference date, so an item expiring on the
            // chosen day is rejected.
            return tandem.GetExpiry() == default || tandem.GetExpiry() > referenceDate;
        }

        /// <summary>
        /// Setzt Datum und Uhrzeit auf default, übernimmt die Location und setzt Focus auf den Kalender.
        /// </summary>
        /// <param name="id"> ID von den Airfield, </param>
        /// <param name="selectables"> Selectable gibt an welche anderen Elemente zu diesem Element gehört </param>
        private void SelectLocation(AggregateID<Location> id, SelectableLocation[] selectables)
        {
            // Date and time are cleared because available slots differ per location.
            Date.Value = default;
            Time.Value = default;
            LocationID.Value = id;
            SelectedLocations = selectables;
            UIContext.SetFocusTo(CalendarKey);
        }
    }
}
