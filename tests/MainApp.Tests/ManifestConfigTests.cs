/*
 * Drives each manifest config form through its rendered nodes, typing and pressing Apply as a user
 * would, then checks ConfigProjection right away and again after the store is reopened. Each form
 * gets a getter for its own section of ConfigProjection.Instance, so it reads the current values
 * on every render. Read gathers one value per section, so a single tuple assertion covers all five
 * tabs. A second test types an out-of-range latitude and checks that nothing is applied.
 */
using ACL.UI.React;
using ACL.Units;
using BC.Manifest.Config;
using MainApp.Manifest.Controller.Backend.ConfigView;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The manifest config tabs (manifest, custom jumps, load view, program functions, rigs), driven form by form.</summary>
public class ManifestConfigTests
{
	/// <summary>
	/// Rebuilds the form body and its buttons on every call, so the Ui helpers always search the
	/// tree as it is after the latest change.
	/// </summary>
	static Func<VNode> Screen<TInfo>(ConfigForm<TInfo> form) where TInfo : BC.Config.IConfigInfo =>
		() => DOM.Div(form.Render(), form.RenderButtons());

	/// <summary>Types into the number input of a field with a unit select (which <see cref="Ui.Field"/> skips, having two inputs).</summary>
	static void TypeNumber(Func<VNode> render, string label, string text, int index = 0) =>
		All(render()).Where(n => n.Children.Any(c => c.InnerText.Trim() == label) && All(n).Any(c => c.Change != null))
			.Select(n => All(n).First(c => c.Change != null)).Distinct().ElementAt(index).Change!(text);

	/// <summary>
	/// The second tuple value is the first AFF definition's full name, and the last is the third
	/// rig's weight.
	/// </summary>
	static (decimal, string, int, bool, Weight) Read(ConfigProjection config) =>
		(config.ManifestConfig.Latitude, config.CustomJumpTypesConfig.AffDefinitions[0].FullName, config.LoadViewerConfig.LoadsheetCount,
			config.ProgramConfig.DisableWeight, config.RigConfig.Rigs[2].Weight);

	[Fact]
	public void EachTab_ChangesItsSection_SurvivesRestart()
	{
		using var store = new TestStore();
		var manifest = Screen(new ManifestForm(() => ConfigProjection.Instance.ManifestConfig));
		var customJumps = Screen(new CustomJumpTypesForm(() => ConfigProjection.Instance.CustomJumpTypesConfig));
		var loadView = Screen(new LoadViewerForm(() => ConfigProjection.Instance.LoadViewerConfig));
		var programFunctions = Screen(new ProgramFunctionsForm(() => ConfigProjection.Instance.ProgramConfig));
		var rigs = Screen(new RigForm(() => ConfigProjection.Instance.RigConfig));
		// These are the values of a fresh store, and the steps below change each one.
		Assert.Equal((51.16m, "AFF Level 1", 4, false, new Weight(25, WeightUnit.kg)), Read(ConfigProjection.Instance));

		Type(manifest, "Latitude", "47.5");
		Click(manifest, "Apply");
		Type(customJumps, "Full name", "AFF Level One");
		Click(customJumps, "Apply");
		Assert.Single(All(loadView()), n => n.Text == "Sport jump"); // once, not once per alias (Sport, DashTwo, Skydiver)
		Type(loadView, "Number of upcoming loads", "6");
		Click(loadView, "Apply");
		Type(programFunctions, "Disable weight", "true");
		Click(programFunctions, "Apply");
		// Index 2 picks the third Weight input, which matches Rigs[2] in Read.
		TypeNumber(rigs, "Weight", "30", 2);
		Click(rigs, "Apply");

		var expected = (47.5m, "AFF Level One", 6, true, new Weight(30, WeightUnit.kg));
		Assert.Equal(expected, Read(ConfigProjection.Instance));
		Assert.Equal(4000m, ConfigProjection.Instance.ManifestConfig.DefaultAltitude.Value);

		// Reopening must rebuild the applied values, and renaming an AFF level keeps all seven
		// definitions.
		store.Open();
		Assert.Equal(expected, Read(ConfigProjection.Instance));
		Assert.Equal(7, ConfigProjection.Instance.CustomJumpTypesConfig.AffDefinitions.Count);
	}

	[Fact]
	public void LatitudeOutOfRange_IsRefused()
	{
		using var store = new TestStore();
		var manifest = Screen(new ManifestForm(() => ConfigProjection.Instance.ManifestConfig));

		Type(manifest, "Latitude", "100");
		Assert.True(Shows(manifest(), "latitude has to be smaller than 90"));
		var apply = All(manifest()).First(n => n.InnerText.Trim() == "Apply");
		// At 100 the Apply button is disabled and has no click handler, so the latitude keeps its
		// starting 51.16.
		Assert.True(apply.Attributes.ContainsKey("disabled"));
		Assert.Null(apply.Click);
		Assert.Equal(51.16m, ConfigProjection.Instance.ManifestConfig.Latitude);
	}
}
