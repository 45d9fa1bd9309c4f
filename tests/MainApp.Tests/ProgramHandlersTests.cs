using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ACL.ContextComponents.UserManagement.BC.Role;
using ACL.ContextComponents.UserManagement.BC.Role.Command;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ES;
using ACL.ES.Converters;
using ACL.Sys;
using ACL.Units;
using BC.Manifest.SchoolTandem;
using AttachmentFile = BC.Message.Attachment.File.AttachmentFile;
using GarreMex.Waiver.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MainApp.Tests;

/// <summary>The program's own HTTP handlers and its waiver import, on a started program: an attachment is served, the JumpRun
/// customer file is replaced by an upload, and the waivers of the waiver server come in as school tandems.</summary>
public class ProgramHandlersTests
{
	[Fact]
	public async Task Attachments_JumpRunUpload_AndWaiverImport_WorkOnTheStartedProgram()
	{
		// as StartTests: a drop zone whose texts are English, as the other tests read them
		var folder = Directory.CreateTempSubdirectory("mainapp-handlers").FullName;
		var (workingFolder, dataFolder) = (Environment.CurrentDirectory, StoreHelper.DataFolder);
		(Environment.CurrentDirectory, StoreHelper.DataFolder) = (folder, Path.Combine(folder, "data"));
		var jrdata = Path.Combine(folder, "Customers.gz");
		File.WriteAllBytes(jrdata, CustomerFile(1042, "Ann"));
		var waiverID = AggregateID<SchoolTandem>.Create();
		using var waiverServer = ServeWaivers(Ui.FreePort(), waiverID, out var waiverUrl);
		var app = new Application(["--port", Ui.FreePort().ToString(), "--customer", "Sysavia", "--RootUrl", "http://127.0.0.1/", "--jrdata", jrdata, "--waiverUrl", waiverUrl]);
		try
		{
			Assert.True(app.Start());
			var url = app.GetRunningWebServer().PrimaryListener.Url;
			using var http = new HttpClient();

			// attachments: a stored file is served, an unknown name is not
			Directory.CreateDirectory(AttachmentFile.AttachmentsFolder);
			File.WriteAllBytes(Path.Combine(AttachmentFile.AttachmentsFolder, "photo.png"), [1, 2, 3]);
			Assert.Equal([1, 2, 3], await http.GetByteArrayAsync(url + "attachments/photo.png"));
			Assert.False((await http.GetAsync(url + "attachments/missing.png")).IsSuccessStatusCode);

			// jrcustomer: the upload of a user who may manage persons replaces the customer file, which is read again; no one else's
			Assert.Equal("Ann", Assert.Single(JRImport.Customer.List!).FirstName);
			var role = AggregateID<Role>.Create();
			Application.Bus.Send(new CreateRole(role, new RoleInfo("Office", [BC.Permission.ManagePersons])));
			Application.Bus.Send(new RegisterUser(AggregateID<User>.Create(), "office", "secret12", "secret12", [role]));
			Application.Bus.Send(new RegisterUser(AggregateID<User>.Create(), "guest", "secret12", "secret12", []));
			foreach (var login in new[] { null, "guest:secret12", "office:wrong" })
			{
				http.DefaultRequestHeaders.Authorization = login == null ? null : new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login)));
				Assert.Equal(HttpStatusCode.Unauthorized, (await http.PostAsync(url + "jrcustomer", new ByteArrayContent(CustomerFile(2077, "Ben")))).StatusCode);
			}
			Assert.Equal(CustomerFile(1042, "Ann"), File.ReadAllBytes(jrdata));
			http.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("office:secret12")));
			var upload = await http.PostAsync(url + "jrcustomer", new ByteArrayContent(CustomerFile(2077, "Ben")));
			Assert.Equal("ok", await upload.Content.ReadAsStringAsync());
			Assert.True(await Eventually(() => JRImport.Customer.List is [{ FirstName: "Ben", JumpRunNo: 2077 }]));

			// waiver import: the loop fetches the server's waivers and imports them
			Assert.True(await Eventually(() => SchoolTandemProjection.Instance.Any(w => w.SchoolTandemID == waiverID)));
			Assert.Equal("Lindqvist", SchoolTandemProjection.Instance.Single(w => w.SchoolTandemID == waiverID).WaiverEntry.LastName);
		}
		finally
		{
			app.Stop();
			JRImport.Customer.List = null;
			(Environment.CurrentDirectory, StoreHelper.DataFolder) = (workingFolder, dataFolder);
			try { Directory.Delete(folder, true); } catch (IOException) { }
		}
	}

	static byte[] CustomerFile(int number, string firstName)
	{
		using var file = new MemoryStream();
		using (var zip = new GZipStream(file, CompressionMode.Compress))
			zip.Write(Encoding.UTF8.GetBytes($$"""[{ "JumpRunNo": {{number}}, "FirstName": "{{firstName}}", "LastName": "Lee", "TotalBalance": -35.5 }]"""));
		return file.ToArray();
	}

	/// <summary>A waiver server that answers every request for waivers with one signed tandem waiver.</summary>
	static HttpListener ServeWaivers(int port, AggregateID<SchoolTandem> id, out string url)
	{
		url = $"http://127.0.0.1:{port}/";
		var listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		var waiver = new WaiverEntry<AggregateID<SchoolTandem>>(id, WaiverType.Tandem, DateTimeOffset.UtcNow, WaiverStatus.Valid, false,
			DateTimeOffset.UtcNow, false, Time.Today, "Greta", "Lindqvist", new Weight(70), default, default, new DateOnly(1992, 3, 4),
			null, "Uppsala", null, null, "SE", null, null, "greta@example.org", null, null, false, false, false, false);
		var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new[] { waiver }, new AggregateIDConverter<SchoolTandem>(), new StringEnumConverter()));
		_ = Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				var context = await listener.GetContextAsync();
				if (context.Request.Url!.AbsolutePath == "/api/waivers") context.Response.OutputStream.Write(json);
				else context.Response.StatusCode = 404;
				context.Response.Close();
			}
		});
		return listener;
	}

	static async Task<bool> Eventually(Func<bool> condition)
	{
		for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(100);
		return condition();
	}

}
