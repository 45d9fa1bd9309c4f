/*
 * Lists a person's permits and lets the user issue, edit and void them. PermitForm caches the
 * permits sorted by expiration in two arrays, one with and one without invalid permits, and
 * rebuilds them through InitArrays after a void or a successful save. At most one PermitInfoForm
 * is open at a time. It is opened by a card's Edit button or a per-type button and closed by
 * Cancel or after its command succeeds. The nested AdditionalInfoForm subclasses edit the extra
 * fields of AFF and tandem instructor permits.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Manifest.Config;
using static BC.Manifest.Person.PersonProjection;
using BC.Person;
using BC.Permit;
using BC.Permit.Command;
using MainApp.Manifest.TranslationExtensions;

namespace MainApp.Manifest.Controller.Backend.PersonView;

internal class PermitForm
{
	private readonly AggregateID<Person> PersonID;

	/// <summary>
	/// Both arrays stay null when the permit projection has no entry for the person, and Render
	/// then shows no cards.
	/// </summary>
	private PermitProjection.PermitEntry[] WithExpired;
	private PermitProjection.PermitEntry[] WithoutExpired;

	private PermitInfoForm? CurrentlyEditedPermit;

	public PermitForm(AggregateID<Person> personID)
	{
		PersonID = personID;
		InitArrays();
	}
	public void InitArrays()
	{
		if (Projection<PermitProjection>.Instance[PersonID] is not { } personPermits) return;

		var all = personPermits.Permits.Values;

		WithExpired = all.OrderBy(p => p.PermitInfo.Expiration).ToArray();
		// Filtering the already sorted array keeps the expiration order in the valid-only list.
		WithoutExpired = WithExpired.Where(p => p.IsValid).ToArray();
	}

	/// <summary>
	/// Each card shows the type and expiration, then either a Voided or Expired label, or, for a
	/// permit that is neither, the Edit and Void actions. Voided is checked before expired. Every
	/// permit type except FasNonIaTi gets a button that opens a blank form for that type, and the
	/// button for the type being edited gets false as its last argument.
	/// </summary>
	public VNode Render(bool showExpired) => Div(
		Fragment((showExpired ? WithExpired : WithoutExpired) switch
		{
			null => null,
			var permits => permits.Select(
				permit => Row(
					PvStyles.PvCard,
					Col(PvStyles.PvCardColumn,
						Text(permit.PermitInfo.Type.T(), BackendStyles.Text),
						Text(permit.PermitInfo.Expiration.ToString(), BackendStyles.Text)
					),
					permit.IsVoided ? Text(Tr.Voided, BackendStyles.Text) : 
					permit.IsExpired ? Text(Tr.Expired, BackendStyles.Text) :
					Row(
						Button(T.Edit, ButtonType.Outline, () => CurrentlyEditedPermit = new PermitInfoForm(permit.PermitID, PersonID, permit.PermitInfo)),
						DeletionConfirmationComponent.Use(reason => new VoidPermit(permit.PermitID, reason), Tr.Void, InitArrays)
					),
					RenderAdditionalInfo(permit.PermitInfo.AdditionalInfo)
				)
			),
		}),
		WrappingRow(
			Enum.GetValues<PermitType>().Except([PermitType.FasNonIaTi]).Select(
				p => Button(
					p.T(),
					ButtonType.Outline,
					() => CurrentlyEditedPermit = new PermitInfoForm(PersonID, p),
					CurrentlyEditedPermit?.Entry.Type != p
				)
			)
		),
		CurrentlyEditedPermit?.Render(() => CurrentlyEditedPermit = null, InitArrays)
	);

	/// <summary>
	/// Extra details are shown only for tandem and AFF instructor permits, with weights in the
	/// configured default unit; other types render nothing.
	/// </summary>
	private VNode? RenderAdditionalInfo(IAdditionalPermitInfo? additional)=>additional switch
	{
		TandemInstructorInfo info => Fragment(
			Text($"{Tr.HandycamCertified}: {info.HandycamCertified},"),
			Text($"{Tr.MinStudentWeight}: {FormatWeight(info.MinStudentWeight)},"),
			Text($"{Tr.MaxStudentWeight}: {FormatWeight(info.MaxStudentWeight)}")
		),
		AffInstructorInfo info => Fragment(
			Text($"{Tr.MinStudentWeight}: {FormatWeight(info.MinStudentWeight)},"),
			Text($"{Tr.MaxStudentWeight}: {FormatWeight(info.MaxStudentWeight)}")
		),
		_ => null,
	};


	class PermitInfoForm : Form<PermitInfo>
	{
		/// <summary>
		/// A new permit gets a default permit ID, which Render and Apply read as issuing rather
		/// than editing, along with a default expiration and default additional info for the AFF
		/// and tandem instructor types.
		/// </summary>
		public PermitInfoForm(AggregateID<Person> personID, PermitType type)
			: this(default, personID, new(type, default, GetDefaultAdditionalInfo(type))) { }
		public PermitInfoForm(AggregateID<Permit> permitID, AggregateID<Person> personID, PermitInfo permitInfo)
			: base(permitInfo, false)
		{
			PermitID = permitID;
			PersonID = personID;
			ExpirationDate = new(() => Entry.Expiration, ErroneousState.DateInFuture);
			// The extra-field editor is chosen from the type of the existing additional info, so
			// permit types without any get no sub-form.
			AdditionalInfo = Entry.AdditionalInfo switch
			{
				AffInstructorInfo info => new AffInstructorInfoForm(info),
				TandemInstructorInfo info => new TandemInstructorInfoForm(info),
				_ => null,
			};
			RegisterForms(AdditionalInfo);
		}
		private static IAdditionalPermitInfo? GetDefaultAdditionalInfo(PermitType permitType) => permitType switch
		{
			PermitType.AffInstructor => new AffInstructorInfo(default, default),
			PermitType.TandemInstructor => new TandemInstructorInfo(default, default, default),
			_ => null,
		};

		private string ErrorMessage;

		private readonly AggregateID<Permit> PermitID;
		private readonly AggregateID<Person> PersonID;

		private readonly DateEditField ExpirationDate;
		private readonly AdditionalInfoForm? AdditionalInfo;

		/// <summary>
		/// The submit button builds its command by calling Apply when clicked. After that command
		/// succeeds, cleanup closes this editor and onSuccess then rebuilds the parent's permit
		/// lists.
		/// </summary>
		public VNode Render(Action cleanup, Action onSuccess) => Div(BasicStyles.CardChild,
			H2(PermitID == default ? T.Add2($"{Entry.Type.T()} {Tr.Permit}") : T.Edit2($"{Entry.Type.T()} {Tr.Permit}"), Styles.HeaderStyle),
			Row(ExpirationDate.Render(Tr.ExpirationDate)),
			AdditionalInfo?.Render(),
			Row(ACL.NUI.Styles.ItemsCenter,
				Button(ACL.MUI.T.Cancel, ButtonType.Secondary, () => cleanup()),
				Button(PermitID == default ? Tr.Issue : Tr.Change, act: () => new CommandAction(Apply(), OnSuccess: () => { cleanup(); onSuccess(); })),
				Text(ErrorMessage, ACL.NUI.Styles.ML2 & BasicStyles.DangerText)
			)
		);

		private PermitInfo GetInfo() => new(
			Entry.Type,
			ExpirationDate.Value,
			AdditionalInfo?.GetInfo()
		);
		/// <summary>
		/// When validation fails, this returns null and puts the joined errors in ErrorMessage. The
		/// message is cleared at the start of every call, so a later valid submit hides it.
		/// </summary>
		public ICommand Apply()
		{
			ErrorMessage = null;
			if (HasErrors)
			{
				ErrorMessage = string.Join(", ", Errors);
				return null;
			}

			var issue = new GivePermit(AggregateID<Permit>.Create(), PersonID, GetInfo());
			// Editing never changes a permit in place. The old permit is voided with a reason
			// naming the new ID, and a new permit with a fresh ID is issued in the same batch,
			// with the void first.
			return PermitID == default ? issue : new BatchCommand([new VoidPermit(PermitID, $"edited and moved to {issue.ID}"), issue]);
		}
	}

	public abstract class AdditionalInfoForm : Form
	{
		protected AdditionalInfoForm() : base(doNotCheck: false) { }

		public abstract VNode Render();
		public abstract IAdditionalPermitInfo GetInfo();
	}

	public class AffInstructorInfoForm : AdditionalInfoForm
	{
		private readonly WeightEditField MinStudentWeight;
		private readonly WeightEditField MaxStudentWeight;

		public AffInstructorInfoForm(AffInstructorInfo info)
		{
			// Both weight fields use the manifest config's default weight unit, which is read once
			// when the form is built.
			MinStudentWeight = new(() => info.MinStudentWeight, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit);
			MaxStudentWeight = new(() => info.MaxStudentWeight, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit);
		}

		public override VNode Render() => Row(
			MinStudentWeight.Render(Tr.MinStudentWeight, BasicStyles.W6C),
			MaxStudentWeight.Render(Tr.MaxStudentWeight, BasicStyles.W6C)
		);

		public override IAdditionalPermitInfo GetInfo() => new AffInstructorInfo(
			MinStudentWeight.Value,
			MaxStudentWeight.Value
		);
	}

	public class TandemInstructorInfoForm : AdditionalInfoForm
	{
		private readonly BoolEditField HandycamCertified;
		private readonly WeightEditField MinStudentWeight;
		private readonly WeightEditField MaxStudentWeight;

		public TandemInstructorInfoForm(TandemInstructorInfo info)
		{
			HandycamCertified = new(() => info.HandycamCertified);
			MinStudentWeight = new(() => info.MinStudentWeight, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit);
			MaxStudentWeight = new(() => info.MaxStudentWeight, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit);
		}

		public override VNode Render() => Row(
			HandycamCertified.Render(Tr.HandycamCertified),
			MinStudentWeight.Render(Tr.MinStudentWeight, BasicStyles.W6C),
			MaxStudentWeight.Render(Tr.MaxStudentWeight, BasicStyles.W6C)
		);

		public override IAdditionalPermitInfo GetInfo() => new TandemInstructorInfo(
			HandycamCertified.Value,
			MinStudentWeight.Value,
			MaxStudentWeight.Value
		);
	}

	/// <summary>
	/// Formats a weight in the configured default unit and appends that unit's translated label.
	/// </summary>
	internal static string FormatWeight(Weight weight)
	{
		var unit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit;
		return $"{weight.ToString(unit)} {ACL.MUI.UnitTranslations.I(unit)}";
	}
}
