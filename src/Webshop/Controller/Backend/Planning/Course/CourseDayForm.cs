/*
 * Edits the courses planned for one day as a list of course sub-forms, showing either the sub-form
 * being edited or a card list with add, apply, cancel and copy buttons. The day's start comes from
 * the earliest course date, or from the date given for an empty day. Pasting a copy clears the
 * list and adds each copied course under a new ID, with its dates shifted by the day difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop.Course;
using static BC.Webshop.Course.CourseProjection;
using static ACL.MUI.DOM;
namespace MainApp.Webshop.Controller.Backend.Planning.Course;

public class CourseDayForm : Form<CourseDayInfo> , IDayForm
{
	private readonly FormList<CourseForm> Courses;

	private CourseForm? CurrentEdit;

	public LocalDateTime OriginalStart { get; }

	protected string? Error;

	/// <summary>
	/// The base constructor and the other constructor's body run first and find no course dates, so
	/// OriginalStart is set here afterwards.
	/// </summary>
	public CourseDayForm(DateOnly startDate) : this(new CourseDayInfo(Enumerable.Empty<CourseDayEntry>()))
	{
		OriginalStart = new LocalDateTime(startDate, default);
	}

	public CourseDayForm(CourseDayInfo entry) : base(entry)
	{
		Courses = new FormList<CourseForm>(() => entry.Courses.Select(a => new CourseForm(a.Info, a.ID)));
		RegisterForms(new[] { Courses });
		if (OriginalStart == default)
			OriginalStart = GetOriginalStart();
	}


	private LocalDateTime GetOriginalStart()
	{
		// Takes each course's earliest date and time, dropping courses without any, then the
		// earliest of those.
		var courseLdt = Entry.Courses.Select(c => c.Info.DateTimes.OrderBy(o => o.Date).ThenBy(t => t.Time).FirstOrDefault()).Where(ldt => ldt != default);

		return courseLdt.OrderBy(o => o.Date).ThenBy(t => t.Time).FirstOrDefault();
	}

	public void LoadInfo(BaseDayCopySouce copySource)
	{
		if (copySource is not CourseDayCopySource courseCopySource)
			return;

		CurrentEdit = null;
		// Snapshots the list so removal does not change the collection being enumerated.
		var formsToChange = Courses.ToArray();
		foreach (var form in formsToChange)
		{
			Courses.Remove(form);
		}

		foreach (var entry in courseCopySource.CourseEntries)
		{
			Courses.Add(new CourseForm(GetCopyResult(entry.CourseInfo), AggregateID<BC.Webshop.Course.Course>.Create()));
		}
	}

	private CourseInfo GetCopyResult(CourseInfo oldInfo)
	{
		// Example: this day on day 10 and a copied course starting on day 3 give dayDiff 7, so a
		// date on day 5 moves to day 12 with its time kept.
		var dayDiff = OriginalStart.Date.DayNumber - oldInfo.StartDate.DayNumber;

		var dates = oldInfo.DateTimes.Select(ldt => new LocalDateTime(ldt.Date.AddDays(dayDiff), ldt.Time)).ToArray();

		return oldInfo with { StartDate = OriginalStart.Date, DateTimes = dates };
	}

	protected override CourseDayInfo GetCurrentEntry() => new(Courses.Select(c => new CourseDayEntry(c.ID, c.NewInfo)));


	public VNode? Render(Action close, BaseDayCopySouce? dayCopySource, Action<ICopySource?>setCopySource)
	{
		var courseTypes = Projection<BC.Manifest.Config.ConfigProjection>.Instance.CustomJumpTypesConfig.CourseTypeDefinitions;

		var hasCourseTypes = courseTypes?.Length > 0;

		if (!hasCourseTypes)
			return H4(InternationalString.T("Please create at least 1 course type under Settings > Manifest > Custom Jumps", "Bitte erstellen Sie mindestens einen Kurstyp unter Einstellungen > Manifest > Custom Jumps"), Styles.RedText);


		// While a course is edited only its form shows; closing it drops the form if the
		// projection never received that course.
		return CurrentEdit?.Render(() =>
		{
			if (CurrentEdit == null)
				return;

			if (Projection<BC.Webshop.Course.CourseProjection>.Instance[CurrentEdit.ID] == null)
				Courses.Remove(CurrentEdit);

			CurrentEdit = null;
		}) ?? Col(CourseStyles.CourseFormCard,
							Row(ACL.NUI.Styles.ItemsBaseline, H3(BC.Webshop.Translation.Course), IconButton(IconButtonType.Add, () => Courses.Add(CurrentEdit = new CourseForm(OriginalStart.Date)))),
							Fragment(Courses.Select(c => c.RenderCard(form => CurrentEdit = form))),
							Row(RenderApplyButton(close), RenderCancelButton(close), RenderCopyButton(dayCopySource, setCopySource), Text(Error)));
	}

	protected VNode? RenderApplyButton(Action onSuccess)
	{
		var command = GetCommand();
		if (command == null) return null;
		// Enabled only when something changed and nothing has errors; a failure message is shown
		// beside the buttons.
		return Button(T.Apply, ButtonType.Primary, () => new CommandAction(command, fail: e => Error = e.Message, success: onSuccess), HasChanged && !HasErrors);

		ICommand? GetCommand()
		{
			// Only courses the projection does not yet hold are applied; null commands are
			// skipped, and none at all hides the button.
			var commands = ACL.MUI.Tools.WhereNotNull(Courses.Where(c => Projection<BC.Webshop.Course.CourseProjection>.Instance[c.ID] == null).Select(form => form.Apply())).ToArray();
			return commands.Any() ? new BatchCommand(commands) : null;
		}
	}

	protected VNode RenderCancelButton(Action close)
	{
		return Button(T.Cancel, ButtonType.Cancel, close);
	}

	protected VNode? RenderCopyButton(BaseDayCopySouce? copySource, Action<ICopySource?> setCopySource)
	{
		if (copySource == null)
			return Button(BC.Webshop.Translation.Copy, ButtonType.Secondary, () => setCopySource(new CourseDayCopySource(OriginalStart.Date)));

		// The day that started the copy offers cancelling instead of pasting onto itself.
		if (copySource.StartDate == OriginalStart.Date)
			return Button(BC.Webshop.Translation.Cancel, ButtonType.Delete, () => setCopySource(null));

		return Button(BC.Webshop.Translation.Paste, ButtonType.Primary, () =>
		{
			if (copySource is CourseDayCopySource courseCopySource)
				LoadInfo(courseCopySource);
		});
	}
}
