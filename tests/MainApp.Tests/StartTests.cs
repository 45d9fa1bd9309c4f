/*
 * Starts the application itself on a free local port, with a temporary folder as working
 * directory, and reads the back office page over HTTP. A theory then checks, for each listed
 * customer name, that the setup screen lists a tandem product.
 */
using System.Net;
using System.Net.Sockets;

namespace MainApp.Tests;

public class StartTests
{
	[Fact]
	public async Task Program_ServesTheBackOfficeWithItsSidebar()
	{
		var folder = Directory.CreateTempSubdirectory("mainapp-start").FullName;
		var workingFolder = Environment.CurrentDirectory;
		Environment.CurrentDirectory = folder;
		var app = new Application(["--port", Ui.FreePort().ToString(), "--customer", "Sysavia", "--RootUrl", "http://127.0.0.1/"]);
		try
		{
			Assert.True(app.Start());
			using var http = new HttpClient();
			var page = await http.GetStringAsync(app.GetRunningWebServer().PrimaryListener.Url + "?backend");
			Assert.Contains("Manifest", page);
			Assert.Contains("Setup", page);
			Assert.Contains("Settings", page);
		}
		finally
		{
			// Stops the server before the working directory is restored and the temporary folder
			// is deleted with its contents.
			app.Stop();
			Environment.CurrentDirectory = workingFolder;
			Directory.Delete(folder, true);
		}
	}

	[Theory]
	[InlineData("Sysavia")]
	[InlineData("AlvaTro")]
	public async Task DropZoneStartedByItsName_SetsUpTandemProducts(string customer)
	{
		using var shop = new ShopBookingTests.Shop(customer);
		await shop.Open("?backend");
		await shop.Click("Setup");
		await shop.Click(ShopBookingTests.Shop.Say("Products", "Produkte"));
		Assert.True(shop.Shows(ShopBookingTests.Shop.Say("Tandem product", "Tandemprodukt")));
	}
}
