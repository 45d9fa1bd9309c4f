/*
 * Covers tandem check-in: waivers imported as school tandems, a manual waiver made through
 * WebshopHalfSheetController, half-sheets opened and grouped through their commands, and a
 * half-sheet given a product while no camera package group exists. Waiver and Sheet build the
 * inputs with fixed values, so each test sets only the IDs, names and e-mail it asserts on.
 * Reopening the store checks that the projections read back the same waivers, groups and entry
 * order.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Location;
using BC.Location.Command;
using BC.Manifest.HalfSheet;
using BC.Manifest.HalfSheet.Command;
using BC.Manifest.SchoolTandem;
using BC.Manifest.SchoolTandem.Command;
using BC.OrderItems;
using GarreMex.Waiver.Api;
using MainApp.Manifest.Controller;
using MainApp.Manifest.Controller.Backend.HalfSheetView;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

// The Check-in › Tandem screen (WebshopHalfSheetController with its HalfSheetForm) waits for PackageSelection, TeamJumpEdit,
// PersonController and BC.Location.SlotEntry; until then the half-sheets are opened and grouped through their commands,
// the manual waiver goes through its form, and the Agenda board shows the result.
public class HalfSheetTests
{
	/// <summary>
	/// A valid first-jump waiver for today whose ID is given twice: as the key it is imported under
	/// and as the entry's own ID.
	/// </summary>
	internal static WaiverEntry<AggregateID<SchoolTandem>> Waiver(AggregateID<SchoolTandem> id, string firstName, string lastName, string eMail) =>
		new(id, WaiverType.FirstJump, DateTimeOffset.UtcNow, WaiverStatus.Valid, false, DateTimeOffset.UtcNow, false, Time.Today,
			firstName, lastName, new Weight(80), default, default, new DateOnly(1990, 5, 1), null, "Berlin", null, null, "DE", null, null,
			eMail, null, null, false, false, false, false);

	/// <summary>
	/// A half-sheet for the waiver in the given group, at 80 kg and 4000 altitude.
	/// </summary>
	internal static HalfsheetInfo Sheet(AggregateID<SchoolTandem> waiverID, AggregateID<HalfsheetInfo> groupID) =>
		new(waiverID, null, default, groupID, new Weight(80), new Altitude(4000), BC.TandemLevel.Normal, CameraPackageInfo.Default,
			default, default, null, false);

	[Fact]
	public void WaiverImportedTwice_IsOneSchoolTandem_Updated()
	{
		using var store = new TestStore();
		var id = AggregateID<SchoolTandem>.Create();
		store.Bus.Send(new ImportWaiver(id, Waiver(id, "Anna", "Berg", "anna@example.org")));
		// Same ID a second time: the school tandem is updated, not added.
		store.Bus.Send(new ImportWaiver(id, Waiver(id, "Anna", "Berg-Mahler", "anna@example.org")));

		var entry = Assert.Single(SchoolTandemProjection.Instance);
		Assert.Equal("Berg-Mahler", entry.WaiverEntry.LastName);
		Assert.Single(SchoolTandemProjection.Instance[Time.Today]);

		store.Open();
		Assert.Equal("Berg-Mahler", Assert.Single(SchoolTandemProjection.Instance).WaiverEntry.LastName);

		// The waiver mails report for one day, read back as a spreadsheet.
		var report = (ACL.Net.MimeContent)new MainApp.Manifest.Export.Reports.WaiverMailsReport(new MainApp.Manifest.Export.DateFilter(MainApp.Manifest.Export.DateFilter.RangeMode.Day)).GetMimeContent();
		var sheet = new NPOI.XSSF.UserModel.XSSFWorkbook(new MemoryStream(report.Bytes!)).GetSheetAt(0);
		// Row 1 holds the e-mail of the one school tandem.
		Assert.Equal("anna@example.org", sheet.GetRow(1).GetCell(0).StringCellValue);

		var other = AggregateID<SchoolTandem>.Create();
		// A waiver whose entry carries the first school tandem's ID is refused under another ID.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ImportWaiver(other, Waiver(id, "Bert", "Kurz", null))));
		Assert.Single(SchoolTandemProjection.Instance);
	}

	[Fact]
	public void ManualWaiver_ThroughItsForm_IsOfferedForCheckIn()
	{
		using var store = new TestStore();
		var checkIn = new WebshopHalfSheetController();
		ACL.UI.React.VNode render() => ACL.MUI.DOM.Div(checkIn.RenderButtons(), checkIn.Render());
		Click(render, "Manual waiver");

		Type(render, "First name", "Carla");
		// A first name alone does not create the waiver.
		Click(render, "Create");
		Assert.Empty(SchoolTandemProjection.Instance);

		Type(render, "Last name", "Sommer");
		Type(render, "City", "Köln");
		Click(render, "Create");
		var entry = Assert.Single(SchoolTandemProjection.Instance);
		Assert.Equal(("Carla", "Sommer", "Köln"), (entry.WaiverEntry.FirstName, entry.WaiverEntry.LastName, entry.WaiverEntry.City));
		Click(render, "Check in");
		Assert.True(Shows(render(), "Sommer"));

		store.Open();
		Assert.Equal("Sommer", Assert.Single(SchoolTandemProjection.Instance).WaiverEntry.LastName);
		// Creating a manual waiver under an existing school tandem's ID is refused.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new CreateManualWaiver(entry.SchoolTandemID, entry.WaiverEntry)));
	}

	[Fact]
	public void HalfSheetsGrouped_ShowOnTheAgenda()
	{
		using var store = new TestStore();
		var (dora, emil) = (AggregateID<SchoolTandem>.Create(), AggregateID<SchoolTandem>.Create());
		store.Bus.Send(new ImportWaiver(dora, Waiver(dora, "Dora", "Lind", null)));
		store.Bus.Send(new ImportWaiver(emil, Waiver(emil, "Emil", "Stern", null)));

		var group = AggregateID<HalfsheetInfo>.Create();
		var (doras, emils) = (AggregateID<HalfSheet>.Create(), AggregateID<HalfSheet>.Create());
		store.Bus.Send(new OpenHalfSheet(doras, Sheet(dora, group)));
		// Emil's sheet gets its own group, so two groups are unmanifested.
		store.Bus.Send(new OpenHalfSheet(emils, Sheet(emil, AggregateID<HalfsheetInfo>.Create())));
		Assert.Equal(2, HalfSheetProjection.Instance.UnmanifestedGroups.Count());

		// Moves Emil's sheet into Dora's group, leaving one group with both.
		store.Bus.Send(new ChangeHalfSheetGroup(emils, group, false));
		var together = Assert.Single(HalfSheetProjection.Instance.UnmanifestedGroups);
		Assert.Equal(2, together.Entries.Length);
		Assert.True(Shows(new TandemAffAgendaController().Render(), "Emil Stern"));

		// a waiver is on one half-sheet only, and a class needs its instructor
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenHalfSheet(AggregateID<HalfSheet>.Create(), Sheet(dora, group))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new MarkHalfSheetAsGoneToClass(doras, default)));
		// A half-sheet with no waiver is refused as well.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenHalfSheet(AggregateID<HalfSheet>.Create(), Sheet(default, group))));

		store.Open();
		together = Assert.Single(HalfSheetProjection.Instance.AllGroups);
		// The first group gets number 1.
		Assert.Equal((group, 1), (together.GroupID, together.GroupNumber));
		// Dora's sheet comes first, then Emil's.
		Assert.Equal([doras, emils], together.Entries.Select(e => e.HalfSheetID));
		Assert.False(together.Entries[0].WentToClass);
	}

	/// <summary>A half-sheet without an order opens, and takes a product, while no camera package group is set up (a new drop zone).</summary>
	[Fact]
	public void HalfSheetWithoutOrder_NoPackageGroup_OpensAndTakesAProduct()
	{
		using var store = new TestStore();
		var dora = AggregateID<SchoolTandem>.Create();
		store.Bus.Send(new ImportWaiver(dora, Waiver(dora, "Dora", "Lind", null)));
		store.Bus.Send(new OpenHalfSheet(AggregateID<HalfSheet>.Create(), Sheet(dora, AggregateID<HalfsheetInfo>.Create())));
		// The default location is opened only after the half-sheet.
		store.Bus.Send(new OpenLocation(Location.DefaultLocation, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var catalog = AggregateID<ProductCatalog>.Create();
		store.Bus.Send(new AddProductCatalog(catalog, new ProductCatalogInfo("Tandems", DateOnly.MinValue, DateOnly.MaxValue)));
		store.Bus.Send(new AddProduct(catalog, AggregateID<Product>.Create(), TandemPriceTests.Tandem(default, 249, 199) with { VoucherTypes = [], TandemLevel = BC.TandemLevel.Normal }));
		var checkIn = new WebshopHalfSheetController();

		Click(checkIn.Render, "Dora Lind");
		Click(checkIn.Render, "Tandem");
		// The chosen product shows in the selector's caption.
		Assert.True(Shows(checkIn.Render(), "Tandem ▾"));
	}
}
