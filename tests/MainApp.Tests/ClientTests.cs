using BC.Webshop.Client;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class ClientTests
{
	[Fact]
	public void OpenChangeDisableClose_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = new ClientController().Render;

		Click(render, "New");
		Type(render, "Name", "Airline");
		Type(render, "Description", "Crew training");
		Click(render, "Save");
		var entry = Assert.Single(ClientProjection.Instance.AllClients);
		Assert.Equal(("Airline", "Crew training", true), ((string)entry.ClientInfo.Name, (string)entry.ClientInfo.Description, entry.IsEnabled));

		Click(render, "Airline");
		Type(render, "Name", "Airline Ltd");
		Click(render, "Save");
		Click(render, "Airline Ltd");
		Click(render, "Disable");
		Click(render, "Airline Ltd");
		Click(render, "Delete");
		entry = Assert.Single(ClientProjection.Instance.AllClients);
		Assert.Equal(("Airline Ltd", false, true), ((string)entry.ClientInfo.Name, entry.IsEnabled, entry.IsClosed));

		store.Open();
		var after = Assert.Single(ClientProjection.Instance.AllClients);
		Assert.Equal((entry.ClientID, entry.ClientInfo, entry.IsEnabled, entry.IsClosed), (after.ClientID, after.ClientInfo, after.IsEnabled, after.IsClosed));
	}

	[Fact]
	public void EmptyName_IsRefused()
	{
		using var store = new TestStore();
		var render = new ClientController().Render;

		Click(render, "New");
		Type(render, "Description", "No name");
		Click(render, "Save");
		Assert.True(Shows(render(), "A client needs a name"));
		Assert.Empty(ClientProjection.Instance);
	}
}
