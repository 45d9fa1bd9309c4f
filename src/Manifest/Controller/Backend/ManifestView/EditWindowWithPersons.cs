/*
 * Provides the shared person-picking behaviour for manifest edit windows whose subclasses render
 * their own content. Each person slot is a PersonSelectionForm; while its PersonID holds the
 * default ID, RenderPersonField shows a search input, and otherwise it shows a card for the chosen
 * person. Focusing an input installs a new PersonSearchRenderer into the inherited
 * SearchResultsRenderer and records the form in ActiveEditField. The renderer filters people by
 * permit and by attendance on Date, orders them by rotation, and its click callback writes the
 * chosen ID back into the focused form. The selection forms reset their extra fields when their
 * person is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MainApp.Manifest.Controller.Backend.PersonView;
using MainApp.Manifest.TranslationExtensions;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using BC;
using BC.Manifest;
using BC.Manifest.Work;
using BC.Manifest.Person;
using BC.Manifest.Work.Command;
using BC.Manifest.Gear;
using ACL.ES;
using ACL.UI.React;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;

namespace MainApp.Manifest.Controller.Backend.ManifestView
{
	/// <summary>
	/// Subclasses supply the edit content and the people already chosen, and build one
	/// PersonSelectionForm per slot.
	/// </summary>
	internal abstract class EditWindowWithPersons : EditWindow
	{
		/// <summary>
		/// The day being edited. Attendance lookups, the work projection, payments and the permit
		/// currency check all read it.
		/// </summary>
		protected readonly DateOnly Date;
		protected readonly PersonController PersonController;

		/// <summary>
		/// Holds the form whose input has focus, compared by reference. Only that field echoes the
		/// current search text.
		/// </summary>
		private object? ActiveEditField;

		protected abstract VNode RenderEditContent();

		/// <summary>
		/// People already chosen in this window. Together with GetPersonsInSameLoad they get the
		/// double warning icon in search results.
		/// </summary>
		protected abstract IEnumerable<AggregateID<BC.Person.Person>> GetPersons();

		protected EditWindowWithPersons(DateOnly date)
		{
			Date = date;
			PersonController = new();
		}

		/// <summary>
		/// The person modal is mounted next to the subclass content. The open buttons on fields and
		/// search cards all use this same PersonController, so they depend on it.
		/// </summary>
		protected sealed override VNode RenderContent()
		{
			return DOM.Div(
				RenderEditContent(),
				PersonController.RenderOnlyModal()
			);
		}

		/// <summary>
		/// Defaults to none. People returned here get a single attention icon in search results.
		/// </summary>
		protected virtual IEnumerable<AggregateID<BC.Person.Person>> GetSurroundingPersons() => Enumerable.Empty<AggregateID<BC.Person.Person>>();

		protected virtual IEnumerable<AggregateID<BC.Person.Person>> GetPersonsInSameLoad() => Enumerable.Empty<AggregateID<BC.Person.Person>>();

		protected VNode RenderPersonField(PersonSelectionForm field, string label, BC.Permit.PermitType permitType = BC.Permit.PermitType.None, IPermitChecker? permitChecker = null, Func<BC.Permit.PermitProjection.PermitEntry, VNode>? permitLine = null)
		{
			// A default ID means the slot is empty, so an input is shown instead of a card. Keying
			// by the form instance keeps each field's node distinct.
			if (field.PersonID.Value == default)
				return DOM.InputField(label, GetSearch(), OnChangeSearch).WithNotify().WithOnFocusIn(OnFocusIn).WithOnFocusOut(OnFocusOut).WithKey(field);

			// The lookup may return null, which is why the rendering below uses null-conditional
			// access.
			var person = Projection<PersonProjection>.Instance[field.PersonID.Value];

			return DOM.Div(ManifestStyles.PersonFieldContainer,
				DOM.Row(BasicStyles.AlignItemsCenter,
					DOM.H4(label, ManifestStyles.PersonFieldLabel),
					DOM.Text(person?.NickLastName, ManifestStyles.PersonText),
					PersonController.RenderOnlyModalOpenButton(person).WithStyle(ManifestStyles.PersonFieldEditIcon),
					DOM.Icon("fas fa-times", null, ManifestStyles.PersonFieldDeleteIcon).WithOnClick(() => field.PersonID.Value = default)),
				DOM.Text(person?.FlagInfo?.Reason, BasicStyles.DangerText),
				(field is StaffMemberSelectionForm staff) ? staff.IsRequest.Render(Tr.IsRequest) : null,
				(field is JumperSelectionForm jumper) ? DOM.Row(BasicStyles.AlignItemsBaseline,
					DOM.Text(Tr.RideDown),
					DOM.EnumPicker(jumper.RideDownType, r => r.T(), placement: PopperComponent.Placement.Bottom)
				) : null)
				.WithKey(field);

			// Unfocused fields show no query, so text typed in one field doesn't appear in the
			// others.
			string? GetSearch() => ActiveEditField == field ? SearchResultsRenderer?.SearchQuery : null;
			bool OnFocusIn()
			{
				ActiveEditField = field;
				// A fresh renderer on each focus starts with no query and the checkbox off, and it
				// uses this field's permit arguments. Its callback writes into this field only.
				SearchResultsRenderer = new PersonSearchRenderer(this, p => field.PersonID.Value = p.PersonID, permitType, permitChecker, permitLine);
				return true;
			}
			bool OnFocusOut()
			{
				// Clicking the show-not-present checkbox doesn't reach here, because that
				// component cancels mousedown and so the input keeps focus.
				ActiveEditField = null;
				SearchResultsRenderer = null;
				return true;
			}
			void OnChangeSearch(string text)
			{
				// Text typed with no person search renderer installed is dropped.
				if (SearchResultsRenderer is PersonSearchRenderer r)
					r.SearchQuery = text;
			}
		}

		public class PersonSelectionForm : Form
		{
			public PersonSelectionForm(AggregateID<BC.Person.Person> personID) : base(false) => PersonID = new (() => personID);

			public EditField<AggregateID<BC.Person.Person>> PersonID { get; }
		}

		public class JumperSelectionForm : PersonSelectionForm
		{
			public EditField<JumpRideDownType> RideDownType { get; }

			public JumperSelectionForm(JumperInfo jumperInfo) : base(jumperInfo.PersonID)
			{
				RideDownType = new(() => jumperInfo.RideDownType);

				// When the person is cleared, the ride-down choice falls back to None so it isn't
				// carried over to the next person picked.
				PersonID.ValueChanged += (sender, e) =>
				{
					if (e.NewValue != default) return;

					RideDownType.Value = JumpRideDownType.None;
				};
			}

			/// <summary>
			/// The rental is looked up for the current person each time GetInfo is called, not when
			/// the form is built.
			/// </summary>
			public JumperInfo GetInfo() => new JumperInfo(PersonID.Value, Projection<GearProjection>.Instance.GetRental(PersonID.Value), RideDownType.Value);
		}

		public class StaffMemberSelectionForm : PersonSelectionForm
		{
			public BoolEditField IsRequest { get; }

			public StaffMemberSelectionForm(StaffMemberInfo staffMemberInfo) : base(staffMemberInfo.PersonID)
			{
				IsRequest = new (() => staffMemberInfo.IsRequested);

				PersonID.ValueChanged += (sender, e) =>
				{
					if (e.NewValue != default) return;

					// Mirrors the jumper form: an emptied slot loses its requested flag.
					IsRequest.Value = false;
				};
			}

			public StaffMemberInfo GetInfo() => new StaffMemberInfo(PersonID.Value, default, IsRequest.Value);
		}

		/// <summary>
		/// A checkbox whose state lives in the component node, so it survives re-renders under the
		/// same key.
		/// </summary>
		private class NoFocusCheckboxComponent
		{
			bool? Value;
			bool IsInitialized;

			public static VNode Use(string label, bool @default, Action<bool> onChange, object? key = null) => new ComponentNode<NoFocusCheckboxComponent>(
				state =>
				{
					// The default only seeds the first render. After that the toggled value is
					// kept even if the caller passes a different default.
					state.Value ??= @default;

					return DOM.Div(
						DOM.CheckBox(label, () => state.Value!.Value, (b) => { state.Value = b; onChange(b); })
							.WithRunJS(state.GetJS)
					);
				},
				key);

			/// <summary>
			/// The script is returned only on the first call; later calls return null. Cancelling
			/// mousedown stops the click from taking focus from the search input.
			/// </summary>
			string? GetJS()
			{
				if (IsInitialized) 
					return null;

				IsInitialized = true;

				return
@"
function(container) {
    container.onmousedown = function(event) {
        event.preventDefault();
    };
}";
			}
		}

		/// <summary>
		/// Checks are judged against the window's Date rather than today.
		/// </summary>
		protected class SkydiverPermitCurrencyChecker(EditWindowWithPersons window) : IPermitChecker
		{
			public PermitCheckResult CheckPermit(BC.Manifest.Person.PersonProjection.PersonEntry person, BC.Permit.PermitProjection.PermitEntry permit) 
			{
				return UspaCurrencyChecker.Check(person, permit, window.Date);
            }
        }

		private class PersonSearchRenderer : SearchResultsRenderer
		{
			private readonly EditWindowWithPersons edit;
			private readonly Action<PersonProjection.PersonEntry> selectPersonFromSearch;
			private readonly BC.Permit.PermitType permitType;
			private readonly IPermitChecker? permitChecker;
			private readonly Func<BC.Permit.PermitProjection.PermitEntry, VNode>? permitLine;

			/// <summary>
			/// Both config flags are read once, when the renderer is created on focus.
			/// </summary>
			private readonly bool HideMismatchedStaffInSearch;
			private readonly bool DisableAttendance;

			/// <summary>
			/// Set by the checkbox. Because a new renderer is built on each focus, it goes back to
			/// false every time.
			/// </summary>
			private bool ShowNotAttending = false;

			public PersonSearchRenderer(EditWindowWithPersons edit, Action<PersonProjection.PersonEntry> selectPersonFromSearch, BC.Permit.PermitType permitType, IPermitChecker? permitChecker, Func<BC.Permit.PermitProjection.PermitEntry, VNode>? permitLine)
			{
				this.edit = edit;
				this.selectPersonFromSearch = selectPersonFromSearch;
				this.permitType = permitType;
				this.permitChecker = permitChecker;
                this.permitLine = permitLine;

				HideMismatchedStaffInSearch = Projection<ConfigProjection>.Instance.ManifestConfig.HideMismatchedStaffInSearch;
				DisableAttendance = Projection<ConfigProjection>.Instance.ManifestConfig.DisableAttendance;
			}

			public override VNode Render()
			{
				// Search results pass in order through a permit filter, an attendance filter,
				// rotation order and then an as-needed demotion.
				var persons = Projection<PersonProjection>.Instance.Search(SearchQuery);

				if (permitType != BC.Permit.PermitType.None)
				{
					var permittedPersons = Projection<BC.Permit.PermitProjection>.Instance.GetPermittedPersons(permitType);

					if (HideMismatchedStaffInSearch)
						permittedPersons = permittedPersons.Where(p => permitChecker?.CheckPermit(null!, p).IsMismatched != true);

					var permittedIDs = permittedPersons.Select(p => p.PersonID).ToHashSet();

					persons = persons.Where(p => permittedIDs.Contains(p.PersonID));
				}

				if (!ShowNotAttending && !DisableAttendance)
				{
					// A permit type with no attendance mapping yields an empty set. Then no one is
					// listed until "show not present" is ticked.
					var attendingIDs = permitType.GetAttendanceType() switch
					{
						AttendanceType.CheckIn => Projection<BC.PersonAttendance.PersonAttendanceProjection>.Instance.GetCheckedIns(edit.Date),
						AttendanceType.ClockIn => Projection<BC.PersonAttendance.PersonAttendanceProjection>.Instance.GetClockedIns(edit.Date),
						AttendanceType.Both => Projection<BC.PersonAttendance.PersonAttendanceProjection>.Instance.GetClockedAndCheckedIns(edit.Date),
						_ => Array.Empty<AggregateID<BC.Person.Person>>()
					};

					var idSet = attendingIDs.ToHashSet();

					persons = persons.Where(p => idSet.Contains(p.PersonID));
				}

				var work = Projection<WorkProjection>.Instance[edit.Date];

				if (work != null)
					persons = work.SortRotation(persons);

				// OrderBy is stable and false sorts before true. As-needed people therefore move
				// to the end and everyone else keeps rotation order.
				persons = persons.OrderBy(p => Projection<BC.PersonAttendance.PersonAttendanceProjection>.Instance[p.PersonID]?[edit.Date]?.IsAsNeeded == true);

				// The arrays are built once per render so each card's Contains check doesn't
				// re-run the subclass queries.
				var alreadySelectedPersons = edit.GetPersons().Concat(edit.GetPersonsInSameLoad()).ToArray(); 
				var surroundingPersons = edit.GetSurroundingPersons().ToArray();

				// The list is unlimited while the attendance filter is active. When that filter is
				// off, it is capped at 25 with a notice to narrow the search.
				return DOM.Div(ManifestStyles.PersonSearchResultWindow,
					DisableAttendance 
					? null 
					: NoFocusCheckboxComponent.Use(Tr.ShowNotPresent, ShowNotAttending, b => ShowNotAttending = b, this),
					
					DOM.Fragment(
						TakeAndRender(
							persons, 
							(!DisableAttendance && !ShowNotAttending) ? int.MaxValue : 25, 
							p => RenderPersonSearchResult(p, surroundingPersons, alreadySelectedPersons), 
							DOM.AttentionText(Tr.HidingMoreResultsUseSearch))
				));
			}

			/// <summary>
			/// Items are produced lazily. With count 25 and 30 items, 25 cards and the notice are
			/// yielded. With exactly 25 items the loop ends first and no notice appears.
			/// </summary>
			private IEnumerable<VNode> TakeAndRender<T>(IEnumerable<T> collection, int count, Func<T, VNode> render, VNode nodeToDisplayIfMoreResults)
			{
				int i = 0;

				foreach (var item in collection)
				{
					if (i++ >= count)
					{
						yield return nodeToDisplayIfMoreResults;

						yield break;
					}

					yield return render(item);
				}
			}

			private VNode RenderPersonSearchResult(PersonProjection.PersonEntry person, AggregateID<BC.Person.Person>[] surroundingPersons, AggregateID<BC.Person.Person>[] inSameLoad)
			{
				PermitCheckResult? result = null;

				var payment = Projection<WorkProjection>.Instance.GetEffectivePayment(person.PersonID, edit.Date);

				var workEntry = Projection<WorkProjection>.Instance[person.PersonID]?[edit.Date];

				// Picks the overweight charge with the highest threshold that is still below the
				// guest weight. With thresholds 100 and 120 and a weight of 115, it picks 100.
				// Non-tandem work gets no color.
				string? Color(WorkUnit? work)
				{
					if (work is not TandemInstructorWork tandemWork)
						return null;

					var overweightCharge = payment?.Info.Payment.TandemInstructor.OverweightCharges?.OfType<ThresholdOverweightCharge>().Where(c => c.Threshold < tandemWork.GuestWeight).OrderByDescending(c => c.Threshold).FirstOrDefault();

					return overweightCharge?.Color;
				}

				var permitEntry = Projection<BC.Permit.PermitProjection>.Instance[person.PersonID];

				BC.Permit.PermitProjection.PermitEntry? permit = null;

				if (permitType != BC.Permit.PermitType.None)
				{
					permit = permitEntry?.GetPermit(permitType);

					// The result stays null when the person lacks this permit or no checker was
					// given. A null result counts as manifestable and isn't highlighted.
					result ??= permit == null ? null : permitChecker?.CheckPermit(person, permit);
				}

				var hasNickname = !string.IsNullOrWhiteSpace(person.Info.Nickname);

				// A card can be highlighted yet still clickable, for example when it only has a
				// currency warning.
				var attention = result != null && (result.IsMismatched || result.HasCurrencyWarning || !result.IsManifestable);
				
				// Blocked people are still listed but rendered non-interactable, and their click
				// does nothing.
				var manifestable = (result == null || result.IsManifestable) && person.FlagInfo?.BlockManifesting != true;

				return DOM.Div(
					ManifestStyles.PersonSearchResultCard & (attention ? MarkerStyles.Highlighted : null) & (manifestable ? null : MarkerStyles.NotInteractable),
					() => { if (manifestable) selectPersonFromSearch?.Invoke(person); },
					new VNode[]
					{
						DOM.Row(
							DOM.Row(
								ManifestStyles.PersonSearchResultCardAttention,
								inSameLoad.Contains(person.PersonID) ? DOM.Row(Enumerable.Range(0, 2).Select(_ => DOM.Icon("fas fa-exclamation", BasicStyles.DangerText, ManifestStyles.JumperAttention))) :
								surroundingPersons.Contains(person.PersonID) ? DOM.Icon("fas fa-exclamation", BasicStyles.AttentionText, ManifestStyles.JumperAttention) : null,
								Projection<BC.PersonAttendance.PersonAttendanceProjection>.Instance[person.PersonID]?[edit.Date]?.IsAsNeeded == true ? DOM.Text("😴") : null
							),
							DOM.Col(ManifestStyles.PersonSearchResultCardName,
								DOM.Div(hasNickname ? person.Info.Nickname : person.Info.FirstName),
								DOM.Div(hasNickname ? person.FirstNameFirstLetterLastName : person.Info.LastName),
								permit != null ? permitLine?.Invoke(permit) : null
							),
							DOM.Col(ManifestStyles.PersonSearchResultCardWork,
								RenderAffRequestCount(person.PersonID),
								RenderWork(BC.Permit.PermitType.Tandem, BC.Manifest.LoadSheet.JumperType.Tandem),
								RenderWork(BC.Permit.PermitType.IPage, BC.Manifest.LoadSheet.JumperType.IPage),
								RenderWork(BC.Permit.PermitType.IO, BC.Manifest.LoadSheet.JumperType.IO)
							),
							DOM.Col(
								(permitType == BC.Permit.PermitType.Tandem || permitType == BC.Permit.PermitType.IPage || permitType == BC.Permit.PermitType.IO) ? DOM.Div(DOM.IconButton(DOM.IconButtonType.Forward, runCommand: () => new(new SkipStaffMember(person.PersonID), null!))).WithTooltip(Tr.SkipToEndOfList) : null,
								edit.PersonController.RenderOnlyModalOpenButton
								(
									person
								)
							)
						),
						result != null && !string.IsNullOrWhiteSpace(result.AttentionText) ? DOM.Text(result.AttentionText, BasicStyles.DangerText) : null,
						person.FlagInfo == null ? null : DOM.Text(person.FlagInfo.Reason, BasicStyles.DangerText)
					});

				VNode RenderAffRequestCount(AggregateID<BC.Person.Person> personID)
				{
					// Draws one tandem-colored dot per request counted for the day. A zero count
					// gives an empty row.
					return DOM.Row(ManifestStyles.PersonSearchResultCardWorkRequested, Enumerable.Repeat(DOM.Icon("fas fa-circle").WithCustomStyle("color: " + BC.Manifest.LoadSheet.JumperType.Tandem.Bg() + ";"), Projection<BC.PersonAttendance.PersonAttendanceProjection>.Instance.GetAffRequestCount(personID, edit.Date)));
				}

				VNode? RenderWork(BC.Permit.PermitType permitType, BC.Manifest.LoadSheet.JumperType jumperType)
				{
					// A work row appears only for permits the person holds. It shows a type pill
					// plus one icon per work unit that day: a star for requested jumps, otherwise
					// a circle. Tandem work with camera work gets an "H" mark.
					if (permitEntry?.HasPermit(permitType) != true)
						return null;

					return DOM.Row(ManifestStyles.PersonSearchResultCardWorkRow,
						DOM.Div(ManifestStyles.PersonSearchResultCardWorkPill, (jumperType.I() ?? "")).WithCustomStyle("background-color: " + jumperType.Bg() + ";"), 
						DOM.Fragment(Tools.EmptyIfNull(workEntry?.GetWork(permitType)).Select(work => 
						{
							var style = ManifestStyles.PersonSearchResultCardWorkContainer;

							return DOM.Div(style, 
								DOM.Div(ManifestStyles.PersonSearchResultCardWorkIcon,
									work is JumpWork { IsRequested: true } ?
									DOM.Icon("fas fa-star") :
									DOM.Icon("fas fa-circle")).WithCustomStyle("color: " + (Color(work) ?? jumperType.Bg()) + ";"),

								work is TandemInstructorWork tandemWork && tandemWork.CameraWork.HasAny() ?
								DOM.Text("H", ManifestStyles.PersonSearchResultCardWorkCircleText) : null
							);
						}))
					);
				}
			}
		}

		/// <summary>
		/// Lets a field decide per person and permit whether someone is mismatched, warned or
		/// manifestable.
		/// </summary>
		protected interface IPermitChecker
		{
			PermitCheckResult CheckPermit(BC.Manifest.Person.PersonProjection.PersonEntry person, BC.Permit.PermitProjection.PermitEntry permit);
		}
	}
}
