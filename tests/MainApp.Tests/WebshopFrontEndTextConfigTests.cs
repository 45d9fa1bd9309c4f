/*
 * Changes one frontend text through its form and checks it in ConfigProjection before and after
 * TestStore.Open reloads the store. A second test shows that a blank text disables Apply and
 * leaves the Default in place.
 */
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Config;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The frontend-texts tab of the webshop's config screen, driven through its form and its Apply button.</summary>
public class WebshopFrontEndTextConfigTests
{
	static Func<VNode> Screen(FrontEndTextConfigForm form) => () => ACL.MUI.DOM.Div(form.Render(), form.RenderButtons());

	[Fact]
	public void FrontEndText_ChangedThroughTheForm_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = Screen(new FrontEndTextConfigForm(() => ConfigProjection.Instance.FrontEndTextConfig));

		// The test clicks the entry for "Change booking" before typing into the field under that
		// same label.
		Click(render, "Change booking");
		Type(render, "Change booking", "Get your link here");
		Click(render, "Apply");

		// The Modify key holds the "Change booking" text. Only German is checked, because that is
		// where the typed value is written.
		Assert.Equal("Get your link here", ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.Modify].GetValue(Languages.German));
		// PasswordReset still equals its Default, so changing one key leaves the other keys alone.
		Assert.Equal(FrontEndTextConfigInfo.Default[FrontEndTextType.PasswordReset], ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.PasswordReset]);

		store.Open();
		Assert.Equal("Get your link here", ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.Modify].GetValue(Languages.German));
	}

	[Fact]
	public void FrontEndText_EmptyText_IsNotApplied()
	{
		using var store = new TestStore();
		var render = Screen(new FrontEndTextConfigForm(() => ConfigProjection.Instance.FrontEndTextConfig));

		Click(render, "Change booking");
		Type(render, "Change booking", " ");
		Assert.True(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		// A single space is refused, so Modify still equals FrontEndTextConfigInfo.Default.
		Assert.Equal(FrontEndTextConfigInfo.Default[FrontEndTextType.Modify], ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.Modify]);
	}
}
