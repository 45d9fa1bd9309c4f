/*
 * Opens, changes, disables and enables locations through bus commands and reads them back from
 * LocationProjection, indexed by ID or by schedule type. The first test compares the projection
 * before and after store.Open. The second sends invalid input and checks that nothing from the
 * refused commands is stored.
 */
using ACL.ES;
using BC.Location;
using BC.Location.Command;

namespace MainApp.Tests;

/// <summary>
/// The location screen (Controller/Backend/LocationController.cs) still waits for products and holiday calendars,
/// so these tests send the commands that it and Application's first start send.
/// </summary>
public class LocationTests
{
	[Fact]
	public void OpenChangeDisable_SurvivesRestart()
	{
		using var store = new TestStore();
		store.Bus.Send(new OpenLocation(Location.DefaultLocation, new LocationInfo("DefaultLocation", "DA", null, "#FFFFFF"), ScheduleType.Main));
		store.Bus.Send(new OpenLocation(Location.DefaultTunnel, new LocationInfo("DefaultTunnel", "DT", null, "#FFFFFF"), ScheduleType.Tunnel));
		var north = AggregateID<Location>.Create();
		store.Bus.Send(new OpenLocation(north, new LocationInfo("North field", "NF"), ScheduleType.Tandem));
		// The default location, though opened as Main, is a tandem entry and appears in the tandem
		// list beside North field.
		Assert.IsType<TandemLocationEntry>(LocationProjection.Instance[Location.DefaultLocation]);
		Assert.Equal(["DefaultLocation", "North field"], LocationProjection.Instance[ScheduleType.Tandem].Select(e => e.Info.Title));
		Assert.Equal("DT", Assert.Single(LocationProjection.Instance[ScheduleType.Tunnel]).Info.Abbreviation);

		store.Bus.Send(new ChangeLocation(north, new LocationInfo("North airfield", "NA", "By the lake", "#00FF00")));
		store.Bus.Send(new DisableLocation(north));
		Assert.True(LocationProjection.Instance[north]!.IsDisabled);
		// Asking with no schedule type leaves out the disabled North field.
		Assert.Equal(["DefaultLocation", "DefaultTunnel"], LocationProjection.Instance[(ScheduleType?)null].Select(e => e.Info.Title));
		store.Bus.Send(new EnableLocation(north));
		// Enabling brings North field back into the tandem list, two entries again.
		Assert.Equal(2, LocationProjection.Instance[ScheduleType.Tandem].Count());
		store.Bus.Send(new DisableLocation(north));
		var before = LocationProjection.Instance.ToArray();

		store.Open();
		// The whole projection, including the changed and disabled North field, must match after
		// the restart; entries are compared by value.
		Assert.Equal(before, LocationProjection.Instance.ToArray());
		Assert.Equal(new TandemLocationEntry(north, new LocationInfo("North airfield", "NA", "By the lake", "#00FF00")) { IsDisabled = true },
			LocationProjection.Instance[north]);
	}

	[Fact]
	public void WrongInput_IsRefused()
	{
		using var store = new TestStore();
		// A title of only whitespace and a five-letter abbreviation are both refused, so the
		// projection stays empty.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenLocation(AggregateID<Location>.Create(), new LocationInfo(" ", "NF"), ScheduleType.Tandem)));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenLocation(AggregateID<Location>.Create(), new LocationInfo("North", "NORTH"), ScheduleType.Tandem)));
		Assert.Empty(LocationProjection.Instance);

		store.Bus.Send(new OpenLocation(Location.DefaultLocation, new LocationInfo("DefaultLocation", "DA"), ScheduleType.Main));
		// Reopening an existing ID and changing the title to an empty one are refused, leaving the
		// first title in place.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenLocation(Location.DefaultLocation, new LocationInfo("Again", "AG"), ScheduleType.Main)));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ChangeLocation(Location.DefaultLocation, new LocationInfo("", "DA"))));
		Assert.Equal("DefaultLocation", Assert.Single(LocationProjection.Instance).Info.Title);
	}
}
