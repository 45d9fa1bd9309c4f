using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.LoadSheet;
using BC.Manifest.SchoolTandem;
using BC.Manifest.SchoolTandem.Command;
using MainApp.Manifest.Controller.Backend.ManifestView;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The manifest board's queue (ManifestController): a tandem checked in by its waiver today is picked from the queue and put into an empty slot of a load.</summary>
public class ManifestQueueTests
{
	[Fact]
	public void CheckedInTandem_FromTheQueueOntoALoad()
	{
		using var store = new TestStore();
		var dora = AggregateID<SchoolTandem>.Create();
		store.Bus.Send(new ImportWaiver(dora, HalfSheetTests.Waiver(dora, "Dora", "Lind", null)));
		store.Bus.Send(new BC.Location.Command.OpenLocation(BC.Location.Location.DefaultLocation, new BC.Location.LocationInfo("Field", "FD"), BC.Location.ScheduleType.Main));
		var load = AggregateID<LoadSheet>.Create();
		store.Bus.Send(new BC.Manifest.LoadSheet.Command.OpenLoadSheet(load, new LoadSheetInfo(BC.Location.Location.DefaultLocation, "7", 4, false, 1, default, default,
			Time.Today, new AbsoluteStart(Time.NowTime.Add(TimeSpan.FromMinutes(30))), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		var board = new ManifestController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(board.RenderHeader(), board.Render());
		Assert.Contains("Waivers", render().InnerText);
		Click(board.RenderLoadTimeline, "| 4");
		// no tandem selected: an empty slot takes nobody
		Assert.DoesNotContain(All(render()), n => n.ExtendedClick != null);

		All(render()).Last(n => n.InnerText.Contains("Dora") && n.Children.Count > 0 && n.Children[0].Click != null).Children[0].Click!();
		All(render()).First(n => n.ExtendedClick != null).ExtendedClick!(new KeyInfo());

		var jump = Assert.IsType<TandemJumpInfo>(Assert.Single(LoadSheetProjection.Instance[load]!.ScheduledJumps).Jump);
		Assert.Equal(("Dora", "Lind"), (jump.Student.FirstName, jump.Student.LastName));
		store.Open();
		Assert.Equal("Lind", Assert.IsType<TandemJumpInfo>(Assert.Single(LoadSheetProjection.Instance[load]!.ScheduledJumps).Jump).Student.LastName);
	}
}
