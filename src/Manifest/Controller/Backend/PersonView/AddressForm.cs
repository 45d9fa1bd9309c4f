/*
 * Edits one address of a person. Ten edit fields are seeded from the entry's current info and laid
 * out as a card, with a header row holding the buttons and timestamps. When the user saves, the
 * fields are turned back into an AddressInfo. The DataForm base decides when Apply and Remove run,
 * while this class supplies the layout and the commands. It chooses between adding and changing by
 * whether the entry already has stored info.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using BC;
using static BC.Manifest.Person.PersonProjection;
using BC.Person;
using BC.Person.Command;

namespace MainApp.Manifest.Controller.Backend.PersonView;
using UI = ACL.UI.React;

sealed class AddressForm : DataForm<AddressEntry, AggregateID<AddressInfo>>
{
	private readonly EditField<AddressKind> Kind;
	private readonly EditField<string?> StreetAddress;
	private readonly EditField<string?> Company;
	private readonly EditField<string?> ZipCode;
	private readonly EditField<string?> City;
	private readonly EditField<string?> Region;
	private readonly EditField<string?> Country;
	private readonly EditField<string?> AdditionalDetail;
	private readonly EditField<decimal> Latitude;
	private readonly EditField<decimal> Longitude;


	public AddressForm(AddressEntry entry, Action<AggregateID<AddressInfo>> removeFromList, bool isNew = false, Action<AggregateID<AddressInfo>>? replace = null) : base(entry, removeFromList, isNew, replace)
	{
		// Each getter falls back when Entry.Info is null, so a new, unsaved entry starts with the
		// enum's default kind and empty text.
		Kind = new EditField<AddressKind>(() => Entry.Info?.Kind ?? default);
		// Street, zip code and city carry the NoWhiteSpaceString check; company, region, country
		// and the additional detail take no check.
		StreetAddress = new EditField<string?>(() => Entry.Info?.StreetAddress, s => s, ErroneousState.NoWhiteSpaceString);
		Company = new EditField<string?>(() => Entry.Info?.Company, s => s);
		ZipCode = new EditField<string?>(() => Entry.Info?.ZipCode, s => s, ErroneousState.NoWhiteSpaceString);
		City = new EditField<string?>(() => Entry.Info?.City, s => s, ErroneousState.NoWhiteSpaceString);
		Region = new EditField<string?>(() => Entry.Info?.Region, s => s);
		Country = new EditField<string?>(() => Entry.Info?.Country, s => s);
		AdditionalDetail = new EditField<string?>(() => Entry.Info?.AdditionalDetail, s => s);
		// Coordinates start at 0 for a new entry and are read back with decimal.Parse, which
		// follows the current culture's number format.
		Latitude = new EditField<decimal>(() => Entry.Info?.Latitude ?? 0, decimal.Parse);
		Longitude = new EditField<decimal>(() => Entry.Info?.Longitude ?? 0, decimal.Parse);
	}

	protected override UI.VNode _Render() =>
		DOM.Div(BasicStyles.CardChild & BasicStyles.Section & ACL.NUI.Styles.WFull,
			DOM.Row(BasicStyles.AlignItemsBaseline,
				DOM.H2(T.Address),
				RenderButtons(true),
				RenderTimestamps()),
			DOM.Div(BasicStyles.Section,
				DOM.Row(BasicStyles.AlignItemsBaseline,
					DOM.Text(T.AddressKind, BasicStyles.W10C),
					DOM.EnumPicker(Kind)),
				DOM.Row(
					StreetAddress.Render(T.Street),
					Company.Render(T.Company)),
				DOM.Row(
					ZipCode.Render(T.ZipCode),
					City.Render(T.City)),
				DOM.Row(
					Region.Render(T.State),
					Country.Render(T.Country)),
				AdditionalDetail.Render(T.AdditionalDetail),
				DOM.Row(BasicStyles.AlignItemsBaseline,
					Latitude.Render(Tr.Latitude),
					Longitude.Render(Tr.Longitude))
			)
		);

	protected override ACL.ES.ICommand Apply()
	{
		var addressInfo = new AddressInfo(Entry.ID, Kind.Value, StreetAddress.Value, Company.Value, ZipCode.Value, City.Value, Region.Value, Country.Value, AdditionalDetail.Value, Latitude.Value, Longitude.Value);
		// A null Info means the address was never stored, so the first save sends AddAddress and
		// later saves send ChangeAddress. Both are keyed by the person and carry the entry's own
		// ID.
		return Entry.Info == null
			? new AddAddress(Entry.PersonID, addressInfo)
			: new ChangeAddress(Entry.PersonID, addressInfo);
	}

	protected override ACL.ES.ICommand Remove(string reason) => new RemoveAddress(Entry.PersonID, Entry.ID, reason);
}
