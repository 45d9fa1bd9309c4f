/*
 * A tag is added, renamed and disabled through TagController's header and list, as a user would
 * click them. The projection is checked after each step and again after the store is reopened. An
 * empty name must be refused with a message.
 */
using ACL.UI.React;
using BC.Tag;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class TagTests
{
	[Fact]
	public void OpenChangeDisable_SurvivesRestart()
	{
		using var store = new TestStore();
		var controller = new TagController();
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Add");
		Type(render, "Name", "VIP");
		TypeColor(render, "#ff0000");
		Click(render, "Apply");
		var entry = Assert.Single(TagProjection.Instance);
		Assert.Equal(("VIP", "#ff0000", false), (entry.Info.Name, entry.Info.Color, entry.IsDisabled));

		Click(render, "VIP");
		Type(render, "Name", "VIP guests");
		Click(render, "Apply");
		Click(render, "Disable");
		entry = Assert.Single(TagProjection.Instance);
		Assert.Equal(("VIP guests", true), (entry.Info.Name, entry.IsDisabled));
		// A disabled tag stays in the projection but leaves EnabledTags, and its row then offers
		// Enable.
		Assert.Empty(TagProjection.Instance.EnabledTags);
		Assert.True(Shows(render(), "Enable"));

		store.Open();
		// The entry rebuilt by replay must equal the one read before the reopen.
		Assert.Equal(entry, Assert.Single(TagProjection.Instance));
	}

	[Fact]
	public void EmptyName_IsRefused()
	{
		using var store = new TestStore();
		var controller = new TagController();
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Add");
		// A single space counts as empty.
		Type(render, "Name", " ");
		Click(render, "Apply");
		Assert.True(Shows(render(), "Must not be empty"));
		Assert.Empty(TagProjection.Instance);
	}

	/// <summary>The colour field has a text input and a colour picker: types into the text input.</summary>
	private static void TypeColor(Func<VNode> render, string color) =>
		All(render()).Last(n => n.Children.Any(c => c.InnerText.Trim() == "Color") && All(n).Any(c => c.Change != null))
			.Children.SelectMany(All).First(c => c.Change != null).Change!(color);
}
