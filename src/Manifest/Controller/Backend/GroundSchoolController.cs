/*
 * Renders the backend panel for today's ground-school classes and keeps the editors that are open
 * for them. Each class that the projection lists for today appears as a read-only card, unless an
 * entry in Forms has its ID; then it appears as an editable ClassForm instead. Buttons for a new
 * class, an edit, or a failed finish add a form to Forms. Cancel removes it, and so does a
 * successful apply. Instructor selection is a static helper that lists the people holding a given
 * permit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ContextComponents.UserManagement.BC;
using BC;
using BC.Manifest.Config;
using BC.Manifest.GroundSchoolClass;
using BC.Manifest.GroundSchoolClass.Command;
using BC.Manifest.Person;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.Permit;
using BC.Person;
using BC.Webshop;
using MainApp.Components;
using MainApp.Webshop.Controller.Backend.Planning.Course;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Sys;

namespace MainApp.Manifest.Controller.Backend {
	class GroundSchoolController {
		/// <summary>
		/// Editors that are open, matched to classes by ID. Only the first matching entry is
		/// rendered for a class, and the card stays hidden while any match exists.
		/// </summary>
		private readonly List<ClassForm> Forms = new();

		internal static string GetPersonName(AggregateID<Person> id) => Projection<PersonProjection>.Instance[id]?.NickLastNameOrganization;

		public UI.React.VNode RenderHeader() => DOM.Button(
			Tr.NewClass,
			ButtonType.Primary,
			() => {
				// The form is added before the open command runs, so it shows only once the
				// projection lists the new class for today.
				var id       = AggregateID<GroundSchoolClass>.Create();
				var newClass = new ClassForm(id, null);
				Forms.Add(newClass);
				
				return new MUI.CommandAction(new OpenGroundSchoolClass(id, ACL.Sys.Time.Today));
			}
		);

		public UI.React.VNode Render() => DOM.Div(
			NUI.Styles.ML2,
			Projection<GroundSchoolClassProjection>.Instance
				.GetClassesForDay(ACL.Sys.Time.Today)
				.Select(c => RenderForm(Forms.FirstOrDefault(f => f.ID == c.GroundSchoolClassID)) ?? RenderClass(c))
		);

		/// <summary>
		/// Returns null when no instructor is chosen (default ID) or when an account exists with
		/// that instructor as owner; otherwise it returns a warning.
		/// </summary>
		static UI.React.VNode ShowAccountWarning(AggregateID<Person> instructorID) {
			return instructorID == default || Projection<BC.Billing.Account.AccountProjection>.Instance[new BC.Person.PersonAccountOwner(instructorID)] != null
				? null
				: DOM.AttentionText(Tr.NoAccountExists);
		}

		/// <summary>
		/// Classes from today show the local time, for example 14:30; older ones show only the
		/// date.
		/// </summary>
		static UI.React.VNode RenderTimeOrDate( DateTimeOffset timestamp ) {
			var local = timestamp.ToTimeZoneLocal();
			var time = local.Date == ACL.Sys.Time.Today ? local.Time.ToShortTimeString() : local.Date.ToShortDateString();
			return DOM.Text(time, NUI.Styles.TextSm & NUI.Styles.Absolute & NUI.Styles.Top0 & NUI.Styles.Right0);
		}

		/// <summary>
		/// A finished class still shows its details, but it has no delete, edit or finish controls.
		/// </summary>
		UI.React.VNode RenderClass(GroundSchoolClassEntry @class) {
			var cardStyle = MUI.BasicStyles.CardChild & NUI.Styles.WFull & NUI.Styles.MaxWLg & NUI.Styles.P4 & NUI.Styles.Relative;
			
			return DOM.Div(
				cardStyle,
				RenderTimeOrDate( @class.CreatedOrFinished ),
				@class.Info.CourseType == null ? null : DOM.Text(@class.Info.CourseType.FullName, NUI.Styles.TextSm & NUI.Styles.Absolute & NUI.Styles.Top0 & NUI.Styles.Left0),
				DOM.Text($"{Tr.Instructor}: {GetPersonName(@class.Info.Instructor)}", NUI.Styles.TextXl & NUI.Styles.FontBold),
				ShowAccountWarning(@class.Info.Instructor),
				DOM.Div(
					NUI.Styles.MT4,
					@class.Info.Students.Select((id, index) => DOM.Row(
						DOM.Text((index + 1).ToString(), NUI.Styles.W8 & NUI.Styles.PR2 & NUI.Styles.TextRight),
						DOM.Text(GetPersonName(id))
					))
				),
				@class.IsFinished ? null : DOM.Div(
					NUI.Styles.MT4,
					MUI.Components.DeletionConfirmationComponent.Use(
						reason => new RemoveGroundSchoolClass(@class.GroundSchoolClassID, reason)
					),
					DOM.Button(
						Tr.Edit,
						ButtonType.Secondary,
						() => Forms.Add(new ClassForm(@class.GroundSchoolClassID, @class.Info))
					),
					DOM.Button(
						Tr.Finish,
						ButtonType.Danger,
						() => new MUI.CommandAction(
							new FinishGroundSchoolClass(@class.GroundSchoolClassID),
							e => {
								// If finishing fails, the class reopens as a form showing the
								// error message, so its info can be corrected and applied.
								var newForm = new ClassForm(@class.GroundSchoolClassID, @class.Info);
								newForm.Error = e.Message;
								Forms.Add(newForm);
							}
						)
					)
				)
			);
		}

		/// <summary>
		/// Cancel drops the form without sending anything. Apply sends the form's current info. A
		/// failure keeps the form open with its error, and success removes it.
		/// </summary>
		UI.React.VNode RenderForm(ClassForm form) => form is null ? null : (
			DOM.Div(
				MUI.BasicStyles.CardChild & NUI.Styles.WFull & NUI.Styles.MaxWLg & NUI.Styles.P4,
				form.Render(),
				DOM.WrappingRow(
					NUI.Styles.MT4 & NUI.Styles.ItemsBaseline,
					DOM.Button(Translation.Cancel, ButtonType.Light, () => Forms.Remove(form)),
					DOM.Button(
						Translation.Apply,
						ButtonType.Primary,
						() => new MUI.CommandAction(
							new SetGroundSchoolClassInfo(form.ID, form.GetInfo()),
							e => form.Error = e.Message,
							() => Forms.Remove(form)
						)
					),
					UI.React.DOM.Text(form.Error, MUI.BasicStyles.DangerText & NUI.Styles.ML2)
				)
			)
		);

		/// <summary>
		/// Edits one class. Each field starts from the given info, or from null or default values
		/// when info is null, as for a new class.
		/// </summary>
		sealed class ClassForm : MUI.Form.Form {
			public   AggregateID<GroundSchoolClass>                                 ID { get; }
			readonly CourseTypeForm                                                 CourseType;
			readonly EditField<AggregateID<Person>>                                 Instructor;
			readonly EditFieldList<EditField<AggregateID<Person>>>                  Students;
			public   string                                                         Error { get; set; }

			public ClassForm(AggregateID<GroundSchoolClass> id, GroundSchoolClassInfo info)
				: base(false) {
				ID         = id;
				CourseType = new(                                      () => info?.CourseType);
				Instructor = new(                                      () => info?.Instructor ?? default);
				Students   = new(                                      () => info?.Students.Select(                                      id => new MUI.Form.EditField<ACL.ES.AggregateID<Person>>(() => id)));

				// Only the course-type sub-form is registered here; the instructor and student
				// fields are held directly.
				RegisterForms(CourseType);
			}

			public UI.React.VNode Render() => DOM.Div(
				DOM.Row(
					CourseType.Render(),
					DOM.Div(
						RenderInstructorSelection(Tr.Instructor, Instructor, PermitType.CourseInstructor, NUI.Styles.W72),
						ShowAccountWarning(Instructor.Value)
					)
				),
				DOM.Div(
					NUI.Styles.MT4,
					DOM.Row(
						NUI.Styles.ItemsBaseline,
						DOM.Text($"{Tr.Students} ({Students.Count})", BackendStyles.IdSelectionCaption),
						DOM.IconButton(IconButtonType.Add, () => Students.Add(new MUI.Form.EditField<ACL.ES.AggregateID<Person>>(() => default)))
					),
					DOM.Fragment(
						Students.Select(RenderStudent)
					)
				)
			);

			/// <summary>
			/// An empty slot (default ID) shows a person search, and picking a result fills the
			/// slot. A filled slot shows the name, a payment indicator and controls to edit or
			/// remove.
			/// </summary>
			UI.React.VNode RenderStudent(EditField<AggregateID<Person>> student) {
				if(student.Value == default)
					return DOM.Row(
						MUI.BasicStyles.CardSubChild,
						MUI.Components.Search.DropdownSearchComponent<PersonProjection.PersonEntry>.Use(
							Tr.SelectPerson,
							q => Projection<PersonProjection>.Instance.Search(q),
							p => DOM.Row(
								Styles.MultiTextRow,
								DOM.Text(p.FirstNameOrNick),
								DOM.Text(p.LastNameForNick),
								DOM.Text(p.Info.Organization)
							),
							p => student.Value = p.PersonID
						),
						RenderRemoveItemButton(student)
					);

				var person = Projection<PersonProjection>.Instance[student.Value];

				return DOM.Row(
					MUI.BasicStyles.CardSubChild & NUI.Styles.ItemsBaseline,
					DOM.Text(person?.NickLastNameOrganization, MUI.BasicStyles.W20C),
					IsPaid(student.Value)
						? MUI.DOM.Icon("fas fa-dollar-sign", NUI.Styles.TextGreen400, null, true)
						: MUI.DOM.IconButton("fas fa-cash-register", () => GoToCheckout(student.Value), NUI.Styles.TextRed400),
					DOM.IconButton(IconButtonType.Edit, () => student.Value = default),
					RenderRemoveItemButton(student)
				);
			}

			/// <summary>
			/// Unpaid when no course type is chosen or the student has no course entry in the
			/// ticket projection.
			/// </summary>
			bool IsPaid(AggregateID<Person> student) {
				if(!(CourseType.Type.Value is { } ct)) return false;
				var tp = Projection<TicketProjection>.Instance.GetPersonCourseEntry(student);
				if(!(tp is { } p)) return false;
				// A participation entry for this class decides the result through its own IsPaid.
				// Without one, the student counts as paid if any available ticket matches a
				// CourseTicketInfo built from the student and the course type's full name.
				return p.ServiceUsages.OfType<TicketProjection.GroundSchoolParticipationEntry>().FirstOrDefault(g => g.GroundSchoolClassID == ID) is {IsPaid: var paid} ? paid :
					p.AvailableTickets.Any(t => t.Info == new CourseTicketInfo(student, ct.FullName));
			}

			UI.React.VNode RenderRemoveItemButton(EditField<AggregateID<Person>> student) {
				return DOM.IconButton(IconButtonType.Remove, () => Students.Remove(student));
			}

			void GoToCheckout(AggregateID<Person> person) => Session.Instance.BackendController.GoToCheckout(person);

			/// <summary>
			/// Student slots are read in list order, and empty ones are passed as default IDs.
			/// </summary>
			public GroundSchoolClassInfo GetInfo() => new (
				CourseType.Type.Value,
				Instructor.Value,
				Students.Select(f => f.Value).ToArray()
			);
		}

		public static UI.React.VNode RenderInstructorSelection(string label,
		                                                       EditField<AggregateID<Person>>
			                                                       field,
		                                                       PermitType permit,
		                                                       UI.React.Style style = null,
		                                                       Func<PersonProjection.PersonEntry, UI.React.VNode>
			                                                       customResultRender = null,
		                                                       Func<PermitProjection.PermitEntry, bool>
			                                                       additionalPermitCheck = null) {
			// Holders of the permit are narrowed by the optional extra check and mapped to person
			// entries; those without an entry are dropped, and the rest are sorted by
			// NickLastName.
			var instructors = Projection<PermitProjection>.Instance.GetPermittedPersons(permit)
				.ConditionalWhere(additionalPermitCheck != null, additionalPermitCheck)
				.Select(e => Projection<PersonProjection>.Instance[e.PersonID])
				.WhereNotNull()
				.OrderBy(e => e.NickLastName);

			return DropdownSearchComponent<PersonProjection.PersonEntry>.Use( label,
				instructors,
				e => field.Value = e?.PersonID ?? default,
				() => {
					// The closed dropdown shows the selected person's name in bold, or nothing
					// when the ID has no person entry.
					var e = Projection<PersonProjection>.Instance[field.Value];
					return e != null ? DOM.Text(e.NickLastName, NUI.Styles.FontBold) : null;
				},
				e => DOM.Div( Styles.DropdownSearchResult, customResultRender != null ? customResultRender(e) : DOM.Text( e.NickLastName ) ),
				style: style );
		}
	}
}
