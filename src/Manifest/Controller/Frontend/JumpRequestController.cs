/*
 * Shows the signed-in user's jump requests and an inline form for creating or editing one. Render
 * lists the requests, adding the load code and projected start time once the load sheet projection
 * knows the request. The New request and Edit buttons put a RequestForm into CurrentEdit, and
 * RenderEdit draws that form until its close callback clears the field. RequestForm holds the
 * fields shared by the whole request (earliest start, aircraft, altitude, sport type and comment)
 * plus a list of per-jump subforms for sport or AFF jumps. Apply merges these into one
 * JumpRequestInfo and returns a RequestGroup command for a new request or a ChangeRequestedGroup
 * command for an existing one.
 */
namespace MainApp.Manifest.Controller.Frontend;

using ACL.ES;

using MainApp.Manifest.Controller.Backend.ManifestView;
using MainApp.Manifest.TranslationExtensions;

using ACL.Units;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Manifest;
using BC.Manifest.Aircraft;
using BC.Manifest.Config;
using BC.Manifest.Gear;
using BC.Manifest.JumpRequest;
using static BC.Manifest.JumpRequest.JumpRequestProjection;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Permit;
using Command = BC.Manifest.JumpRequest.Command;
using Jump = BC.Manifest.LoadSheet.IJump;
using Log = BC.Log;

internal class JumpRequestController
{
	/// <summary>
	/// The single form shown in the edit area, or null when none is open. Assigning a new form
	/// discards any unsaved edits in the previous one.
	/// </summary>
	private RequestForm? CurrentEdit = null;

	public VNode Render(AggregateID<User> userID)
	{
		// Only the requests that OfToday returns are listed. When there are none, the New request
		// button is shown alone, without the heading.
		var ownRequests = Projection<JumpRequestProjection>.Instance[userID].OfToday();
		// A default request ID marks the form as new, and Apply then creates fresh IDs instead of
		// changing an existing request.
		VNode newRequestButton = ACL.MUI.DOM.Button(InternationalString.T("New request", "Neue Anfrage"), ACL.MUI.DOM.ButtonType.Primary, () => CurrentEdit = new RequestForm(userID, default));

		return ACL.MUI.DOM.Div
		(
			ACL.MUI.DOM.Row
			(
				!ownRequests.Any() ? newRequestButton : ACL.MUI.DOM.Div
				(
					ACL.MUI.DOM.Row(Styles.ItemsBaseline,
						ACL.MUI.DOM.H2(InternationalString.T("Your open requests", "Deine offenen Anfragen")),
						newRequestButton),
					ACL.MUI.DOM.WrappingRow(ownRequests.Select(r => ACL.MUI.DOM.Div(Styles.P4, RenderRequest(userID, r))))
				)
			),
			ACL.MUI.DOM.Div(Styles.Shrink0 & Styles.P4, RenderEdit())
		);
	}

	private VNode RenderRequest(AggregateID<User> userID, JumpRequestEntry request)
	{
		// A non-null entry here means the request is already on a load.
		var manifested = Projection<LoadSheetProjection>.Instance[request.JumpRequestID];
		VNode header = ACL.MUI.DOM.Row
		(
			ACL.MUI.DOM.Text(InternationalString.T("Not manifested", "Nicht manifestiert")),
			ACL.MUI.DOM.Button(T.Edit, ACL.MUI.DOM.ButtonType.Primary, () => CurrentEdit = new RequestForm(userID, request.JumpRequestID))
		);
		// Once the request is manifested, the header with the Edit button is replaced by the load
		// code and start time, so a manifested request cannot be opened for editing from this
		// list.
		if (manifested is not null)
			header = ACL.MUI.DOM.Row(Styles.GapX2,
				ACL.MUI.DOM.Text(InternationalString.T("Load " + manifested.EffectiveCode, "Load " + manifested.EffectiveCode)),
				ACL.MUI.DOM.Text(manifested.ProjectedStartTime.ToShortTimeString()));

		return ACL.MUI.DOM.Div
		(
			header,
			ACL.MUI.DOM.Fragment(request.Request.Jumps.Select(RenderJump))
		);
	}

	/// <summary>
	/// A jump type without a case is logged through Log.Error, and whatever that call returns is
	/// used as the node.
	/// </summary>
	public static VNode RenderJump(IJump jump)
	{
		return jump switch
		{
			SportJumpInfo sport => RenderSportRequest(sport),
			AffJumpInfo aff => RenderAffRequest(aff),
			_ => Log.Error<VNode>(jump.GetType().FullName + " not implemented"),
		};
	}

	private VNode RenderEdit()
	{
		// The close callback sets CurrentEdit back to null, which also removes the form from the
		// next render.
		return CurrentEdit?.Render(() => CurrentEdit = null);
	}

	internal static VNode RenderSportRequest(SportJumpInfo sport)
	{
		// Every jumper of the sport jump gets its own row with an icon and the person's name.
		var jumpers = LoadSheetEntry.GetJumpersOfJump(sport, default);
		return ACL.MUI.DOM.Col(jumpers.Select(j =>
		{
			// A jumper without a person is looked up under the default ID.
			var person = Projection<PersonProjection>.Instance[j.Person?.PersonID ?? default];
			VNode personNode = ManifestController.RenderPerson(person);
			// When ManifestController reports a highlight colour for the jumper, the name gets
			// that background colour.
			if (ManifestController.TryGetJumpRequestHighlightColor(j, out var color))
				personNode.WithCustomStyle("background-color: " + color + "; border-radius: 0.3rem;");
			return ACL.MUI.DOM.Row(
				ManifestController.RenderJumperIcon(JumperType.Sport, sport.I(), null, null, false, false, false, false),
				personNode);
		}));
	}

	/// <summary>
	/// Instructors are listed before students, each with the icon for their role.
	/// </summary>
	internal static VNode RenderAffRequest(AffJumpInfo aff)
	{
		return ACL.MUI.DOM.Fragment(
			ACL.MUI.DOM.Fragment(aff.InstructorInfo.Instructors.Select(i => RenderJumper(i.PersonID, JumperType.AffInstructor))),
			ACL.MUI.DOM.Fragment(aff.StudentInfo.Students.Select(s => RenderJumper(s.PersonID, JumperType.AffStudent)))
		);
	}

	internal static VNode RenderJumper(AggregateID<BC.Person.Person> personID, JumperType type) => ACL.MUI.DOM.Row(
		ManifestController.RenderJumperIcon(type, null, null, null, false, false, false, false),
		ManifestController.RenderPerson(Projection<PersonProjection>.Instance[personID]));

	/// <summary>
	/// Edits one request, new or existing. The subforms in Jumps supply the individual jumps, and
	/// this form applies its shared altitude and sport type to each of them when saving.
	/// </summary>
	private class RequestForm : ACL.MUI.Form.Form
	{
		private readonly AggregateID<User> UserID;
		private readonly AggregateID<JumpRequest> JumpRequestID;

		/// <summary>
		/// Being static readonly, the config is read once, when the class is first used. Later
		/// config changes are not seen by forms opened afterwards.
		/// </summary>
		private static readonly ManifestConfigInfo Config = Projection<ConfigProjection>.Instance.ManifestConfig;
		private readonly ACL.MUI.Form.EditField<string> Comment;
		private readonly ACL.MUI.Form.AltitudeEditField Altitude;
		private readonly ACL.MUI.Form.EditField<SportjumperType> SportJumpType;
		private readonly ACL.MUI.Form.FormList<BaseRequestForm> Jumps;
		private readonly ACL.MUI.Form.TimeSpanEditField EarliestStartOffset;
		private readonly ACL.MUI.Form.EditField<AggregateID<Aircraft>> RequestedAircraft;
		private string? Error = null;

		public RequestForm(AggregateID<User> userID, AggregateID<JumpRequest> requestID) : base(false)
		{
			UserID = userID;
			JumpRequestID = requestID;
			// When no entry is found, as with a new request, every field falls back to a config
			// value or to default.
			var entry = Projection<JumpRequestProjection>.Instance[requestID];
			// Altitude and sport type are seeded only from the first sport jump, but Apply writes
			// the shared values into every jump, AFF jumps included.
			var firstJump = entry?.Request.Jumps.OfType<SportJumpInfo>().FirstOrDefault();
			Comment = new ACL.MUI.Form.EditField<string>(() => entry?.Request.Comment, s => s);
			Altitude = new ACL.MUI.Form.AltitudeEditField(() => firstJump?.JumpAltitude ?? Config.DefaultAltitude, Config.DefaultAltitudeUnit);
			SportJumpType = new ACL.MUI.Form.EditField<SportjumperType>(() => firstJump?.Type ?? Config.GetEnabledSportjumperTypes().FirstOrDefault());
			// Transform yields null for unsupported jump types, and WhereNotNull drops them, so
			// Apply sends only the jumps that have a subform.
			Jumps = new ACL.MUI.Form.FormList<BaseRequestForm>(() => entry?.Request.Jumps.Select(Transform).WhereNotNull());
			EarliestStartOffset = new ACL.MUI.Form.TimeSpanEditField(() => entry?.Request.EarliestTakeOffOffset ?? default);
			RequestedAircraft = new ACL.MUI.Form.EditField<AggregateID<Aircraft>>(() => entry?.Request.RequestedAircraft ?? default);
			RegisterForms(Jumps);
		}

		private BaseRequestForm? Transform(IJump jump)
		{
			return jump switch
			{
				SportJumpInfo sport => new SportRequestForm(sport),
				AffJumpInfo aff => new AffRequestForm(aff),
				_ => Log.Error<BaseRequestForm?>(jump.GetType().FullName + " not implemented"),
			};
		}

		public VNode Render(Action close)
		{
			// Both flags stay false unless the user's person exists, is enabled and has a permit
			// record. The flags decide which Add buttons appear and whether the no-permits warning
			// is shown.
			var mayRequestSportJumps = false;
			var hasAFF = false;
			var person = Projection<PersonProjection>.Instance[UserID];
			if (person is not null && person.IsEnabled)
			{
				var permits = Projection<PermitProjection>.Instance[person?.PersonID ?? default];
				if (permits is not null) // Don't explode for users without person
				{
					mayRequestSportJumps = permits.HasPermit(PermitType.ManifestOwnRequest);
					hasAFF = permits.HasPermit(PermitType.JumpAff);
				}
			}

			// The aircraft choice is offered only when more than one aircraft is on today's load
			// sheet. The None box resets the choice to default, which means no specific aircraft.
			var aircraftIDs = Projection<LoadSheetProjection>.Instance.GetAircraftForDay(Time.Today).ToArray();

			// The sport type picker hides disabled types and always hides AFF, because AFF jumps
			// are added through their own subform. The Apply button's CommandAction stores the
			// failure message in Error, which is shown in red together with the form's Errors.
			return ACL.MUI.DOM.Div(
				ACL.MUI.DOM.Row(
					RenderEarliestStart(0),
					RenderEarliestStart(20),
					RenderEarliestStart(40),
					RenderEarliestStart(60),
					EarliestStartOffset.RenderFormattedTimeSpan(Tr.OffsetToTakeOff, null, default, default, ACL.MUI.DOM.TimeDisplayModes.RelativeDaysHoursMinutes)
				),
				aircraftIDs.Length <= 1 ? null : ACL.MUI.DOM.Row(
					ACL.MUI.DOM.CheckBox(Tr.None, () => RequestedAircraft.Value == default, (_) => RequestedAircraft.Value = default),
					ACL.MUI.DOM.Fragment(aircraftIDs.Select(id => ACL.MUI.DOM.CheckBox(Projection<AircraftProjection>.Instance[id]?.GetDisplayString(), () => RequestedAircraft.Value == id, (_) => RequestedAircraft.Value = id)))
				),
				Altitude.Render(ACL.MUI.T.JumpAltitude),
				ACL.MUI.DOM.EnumPicker(SportJumpType, t => t.T(), Config.DisabledSportTypes.EmptyIfNull().Append(SportjumperType.AFF), ACL.MUI.Components.PopperComponent.Placement.Bottom),
				ACL.MUI.DOM.Fragment(Jumps.Select(f => f.Render())),
				!mayRequestSportJumps ? null : ACL.MUI.DOM.Button(
					InternationalString.T("Add 1 more skydiver", "Einen weiteren Springer hinzufügen"),
					ACL.MUI.DOM.ButtonType.Primary,
					() => Jumps.Add(new SportRequestForm(null))),
				!hasAFF ? null : ACL.MUI.DOM.Button(
					InternationalString.T($"Add {Tr.Aff} jump", $"{Tr.Aff}sprung hinzufügen"),
					ACL.MUI.DOM.ButtonType.Primary,
					() => Jumps.Add(new AffRequestForm(null))),
				Comment.RenderTextArea(Tr.Comment),
				(mayRequestSportJumps || hasAFF) ? null : ACL.MUI.DOM.DangerText(InternationalString.T("No permits for person", "Person hat Keine Erlaubnisse")),
				ACL.MUI.DOM.Div(BasicStyles.Section,
					ACL.MUI.DOM.Row(
						ACL.MUI.DOM.Button(T.Apply, ACL.MUI.DOM.ButtonType.Primary, () => new CommandAction(Apply(), e => Error = e.Message, close)),
						ACL.MUI.DOM.Button(T.Cancel, ACL.MUI.DOM.ButtonType.Secondary, close)
					),
					ACL.MUI.DOM.Row(Errors.Append(Error).Select(e => ACL.MUI.DOM.Text(e).WithCustomStyle("color: red;")))
				)
			);

			// For example, RenderEarliestStart(20) sets the offset to 20 minutes. Its last
			// argument is false while the offset already equals 20 minutes.
			VNode RenderEarliestStart(int minutes) => ACL.MUI.DOM.Button($"{minutes} min", ACL.MUI.DOM.ButtonType.Primary, () => EarliestStartOffset.Value = TimeSpan.FromMinutes(minutes), EarliestStartOffset.Value != TimeSpan.FromMinutes(minutes));
		}

		/// <summary>
		/// Returns null when the form has errors, so no command is produced. Error is cleared first
		/// so that a stale failure message disappears.
		/// </summary>
		private ACL.ES.ICommand Apply()
		{
			Error = null;
			if (HasErrors) return null;

			// Every subform receives the same altitude and sport type from the shared fields.
			var jumps = Jumps.Select(j => j.GetJump(Altitude.Value, SportJumpType.Value)).ToArray();
			var info = new JumpRequestInfo(jumps, EarliestStartOffset.Value, RequestedAircraft.Value, Comment.Value);

			// A new request gets freshly created request and group IDs. An existing request is
			// changed under its own ID.
			if (JumpRequestID == default) return new Command.RequestGroup(AggregateID<JumpRequest>.Create(), AggregateID<JumpGroup>.Create(), info);
			else return new Command.ChangeRequestedGroup(JumpRequestID, info);
		}
	}

	/// <summary>
	/// Common base for one jump inside a request. It supplies the person search and result
	/// rendering used by both jump kinds.
	/// </summary>
	private abstract class BaseRequestForm : ACL.MUI.Form.Form
	{
		public abstract VNode Render();
		public AggregateID<IJump> JumpID { get; }
		public abstract IJump? GetJump(Altitude altitude, SportjumperType sportjumperType);

		protected BaseRequestForm(Jump? jump) : base(false)
		{
			// An edited jump keeps its existing ID, and a newly added jump gets a new one, so the
			// ID stays stable across re-renders of the form.
			JumpID = jump?.JumpID ?? AggregateID<IJump>.Create();
		}

		protected VNode RenderPersonResult(PersonProjection.PersonEntry? person)
		{
			// A missing person is rendered as the literal text "null".
			if (person is null) return ACL.MUI.DOM.Div(ACL.MUI.DOM.Text("null"));
			return ACL.MUI.DOM.Div(ACL.MUI.DOM.Text(person.FirstNameLastName));
		}

		protected VNode RenderPersonSearch(string label, Action<PersonProjection.PersonEntry>? selectPerson, PermitType permitType)
		{
			return ACL.MUI.Components.Search.DropdownSearchComponent<PersonProjection.PersonEntry>.Use(label, query => Search(query, permitType), RenderPersonResult, selectPerson ?? (_ => { }), ACL.MUI.Components.PopperComponent.Placement.Bottom);
		}

		private IEnumerable<PersonProjection.PersonEntry> Search(string query, PermitType permit)
		{
			var found = Enumerable.Empty<PersonProjection.PersonEntry>();
			// The search runs only for queries longer than two characters: "ab" returns nothing,
			// while "abc" searches. IntersectBy then keeps only the people who hold the given
			// permit, in search-result order.
			if (!string.IsNullOrWhiteSpace(query) && query.Length > 2)
				found = Projection<PersonProjection>.Instance.Search(query)
					.IntersectBy(Projection<PermitProjection>.Instance.GetPermittedPersons(permit).Select(p => p.PersonID), p => p.PersonID);
			return found;
		}
	}

	/// <summary>
	/// One sport jumper. Until a person is chosen the form shows a search, and afterwards it shows
	/// the name.
	/// </summary>
	private class SportRequestForm : BaseRequestForm
	{
		private readonly ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>> Jumper;

		public SportRequestForm(SportJumpInfo? info) : base(info)
		{
			Jumper = new ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>(() => info?.Jumper.PersonID ?? default);
		}

		public override VNode Render()
		{
			// The search is limited to people holding ManifestOwnRequest. The [X] resets the
			// jumper to default, which brings the search back.
			if (Jumper.Value == default) return RenderPersonSearch(InternationalString.T("Skydiver", "Fallschirmspringer"), p => Jumper.Value = p.PersonID, PermitType.ManifestOwnRequest);
			else return ACL.MUI.DOM.Row(
				RenderPersonResult(Projection<PersonProjection>.Instance[Jumper.Value]),
				ACL.UI.React.DOM.Text("[X]", () => Jumper.Value = default)
			);
		}

		/// <summary>
		/// Rental gear is looked up at save time for the chosen jumper, with no discount and no
		/// ride down. The altitude and sport type come from the parent form.
		/// </summary>
		public override IJump GetJump(Altitude altitude, SportjumperType sportjumperType)
		{
			return new SportJumpInfo(JumpID,
					new JumperInfo(Jumper.Value, Projection<GearProjection>.Instance.GetRental(Jumper.Value), JumpRideDownType.None),
					altitude,
					SportjumperDiscountType.None,
					sportjumperType,
					null,
					default,
					null
				);
		}
	}

	/// <summary>
	/// One AFF jump, made up of a level definition plus lists of instructors and students.
	/// </summary>
	private class AffRequestForm : BaseRequestForm
	{
		private readonly ACL.MUI.Form.EditField<AffDefinition> AffDefinition;
		private readonly ACL.MUI.Form.EditFieldList<ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>> Instructors;
		private readonly ACL.MUI.Form.EditFieldList<ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>> Students;

		public AffRequestForm(AffJumpInfo? info) : base(info)
		{
			// A missing definition marks the field erroneous with the select-a-level message.
			AffDefinition = new ACL.MUI.Form.EditField<AffDefinition>(() => info?.GetDefinition(), null, a => a == null ? new(true, Tr.SelectAnAffLevel) : ACL.MUI.Form.ErroneousState.False);
			Instructors = new ACL.MUI.Form.EditFieldList<ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>>(() =>
				info?.InstructorInfo.Instructors.Select(i => new ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>(() => i.PersonID)).ToList() ?? new()
			);
			Students = new ACL.MUI.Form.EditFieldList<ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>>(() =>
				info?.StudentInfo.Students.Select(s => new ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>(() => s.PersonID)).ToList() ?? new()
			);
			RegisterForms(Instructors, Students);
		}

		/// <summary>
		/// Instructor search is limited to the AFFInstructor permit and student search to JumpAff.
		/// Each pick appends a field holding the person's ID.
		/// </summary>
		public override VNode Render()
		{
			return ACL.MUI.DOM.Col(
				ACL.MUI.Components.DropdownPickerComponent<AffDefinition>.Use(AffDefinition.Value?.FullName ?? Tr.SelectAnAffLevel,
					Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions, a => ACL.MUI.DOM.Text(a.FullName), a => AffDefinition.Value = a),
				RenderPersons(Tr.AffInstructor, Instructors, p => Instructors.Add(new(() => p.PersonID)), PermitType.AFFInstructor),
				RenderPersons(Tr.AffStudent, Students, p => Students.Add(new(() => p.PersonID)), PermitType.JumpAff));

			// Lists the chosen people, each with an [X] that removes their field from the list,
			// followed by the search for adding another person.
			VNode RenderPersons(string label, ACL.MUI.Form.EditFieldList<ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>>> persons, Action<PersonProjection.PersonEntry> add, PermitType permit) => ACL.MUI.DOM.Fragment(
				ACL.MUI.DOM.Fragment(persons.Select(f => ACL.MUI.DOM.Row(RenderPersonResult(Projection<PersonProjection>.Instance[f.Value]), ACL.UI.React.DOM.Text("[X]", () => persons.Remove(f))))),
				RenderPersonSearch(label, add, permit));
		}

		/// <summary>
		/// The sport type argument is not used here. Students get their rental gear looked up at
		/// save time, and instructors are passed as staff with default second and false third
		/// values.
		/// </summary>
		public override IJump? GetJump(Altitude altitude, SportjumperType sportjumperType)
		{
			return AffJumpInfo.FromDefinition(
				JumpID, altitude, AffDefinition.Value,
				Instructors.Select(f => new StaffMemberInfo(f.Value, default, false)),
				Students.Select(f => new JumperInfo(f.Value, Projection<GearProjection>.Instance.GetRental(f.Value), JumpRideDownType.None))
			);
		}
	}
}
