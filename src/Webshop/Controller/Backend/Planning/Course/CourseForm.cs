/*
 * Edits one course: its type, capacity, booking deadline in days, title and list of dates, and
 * turns them into an open-course command under the form's ID. A blank date row sits below the list
 * and joins it once it has been changed; a fresh blank row then takes its place. A course with no
 * dates gets one at midnight on its start date. The card shows every date when there are several,
 * and otherwise only the time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.CSS;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.Config;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.DOM;
using static ACL.NUI.Styles;

namespace MainApp.Webshop.Controller.Backend.Planning.Course;
using Components = ACL.MUI.Components;

public class CourseForm : Form<CourseInfo>
{
	public AggregateID<BC.Webshop.Course.Course> ID { get; }

	private readonly CourseTypeForm CourseType;
	private readonly EditField<int> Capacity;
	private readonly EditField<int> DeadlineDays;
	private readonly EditField<string> Title;
	public DateOnly StartDate { get; }
	private readonly List<CourseDateForm> CourseDays;

	public CourseInfo NewInfo => GetCurrentEntry();

	/// <summary>
	/// A blank row for adding a date; it is not part of CourseDays until it has been changed.
	/// </summary>
	private CourseDateForm NewForm;

	/// <summary>
	/// A new course with an empty title, no dates, zero capacity and deadline, no type and a fresh
	/// ID.
	/// </summary>
	public CourseForm(DateOnly date) : this(new(null, date, [], 0, 0, null), AggregateID<BC.Webshop.Course.Course>.Create())
	{
	}

	public CourseForm(CourseInfo entry, AggregateID<BC.Webshop.Course.Course> id) : base(entry, false, true)
	{
		Title = new EditField<string>(()=>Entry.Title, s=>s, ErroneousState.NoWhiteSpaceString);
		StartDate = Entry.StartDate;
		CourseType = new CourseTypeForm(() => Entry.CourseType);
		Capacity = new EditField<int>(() => Entry.Capacity, int.Parse, ErroneousState.NoLowerOrEqual0Number);
		DeadlineDays = new EditField<int>(() => Entry.DeadlineDays, int.Parse);
		CourseDays = Entry.DateTimes?.Select(s => new CourseDateForm(s)).ToList()??[];

		ID = id;
		NewForm = new CourseDateForm(new LocalDateTime(StartDate, new TimeOnly()));
		// Only the type subform is registered; the other fields belong to this form directly.
		RegisterForms([CourseType]);
	}

	public VNode? RenderCard(Action<CourseForm> setCurrentEdit)
	{
		var styles = SelectableCardChild & SectionWithoutMargin & WFull;
		Action onClick = () => setCurrentEdit(this);

		return Col(styles, onClick, Row(Styles.MultiTextRow, Text(Title.Value), Text($"{BC.Webshop.Translation.Capacity}: {Capacity.Value}")),
												CourseDays.Count > 1 ? Fragment(CourseDays.Select(f => Text(f.NewDateTime.Date.ToShortDateString() + " " + f.NewDateTime.Time.ToShortTimeString()))) 
													: Row(CourseDays.FirstOrDefault()?.NewDateTime.Time.ToShortTimeString()));
	}
	public VNode? Render(Action onSuccess)
	{
		// This is checked while rendering, so a changed blank row moves into the list on the next
		// render.
		if (NewForm.HasChanged)
		{
			CourseDays.Add(NewForm);
			NewForm = new CourseDateForm(new LocalDateTime(StartDate, default));
		}
		return Div(CourseStyles.CourseFormCard,
							Row(CourseType.Render(), Capacity.Render(BC.Webshop.Translation.Capacity, W5C), DeadlineDays.Render(BC.Webshop.Translation.Deadline, W5C)),
							Text($"{T.Start}: {StartDate:d}", P2 & TextLg),
							Title.Render(T.Title),
							Fragment(CourseDays.Select(s => s.Render(() => CourseDays.Remove(s)))),
							NewForm.Render(),
							Row(Components.DeletionConfirmationComponent.Use(r => new CloseCourse(ID, r), onSuccess: onSuccess),
									Button(T.Cancel, ButtonType.Delete, onSuccess),
									Button(T.Apply, ButtonType.Primary, () => Apply(onSuccess), HasChanged && !HasErrors)));
	}

	protected override CourseInfo GetCurrentEntry()
	{
		var dates = CourseDays.Select(s => s.NewDateTime).ToArray();

		// For example, a start date of the 5th with no rows gives one date: the 5th at 00:00.
		if (dates.Length == 0)
			dates = [new LocalDateTime(StartDate, default)];

		return new CourseInfo(Title.Value, StartDate, dates, Capacity.Value, DeadlineDays.Value, CourseType.Type.Value);

	}

	public ICommand Apply() => new OpenCourse(ID, GetCurrentEntry());

	/// <summary>
	/// Wraps the command so that the UI runs onSuccess once the command succeeds.
	/// </summary>
	public CommandAction Apply(Action onSuccess) => new CommandAction(Apply(), success: onSuccess);
}

public class CourseDateForm : Form<LocalDateTime>
{
	/// <summary>
	/// Combines the current date and time field values; the form's entry only gives their starting
	/// values.
	/// </summary>
	public LocalDateTime NewDateTime => new LocalDateTime(Date.Value, Time.Value);

	private readonly DateEditField Date;
	private readonly TimeEditField Time;

	public CourseDateForm(LocalDateTime dateTime) : base(dateTime)
	{
		Date = new DateEditField(() => Entry.Date);
		Time = new TimeEditField(() => Entry.Time);
	}

	public VNode Render(Action? removeItem = null)
	{
		// The remove button appears only when a callback is passed, so the blank new-date row has
		// none.
		return Row(ItemsBaseline, Date.Render(BC.Webshop.Translation.Date, W10C), Time.Render(BC.Webshop.Translation.Time, W10C),
							removeItem is null ? null : IconButton(IconButtonType.Remove, removeItem, MR2));
	}
}
