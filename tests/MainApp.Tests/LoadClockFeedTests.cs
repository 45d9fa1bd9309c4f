/*
 * Runs the load-clock feed once against an HttpListener of its own. A test store gets one aircraft
 * and three of its load sheets around the current time. The private static feed method is invoked
 * by reflection with the listener's URL and a secret, and the first request the listener receives
 * is read and parsed as JSON.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using ACL.ES;
using ACL.Sys;
using BC.Manifest.Aircraft;
using BC.Manifest.Aircraft.Command;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using Newtonsoft.Json.Linq;

namespace MainApp.Tests;

/// <summary>
/// The load-clock feed (Application.SendLoadUpdatesAsync, started by the program when loadClockUrl and loadClockSecret are set):
/// it posts the next load of each aircraft with its free slots, and counts the loads already gone, to the hangar clock (a small
/// HTTP server of the test).
/// </summary>
public class LoadClockFeedTests
{
	[Fact]
	public async Task NextLoadPerAircraft_PostedToTheClock()
	{
		using var store = new TestStore();
		var caravan = AggregateID<Aircraft>.Create();
		store.Bus.Send(new RegisterAircraft(caravan, new("Caravan", "C", "N123", "C208", "#000000", "#FFFFFF", 4, 1, new ACL.Units.Weight(1000),
			new ACL.Units.Weight(2000), TimeSpan.FromMinutes(-20), TimeSpan.FromMinutes(-10), TimeSpan.FromMinutes(25), null)));
		void Open(string code, TimeOnly start) => store.Bus.Send(new OpenLoadSheet(AggregateID<LoadSheet>.Create(), new LoadSheetInfo(
			AggregateID<BC.Location.Location>.Create(), code, 4, false, 1, default, default, Time.Today, new AbsoluteStart(start), TimeSpan.FromMinutes(20), new AircraftIDLink(caravan))));
		var now = Time.NowTime;
		// Load 6 started 30 minutes ago while loads 7 and 8 lie ahead, so the body is expected to
		// count load 6 as preceding and to list only load 7, the nearest one.
		Open("6", now.Add(TimeSpan.FromMinutes(-30)));
		Open("7", now.Add(TimeSpan.FromMinutes(30)));
		Open("8", now.Add(TimeSpan.FromMinutes(60)));

		var bodies = new ConcurrentQueue<(string Secret, string Body)>();
		// HttpListener prefixes must end in a slash; the feed posts to the path clock beneath it.
		var url = $"http://127.0.0.1:{Ui.FreePort()}/";
		using var listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		var received = Task.Run(async () =>
		{
			// Only one request is accepted, so the single-body assertion sees just the first post.
			var context = await listener.GetContextAsync();
			using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
			bodies.Enqueue((context.Request.Headers[GarreMex.SpacelandClock.SpacelandClockClient.SecretHeader]!, await reader.ReadToEndAsync()));
			context.Response.StatusCode = 200;
			context.Response.Close();
		});

		_ = (Task)typeof(Application).GetMethod("SendLoadUpdatesAsync", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [url + "clock", "s3cret"])!;
		// If no request comes within 20 seconds, WhenAny returns the delay task and the assertion
		// fails instead of hanging.
		Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(20))));

		var (secret, body) = Assert.Single(bodies);
		var json = JObject.Parse(body);
		Assert.Equal(("s3cret", 1), (secret, (int)json["precedingLoads"]!));
		var load = (JObject)Assert.Single((JArray)json["loads"]!);
		// Four free slots follow from a capacity of four with no jumps booked.
		Assert.Equal((7, 4, 2, "Caravan-N123"), ((int)load["loadNr"]!, (int)load["remainingSlots"]!, (int)load["state"]!, (string?)load["planeName"]));
	}
}
