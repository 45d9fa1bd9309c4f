/*
 * Checks the manifest reports against one landed load built by LandedLoad, with a sport jump and a
 * tandem whose instructor is a registered person. Each report writes a workbook through its mime
 * content, the test reads it back with NPOI and compares cells, and Download turns the first
 * sheet's data rows into strings. The jump history needs a person picked in its filter first. The
 * work summary is checked for one day and for all time, the weekly report by its weekday row, and
 * the AFF report after a second load adds a level-three jump.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.Manifest;
using BC.Manifest.Gear;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Export;
using MainApp.Manifest.Export.Reports;
using MainApp.Manifest.Export.Reports.TakeOff;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Reports › Manifest downloads over today's landed load: Anna's sport jump and a tandem with Carl as instructor.</summary>
public class ManifestReportsTests
{
	[Fact]
	public void JumpHistory_NeedsAPerson_ThenListsHisJumps()
	{
		using var store = LandedLoad();
		var report = new JumpHistoryReport(new DateFilter(DateFilter.RangeMode.Day));
		Assert.False(report.HasValidParameters); // the screen's download stays disabled without a person
		VNode render() => report.RenderFilter();
		bool IsSearch(VNode n) => n.Attributes.GetValueOrDefault("placeholder") == BC.Tr.SelectPerson;
		// Focus goes first to the container of the person search, then text goes to the field with
		// the select-person placeholder, and the listed name is clicked.
		All(render()).First(n => n.FocusIn != null && All(n).Any(IsSearch)).FocusIn!();
		All(render()).First(IsSearch).Change!("Anna");
		Click(render, "Anna");
		Assert.True(report.HasValidParameters);
		// There is one row: column 0 is today's short date and column 1 the load name L1.
		var row = Assert.Single(Download(report));
		Assert.Equal(Time.Today.ToShortDateString(), row[0]);
		Assert.Equal("L1", row[1]);
	}

	[Fact]
	public void WorkSummary_CountsTheInstructorsTandem()
	{
		using var store = LandedLoad();
		var rows = Download(new WorkReport(new DateFilter(DateFilter.RangeMode.Day)));
		var carl = rows.First(r => r[0] == "Carl");
		// Column 2 holds the instructor's tandem count, which is 1 for the single tandem.
		Assert.Equal("1", carl[2]);
	}

	[Fact]
	public void WorkSummary_OverTheWholePeriod_CountsTheInstructorsTandem()
	{
		using var store = LandedLoad();
		var filter = new DateFilter(DateFilter.RangeMode.Year);
		// Switches the filter from its year range to all time before the report is built.
		Click(filter.Render, BC.Tr.AllTime);
		var carl = Download(new WorkReport(filter)).First(r => r[0] == "Carl");
		Assert.Equal("1", carl[2]);
	}

	[Fact]
	public void WeeklyJumps_CountsTheLoadOfTheWeek()
	{
		using var store = LandedLoad();
		var report = new WeeklyJumpsReport();
		Assert.True(report.HasValidParameters);
		using var file = new MemoryStream();
		((global::IMimeContent)report.GetMimeContent()).WriteTo(file);
		file.Position = 0;
		var total = new XSSFWorkbook(file).GetSheetAt(0);
		// Rows and cells can be null, so both lookups are null-safe. The row is found by today's
		// weekday name in column 0, and its column 1 must show the one load.
		var today = Enumerable.Range(0, total.LastRowNum + 1).Select(total.GetRow).First(r => r?.GetCell(0)?.ToString() == Time.Today.ToString("dddd"));
		Assert.Equal(1, today.GetCell(1).NumericCellValue);
	}

	[Fact]
	public void AffCompletion_HasTheStudentsLevel()
	{
		using var store = LandedLoad();
		var (anna, carl) = (PersonProjection.Instance.Single(p => p.Info.FirstName == "Anna").PersonID, PersonProjection.Instance.Single(p => p.Info.FirstName == "Carl").PersonID);
		var level3 = ConfigProjection.Instance.CustomJumpTypesConfig.AffDefinitions[2];
		var load = AggregateID<LoadSheet>.Create();
		// A second load at 11:00 today holds an AFF jump at the third configured level, with the
		// instructor as staff and the sport jumper as student.
		store.Bus.Send(new OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "L2", 4, false, 2, default, default,
			Time.Today, new AbsoluteStart(new TimeOnly(11, 0)), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		store.Bus.Send(new ScheduleJump(load, 0, AffJumpInfo.FromDefinition(AggregateID<IJump>.Create(), new Altitude(4000), level3,
			[new StaffMemberInfo(carl, GearRentalPaymentType.Undefined)], [new JumperInfo(anna, GearRentalPaymentType.Undefined, JumpRideDownType.None)]),
			new LoadSheetSettings(-1, false)));

		store.Open();
		using var file = new MemoryStream();
		((global::IMimeContent)new AffCompletionReport(new DateFilter(DateFilter.RangeMode.Day)).GetMimeContent()).WriteTo(file);
		file.Position = 0;
		var sheet = new XSSFWorkbook(file).GetSheetAt(0);
		// LastRowNum 1 means a header row plus one student row. The level's column is found by its
		// abbreviation in the header, and it must hold today's date.
		Assert.Equal(1, sheet.LastRowNum);
		var levelColumn = sheet.GetRow(0).Cells.First(c => c.ToString() == level3.Abbreviation).ColumnIndex;
		Assert.Equal(("Anna", Time.Today.ToDateTime(default)), (sheet.GetRow(1).GetCell(0).StringCellValue, sheet.GetRow(1).GetCell(levelColumn).DateCellValue));
	}

	/// <summary>
	/// Registers two persons and opens load L1 for today at 10:00. It schedules a sport jump in
	/// slot 0 and a tandem with a guest student in slot 1, then reopens the store so reports read
	/// rebuilt projections. The caller owns the returned store and disposes it.
	/// </summary>
	static TestStore LandedLoad()
	{
		var store = new TestStore();
		AggregateID<Person> Register(string firstName)
		{
			var id = AggregateID<Person>.Create();
			store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, firstName, null, "Jumper", null, null, Gender.Unknown, default, null, null), false));
			return id;
		}
		var (anna, carl) = (Register("Anna"), Register("Carl"));
		var load = AggregateID<LoadSheet>.Create();
		store.Bus.Send(new OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "L1", 4, false, 1, default, default,
			Time.Today, new AbsoluteStart(new TimeOnly(10, 0)), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		store.Bus.Send(new ScheduleJump(load, 0, new SportJumpInfo(AggregateID<IJump>.Create(), new JumperInfo(anna, GearRentalPaymentType.Undefined, JumpRideDownType.None),
			new Altitude(4000), SportjumperDiscountType.None, null, null, default, null), new LoadSheetSettings(-1, false)));
		store.Bus.Send(new ScheduleJump(load, 1, TandemJumpInfo.Default with
		{
			JumpID = AggregateID<IJump>.Create(),
			Student = new(new Weight(80), "Emil", "Guest", null, null, default, null),
			Instructor = new(carl, GearRentalPaymentType.Undefined, false),
		}, new LoadSheetSettings(-1, false)));
		// The load moves to Takeoff at 10:05 and then to Landed, in that order, so the reports see
		// a finished load.
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Takeoff, new TimeOnly(10, 5)));
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Landed, null));
		store.Open();
		return store;
	}

	// the data rows of the first sheet, each as the text of its cells
	static string[][] Download(ExcelReport report)
	{
		using var file = new MemoryStream();
		((global::IMimeContent)report.GetMimeContent()).WriteTo(file);
		file.Position = 0;
		var sheet = new XSSFWorkbook(file).GetSheetAt(0);
		// Starts at row 1 to skip the header. Numbers use the invariant culture, so a count of 1
		// reads "1" in any locale, and a missing row becomes an empty array.
		return Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i)?.Cells
			.Select(c => c.CellType == CellType.Numeric ? c.NumericCellValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : c.ToString() ?? "").ToArray() ?? []).ToArray();
	}
}
