/*
 * Backend screen for holiday calendars. The header picks a calendar and a year, a list shows that
 * calendar's holidays for the year sorted by date, and a side panel hosts the form being edited.
 * Holidays are queried again from the projection on each read, so changing the calendar or the
 * year changes what the list, the remove-all button and the batch deletion act on. Forms turn
 * their fields into create, change or remove commands. An uploaded iCalendar file is parsed, and
 * each of its events is sent on the bus as a new holiday for the selected calendar.
 */
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form.Implementation;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using ACL.UI.Manager;
using BC.Billing.HolidayCalendar;
using BC.Billing.HolidayCalendar.Command;
using BC.Webshop.Config;
using BC;
using cs = BC.Billing.HolidayCalendar.Command;
using BC.Billing;
using ACL.TemplateEngine;
using Ical.Net;
using ACL.Sys;
using ACL;
using ACL.ES;
using System.Data;

namespace MainApp.Controller.Backend
{
    class HolidayCalendarController
    {
        private BaseForm? CurrentlyEdited;
        /// <summary>
        /// Starts on the first calendar from the projection, or null when there is none. Null hides
        /// the edit, year and holiday controls in the header.
        /// </summary>
        private HolidayCalendarEntry? CurrentCalendar = Projection<HolidayCalendarProjection>.Instance.GetCalendars().FirstOrDefault();
        private int CurrentYear = Time.Today.Year;
        private FileUploadManager FileUploadManager;
         /// <summary>
         /// With no calendar selected, the query uses the default ID.
         /// </summary>
         IEnumerable<HolidayEntry> CurrentYearHolidays => Projection<HolidayCalendarProjection>.Instance.GetHolidays(CurrentCalendar?.ID ?? default, CurrentYear);
        public HolidayCalendarController()
        {
            FileUploadManager = new FileUploadManager(FileUploaded,null,true);
        }
        /// <summary>
        /// The year field only accepts text that int.TryParse reads, so typing "20x5" leaves
        /// CurrentYear unchanged. The remove-all button shows only when the current year has
        /// holidays.
        /// </summary>
        public VNode RenderHeader() => DOM.Fragment(
            DropdownPickerComponent<HolidayCalendarEntry>.Use(CurrentCalendar == null? T.Select2(Tr.HolidayCalendar) : CurrentCalendar.Info.Name,
            Projection<HolidayCalendarProjection>.Instance.GetCalendars(),
            e => DOM.Text(e.Info.Name),
            e => CurrentCalendar = e),
            CurrentCalendar == null? null : DOM.IconButton(DOM.IconButtonType.Edit, () => CurrentlyEdited = new HolidayCalendarForm(CurrentCalendar.ID, CurrentCalendar.Info)),
            DOM.Button(T.Add2(Tr.HolidayCalendar), DOM.ButtonType.Success, () => CurrentlyEdited = new HolidayCalendarForm(), true, DOM.Size.Medium, Styles.MR8),
            CurrentCalendar == null? null : DOM.Fragment(
                DOM.IconButton(DOM.IconButtonType.ChevronLeft, () => CurrentYear--),
                DOM.InputField(T.Year,CurrentYear.ToString(), (string s) => { if (int.TryParse(s, out var year)) CurrentYear = year; }, Styles.W20),
                DOM.IconButton(DOM.IconButtonType.ChevronRight, () => CurrentYear++),
                DOM.Button(T.Add2(Tr.Holiday), DOM.ButtonType.Success, () => CurrentlyEdited = new HolidayForm(CurrentCalendar.ID, CurrentYear)),
                !CurrentYearHolidays.Any()? null: DeletionConfirmationComponent.Use(RemoveAll, null, null, open => DOM.Button(Tr.RemoveAllHolidays, DOM.ButtonType.Danger, open)),
                DOM.Upload(FileUploadManager)));

        private ICommand RemoveAll(string reason)
        {
            // Builds one RemoveHoliday per holiday of the selected calendar and year, all with the
            // same reason, and wraps them in a single BatchCommand. ToArray fixes the set at the
            // moment the confirmation runs.
            return new BatchCommand(CurrentYearHolidays.Select(h => new RemoveHoliday(h.CalendarID, h.ID, reason)).ToArray());
        }
        /// <summary>
        /// The panel closes on Apply only through the callback handed to CommandAction, so a form
        /// with errors or no changes stays open. Cancel drops the form without sending anything.
        /// </summary>
        public VNode Render() => DOM.Row(Styles.HFull,
            DOM.ScrollContainer(null, RenderList()),
            CurrentlyEdited == null ? null : DOM.Div(BasicStyles.CardChild,
                CurrentlyEdited.Render(),
                DOM.Row(Styles.GapX2,
                    CurrentlyEdited.Delete == null ? null :
                    DeletionConfirmationComponent.Use(CurrentlyEdited.Delete),
                    DOM.Button(T.Cancel, DOM.ButtonType.Secondary, () => CurrentlyEdited = null),
                    DOM.Button(T.Apply, DOM.ButtonType.Success, () => CurrentlyEdited.Apply(() => CurrentlyEdited = null))
                )));


        private VNode RenderList() => DOM.Div(Styles.P2,
            CurrentYearHolidays.OrderBy(h => h.Info.Date).Select(RenderCard));
        private VNode RenderCard(HolidayEntry holiday) => DOM.Row(BasicStyles.CardChild & Styles.PY1 & Styles.PX2 & Styles.ItemsBaseline & Styles.GapX2 & Styles.WFull & Styles.MaxW4Xl,
            DOM.Text(holiday.Info.Date.ToShortDateString()),
            DOM.Text(holiday.Info.Name.ToString()),
            DOM.IconButton(DOM.IconButtonType.Edit, () => CurrentlyEdited = new HolidayForm(holiday.CalendarID, holiday.ID, holiday.Info), Styles.MLAuto),
            DeletionConfirmationComponent.Use(reason=>new RemoveHoliday(holiday.CalendarID,holiday.ID, reason), null, null, open => DOM.IconButton(DOM.IconButtonType.Delete, open, null, null, false)));
        private void FileUploaded(FileUpload fileUpload)
        {
            var calendarID = CurrentCalendar?.ID ?? default;

            // Uploads are ignored while no calendar is selected, since the calendar ID is then
            // default.
            if (calendarID == default) return;

            using MemoryStream ms = new MemoryStream(fileUpload.Bytes);
            var calendar = Calendar.Load(ms);
            
            foreach(var e in calendar.Events)
            {
        
                // Each event becomes a holiday on its start date, named by its summary in the
                // default language only.
                HolidayInfo holiday = new(e.Start.Date, ((LocalizableString?)null).SetValue(Local.DefaultLanguage, e.Summary));
                // Every event gets a fresh ID and is sent as its own AddHoliday, unlike RemoveAll,
                // which batches its commands.
                Application.Bus.Send(new BC.Billing.HolidayCalendar.Command.AddHoliday(calendarID, AggregateID<HolidayInfo>.Create(), holiday));
            }
        }
        /// <summary>
        /// Contract for the side-panel forms. Render draws the fields, GetApplyCommand builds what
        /// Apply sends, and Delete, when not null, feeds the deletion confirmation next to the
        /// buttons.
        /// </summary>
        private abstract class BaseForm : Form
        {
            public string? Error { get; private set; }
            public CommandAction? Apply(Action close)
            {
                // Returns null, so nothing is sent, when nothing changed. With errors, it stores
                // them as one comma-separated message: errors A and B give "A, B". Otherwise a
                // failing command stores its own message in Error.
                if (!HasChanged) return null;
                else if (HasErrors)
                {
                    Error = string.Join(", ", Errors);
                    return null;
                }
                else return new CommandAction(GetApplyCommand(), e => Error = e.Message, close);
            }
            public abstract VNode Render();
            protected abstract ICommand GetApplyCommand();
            public abstract Func<string, ICommand>? Delete { get; }
            protected BaseForm() : base(setInitialErrors: false) { }
        }
        private class HolidayCalendarForm : BaseForm
        {
            private readonly AggregateID<HolidayCalendar> ID;
            private readonly EditField<string> Name;
            /// <summary>
            /// Edits a new calendar with a default ID and an empty name.
            /// </summary>
            public HolidayCalendarForm() : this(default, new HolidayCalendarInfo(null)) { }
            public HolidayCalendarForm(AggregateID<HolidayCalendar> id, HolidayCalendarInfo info)
            {
                ID = id;
                Name = new EditField<string>(() => info.Name,
                    s => s,
                    ErroneousState.NoWhiteSpaceString);
            }
            public override VNode Render() => DOM.Div(
                Name.Render(T.Name, null));

            private HolidayCalendarInfo GetInfo() => new HolidayCalendarInfo(Name.Value);

            /// <summary>
            /// A default ID means the calendar does not exist yet, so a new ID is created for
            /// CreateHolidayCalendar; any other ID gives ChangeHolidayCalendar.
            /// </summary>
            protected override ICommand GetApplyCommand()
            => ID != default ? new ChangeHolidayCalendar(ID, GetInfo()) :
                new CreateHolidayCalendar(AggregateID<HolidayCalendar>.Create(), GetInfo());

            /// <summary>
            /// Deletion is offered only for calendars that already exist.
            /// </summary>
            public override Func<string, ICommand>? Delete => ID == default? null : reason => new RemoveHolidayCalendar(ID, reason);
        }

        private class HolidayForm : BaseForm
        {
            private readonly AggregateID<HolidayCalendar> CalendarID;
            private readonly AggregateID<HolidayInfo> ID;
            private readonly LanguagePicker LanguagePicker;
            private readonly DateEditField Date;
            private readonly LocalizableStringEditField Name;
            /// <summary>
            /// A new holiday starts on January 1 of the year shown in the header and has no name.
            /// </summary>
            public HolidayForm(AggregateID<HolidayCalendar> calendarID, int year) : this(calendarID, default, new(new DateOnly(year,1,1),null)) { }
            public HolidayForm(AggregateID<HolidayCalendar> calendarID, AggregateID<HolidayInfo> id, HolidayInfo info)
            {
                CalendarID = calendarID;
                ID = id;
                // One picker, built from the configured languages, is passed to the name field and
                // rendered above the fields.
                LanguagePicker = new LanguagePicker(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
                Date = new(() => info.Date, null);
                Name = new(() => info.Name, LanguagePicker, null);
            }
            public override VNode Render() => DOM.Div(
                LanguagePicker.Render(),
                DOM.Row(
                    Date.Render(Tr.Date, null, null, null),
                    Name.Render(T.Name, null)));
            private HolidayInfo GetInfo() => new HolidayInfo(Date.Value, Name.Value);

            /// <summary>
            /// Follows the same create-or-change rule as the calendar form, keyed on the holiday
            /// ID. The calendar ID is always the one given at construction.
            /// </summary>
            protected override ICommand GetApplyCommand()
            => ID != default ? new ChangeHoliday(CalendarID, ID, GetInfo()) :
                new AddHoliday(CalendarID, AggregateID<HolidayInfo>.Create(), GetInfo());

            public override Func<string, ICommand>? Delete => ID == default? null : reason => new RemoveHoliday(CalendarID, ID, reason);
        }
    }
}
