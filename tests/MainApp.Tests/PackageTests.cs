/*
 * Drives the package screen through its rendered virtual DOM and checks the package and
 * package-group projections. The Ui helpers find nodes by label, text or title and call their
 * handlers. Each test gets its own TestStore, and store.Open plays the restart: the projections
 * are read again afterwards. Add icons carry only a title, so ClickTitled tells them apart by
 * position.
 */
using ACL.UI.React;
using BC;
using BC.Package.Package;
using BC.Package.PackageGroup;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class PackageTests
{
	[Fact]
	public void PackageAndGroupWithPrice_SurviveRestart()
	{
		using var store = new TestStore();
		var controller = new PackageController();
		// Builds a fresh tree on each call. The helpers receive this function, not a tree, so
		// every step sees the nodes as the last handler left them.
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		// The first Add icon opens a new package form.
		ClickTitled(render, "Add", 0);
		TypeInBothLanguages(render, "Name", "Gold");
		TypeInBothLanguages(render, "Description", "Photos and video");
		// The Photo and Video fields each appear twice, once per camera. Index 0 of Photo is the
		// hand cam and index 1 of Video is the outside cam, which gives hand cam (true, false) and
		// outside cam (false, true).
		Type(render, "Photo", "true", 0);
		Type(render, "Video", "true", 1);
		Click(render, "Apply");
		var package = Assert.Single(PackageProjection.Instance);
		// Name and Description are multi-language values, so they are cast to string to compare
		// them.
		Assert.Equal(("Gold", "Photos and video", new PhotoVideoInfo(true, false), new PhotoVideoInfo(false, true)),
			((string)package.PackageInfo.Name, (string)package.PackageInfo.Description, package.PackageInfo.HandCam, package.PackageInfo.OutsideCam));

		ClickTitled(render, "Add", 1);
		Click(render, "Package group");
		TypeInBothLanguages(render, "Name", "Standard");
		// The third Add icon belongs to the group form and adds a price row. Clicking "Gold" picks
		// that package, and Gross sets its price to 49.
		ClickTitled(render, "Add", 2);
		Click(render, "Gold");
		Type(render, "Gross", "49");
		Click(render, "Apply");
		var group = Assert.Single(PackageGroupProjection.Instance);
		var price = Assert.Single(group.PackageGroupInfo.PackagePrices);
		Assert.Equal(("Standard", package.PackageID, 49m), ((string)group.PackageGroupInfo.Name, price.PackageID, price.Price.GrossAmount));
		Assert.True(Shows(render(), "Standard"));

		Click(render, "Disable"); // the group's, the last in the list
		Assert.True(Assert.Single(PackageGroupProjection.Instance).IsDisabled);
		// A disabled group is no longer listed.
		Assert.False(Shows(render(), "Standard"));

		// After the reopen, the package keeps its camera settings and stays enabled, while the
		// group stays disabled with its price.
		store.Open();
		package = Assert.Single(PackageProjection.Instance);
		Assert.Equal(("Gold", false, new PhotoVideoInfo(false, true)), ((string)package.PackageInfo.Name, package.IsDisabled, package.PackageInfo.OutsideCam));
		group = Assert.Single(PackageGroupProjection.Instance);
		price = Assert.Single(group.PackageGroupInfo.PackagePrices);
		Assert.Equal(("Standard", true, package.PackageID, 49m), ((string)group.PackageGroupInfo.Name, group.IsDisabled, price.PackageID, price.Price.GrossAmount));
	}

	[Fact]
	public void GroupWithoutPackage_IsRefused()
	{
		using var store = new TestStore();
		var controller = new PackageController();
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		// Opens a group form and applies it without any package price, which must show the message
		// and store no group.
		ClickTitled(render, "Add", 1);
		Click(render, "Package group");
		TypeInBothLanguages(render, "Name", "Empty");
		Click(render, "Apply");
		Assert.True(Shows(render(), "Needs at least 1 package"));
		Assert.Empty(PackageGroupProjection.Instance);
	}

	/// <summary>Types <paramref name="text"/> into a multi-language field in German and in English (the form wants both).</summary>
	private static void TypeInBothLanguages(Func<VNode> render, string label, string text)
	{
		// DE and EN switch the field's language, and each language gets the same text.
		Click(render, "DE");
		Type(render, label, text);
		Click(render, "EN");
		Type(render, label, text);
	}

	/// <summary>Clicks the <paramref name="index"/>-th icon button titled <paramref name="title"/>.</summary>
	private static void ClickTitled(Func<VNode> render, string title, int index) =>
		All(render()).Where(n => n.Click != null && n.Attributes.GetValueOrDefault("title") == title).ElementAt(index).Click!();
}
