/*
 * Builds the backend panel for editing one person's gear: the rental payment setting, a list of
 * personal parachute rigs and a rental ticket view. The constructor reads the person's gear from
 * the GearProjection and wraps the first rental entry and each personal parachute entry in a form.
 * Each form keeps its last applied info, and field getters read from that info. Applying a form
 * issues RegisterGear for new items or ChangeGear for saved ones, then adopts the edited values.
 * Rigs can be added blank or removed, and removing a saved rig goes through a deletion
 * confirmation that issues RemoveGear.
 */
using ACL;
using ACL.ES;
using ACL.MQ;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Manifest.Config;
using BC.Manifest.Gear;
using BC.Manifest.Gear.Command;
using BC.Person;
using System;
using System.Collections.Generic;
using System.Linq;
using static BC.Log;
using ACL.MUI;

namespace MainApp.Manifest.Controller.Backend.PersonView;

using Form  = ACL.MUI.Form;
using T     = ACL.MUI.T;

internal class GearForm
{
    private readonly AggregateID<Person> PersonID;
    private readonly SharedViews.Ticket.GearRentalTicketView TicketView;
    private readonly RentalForm Rental;
    private readonly Form.FormList<PersonalRigForm> Rigs;

    public GearForm(AggregateID<Person> personID)
    {
        PersonID = personID;
        TicketView = new (personID);

        var gear = Projection<GearProjection>.Instance[PersonID];
        // Only the first rental entry is used; with none, the form gets a default GearID and a
        // RentalInfo built from default, so the base class treats it as new and creates an ID.
        var rental = gear.FirstOrDefault(g => g.GearInfo is RentalInfo);
        Rental = new (
            rental?.GearID ?? default,
            rental?.GearInfo as RentalInfo ?? new (default),
            PersonID);

        // The Where keeps only PersonalParachuteInfo entries, so the cast in Select cannot fail.
        Rigs = new (() => gear
            .Where(g => g.GearInfo is PersonalParachuteInfo)
            .Select(g => new PersonalRigForm(
                g.GearID,
                (PersonalParachuteInfo)g.GearInfo,
                PersonID)));
    }

    public VNode Render() => DOM.Div
    (
        Rental.Render(),
        DOM.Fragment(Rigs.Select(f => f.Render(() => Rigs.Remove(f)))),

        DOM.Button(
            text:       InternationalString.T("Add personal rig", "Eigenen Fallschirm hinzufügen"),
            type:       DOM.ButtonType.DarkGreen,
            onClick:    () => Rigs.Add(new (default, new (null, null, default, default), PersonID)),
            line:       true ),

        TicketView.Render()
    );

    private abstract class BaseGearForm<T> : Form.Form
    {
        protected bool                      IsNew {get; private set;}
        protected AggregateID<Gear>         GearID {get;}
        protected T                         Info {get; private set;}
        protected AggregateID<Person>       PersonID {get;}

        public BaseGearForm(AggregateID<Gear> gearID, T info, AggregateID<Person> personID)
        :   base(supportZeroValue: false)
        {
            // A default ID means unsaved gear; creating the ID here lets RegisterGear and every
            // later ChangeGear refer to the same aggregate.
            if (gearID == default)
            {
                IsNew   = true;
                GearID  = AggregateID<Gear>.Create();
            }
            else
            {
                GearID  = gearID;
            }

            Info        = info;
            PersonID    = personID;
        }

        /// <summary>
        /// Returns null when nothing changed or errors exist. Once the command is applied, IsNew
        /// turns false so the next apply sends ChangeGear, and Info takes the current values so the
        /// getters read the saved state.
        /// </summary>
        protected CommandAction Apply()
            => HasChanged && !HasErrors
                ? new CommandAction(GetCommand()!, onApplied: () =>
                {
                    IsNew   = false;
                    Info    = GetInfo();
                })
                : null;

        protected abstract ICommand GetCommand();
        protected abstract T GetInfo();
    }

    private class PersonalRigForm : BaseGearForm<PersonalParachuteInfo>
    {
        private readonly Form.EditField<string> Name;
        private readonly Form.EditField<string> Code;
        private readonly Form.DateEditField ReserveRepackDate;

        public PersonalRigForm(AggregateID<Gear> gearID, PersonalParachuteInfo info, AggregateID<Person> personID)
        :   base(gearID, info, personID)
        {
            // The setter hands back the input unchanged.
            Name = new (
                getter: () => Info.Name,
                setter: s => s );

            Code = new (
                getter: () => Info.Code,
                setter: s => s );

            ReserveRepackDate = new (
                getter: () => Info.ReserveRepackDate );
        }

        /// <summary>
        /// New rigs are removed directly, since nothing was registered; saved rigs need a confirmed
        /// RemoveGear with a reason before remove runs.
        /// </summary>
        public VNode Render(Action remove) => DOM.Div
        (
            BasicStyles.CardSubChild,

            DOM.Row
            (
                BasicStyles.AlignItemsBaseline,

                Name                .Render(T.Name),
                Code                .Render(T.Code),
                ReserveRepackDate   .Render(BC.Tr.ReserveRepackDate),

                HasChanged && !HasErrors
                    ? DOM.Fragment
                    (
                        DOM.IconButton(DOM.IconButtonType.Apply,    Apply),
                        DOM.IconButton(DOM.IconButtonType.Cancel,   Reset)
                    )
                    : null,

                IsNew
                    ? DOM.IconButton(DOM.IconButtonType.Delete,     remove)
                    : ACL.MUI.Components.DeletionConfirmationComponent.Use
                    (
                        cf: reason => new RemoveGear(GearID, reason),
                        fn: remove,
                        openButton: open => DOM.IconButton(DOM.IconButtonType.Delete, open)
                    ),

                RenderExpiration()
            )
        );

        private VNode? RenderExpiration()
        {
            // No repack date means no expiry notice.
            if (ReserveRepackDate.Value == default)
                return null;

            var days = Projection<ConfigProjection>.Instance.ManifestConfig.Expiration.ReserveParachute;
            // A configured period below one day turns the notice off.
            if (days < 1)
                return null;

            // For example, with 180 days configured, a repack date expires 180 days later; if that
            // day is today or already past, the text is shown as danger, otherwise as info.
            var expires     = ReserveRepackDate.Value.AddDays(days);
            var text        = $"{BC.Tr.ReserveExpiresOn} {expires.ToShortDateString()}";

            return expires <= Time.Today
                ? DOM.DangerText(text)
                : DOM.InfoText(text);
        }

        protected override ICommand GetCommand() =>
            IsNew
                ? new RegisterGear(GearID, GetInfo(), PersonID)
                : new ChangeGear(GearID, GetInfo());

        /// <summary>
        /// The fourth value is always passed as default.
        /// </summary>
        protected override  PersonalParachuteInfo GetInfo()
            => new
            (
                Name.Value,
                Code.Value,
                ReserveRepackDate.Value,
                default
            );
    }

    private class RentalForm : BaseGearForm<RentalInfo>
    {
        private readonly Form.BoolEditField PerJump;
        private readonly Form.BoolEditField PerDay;
        /// <summary>
        /// Guards against re-entry while one handler sets the other field, keeping the two
        /// checkboxes mutually exclusive.
        /// </summary>
        private bool ChangeInProgress = false;

        public RentalForm(AggregateID<Gear> gearID, RentalInfo info, AggregateID<Person> personID)
        :   base(gearID, info, personID)
        {
            PerJump = new(() => Info.PaymentType == GearRentalPaymentType.PerJump);
            PerDay  = new(() => Info.PaymentType == GearRentalPaymentType.PerDay);

            // Any change to PerJump clears PerDay. The flag keeps the resulting PerDay change from
            // running its own handler and clearing PerJump in turn.
            PerJump.ValueChanged += (sender, e) =>
            {
                if (ChangeInProgress)
                    return;

                ChangeInProgress    = true;
                PerDay.Value        = false;
                ChangeInProgress    = false;
            };

            PerDay.ValueChanged += (sender, e) =>
            {
                if (ChangeInProgress)
                    return;

                ChangeInProgress    = true;
                PerJump.Value       = false;
                ChangeInProgress    = false;
            };
        }

        public VNode Render() => DOM.Div
        (
            BasicStyles.CardSubChild,

            DOM.Row
            (
                PerJump.Render(InternationalString.T("per jump", "pro Sprung")),
                PerDay .Render(InternationalString.T("per day", "pro Tag")),

                HasChanged && !HasErrors
                    ? DOM.Fragment
                    (
                        DOM.IconButton(DOM.IconButtonType.Apply,    Apply),
                        DOM.IconButton(DOM.IconButtonType.Cancel,   Reset)
                    )
                    : null
            )
        );

        protected override ICommand GetCommand() =>
            IsNew
                ? new RegisterGear(GearID, GetInfo(), PersonID)
                : new ChangeGear(GearID, GetInfo());

        /// <summary>
        /// If both boxes are set, the conflict goes to Error and the result is Undefined. Otherwise
        /// the single checked box picks the payment type, and Undefined is used when neither is
        /// checked.
        /// </summary>
        protected override RentalInfo GetInfo() => new
        (
            PerJump.Value && PerDay.Value
                ? Error("Cannot be both per jump and per day.", GearRentalPaymentType.Undefined)
                : PerJump.Value
                    ? GearRentalPaymentType.PerJump
                    : PerDay.Value
                        ? GearRentalPaymentType.PerDay
                        : GearRentalPaymentType.Undefined
        );
    }
}
