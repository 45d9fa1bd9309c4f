/*
 * Drives the tabs of the webshop's config screen as a user would. Each test renders one form with
 * its buttons, types into labelled fields, clicks Apply and reads ConfigProjection.Instance to see
 * what was applied. TestStore.Open reloads the store file, so the checks after it show that the
 * values come back from stored events and not from memory. The refusal tests type a bad value,
 * then check the shown message, the disabled Apply button and that the projection still holds its
 * fresh-store value.
 */
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Config;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The tabs of the webshop's config screen, each driven through its form and its Apply button.</summary>
public class WebshopConfigTests
{
	/// <summary>
	/// Returns a function instead of a tree, so each Ui helper renders again and sees the form's
	/// state after the previous step. The form and its buttons sit under one div, so one search
	/// finds both the fields and Apply.
	/// </summary>
	static Func<VNode> Screen<TInfo>(ConfigForm<TInfo> form) where TInfo : BC.Config.IConfigInfo
		=> () => DOM.Div(form.Render(), form.RenderButtons());

	/// <summary>
	/// Single fails the test when there is no Apply button or more than one, so a render that drops
	/// or doubles the button fails here and does not read the wrong one.
	/// </summary>
	static bool ApplyIsDisabled(VNode root) =>
		All(root).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled");

	[Fact]
	public void SelfScheduling_ChangedThroughTheForm_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = Screen(new SelfSchedulingConfigForm(() => ConfigProjection.Instance.SelfSchedulingConfig));

		Assert.Equal(7, All(render()).Count(n => n.Text == "Allowed")); // one row per action (Schedule, Change, Cancel have a second name each)
		Type(render, "Terms of service", "https://dz.example/tos");
		// "2.00:00" is read in TimeSpan's d.hh:mm form as 2 days, which is the
		// TimeSpan.FromDays(2) checked below.
		Type(render, "Validity of e-mail links", "2.00:00");
		// The index picks the n-th field labelled "Allowed" in render order. The int value of
		// SchedulePermitType.Change is used as that index, so the test relies on the rows
		// following the enum's order.
		Type(render, "Allowed", "true", (int)SchedulePermitType.Change);
		Click(render, "Apply");

		var config = ConfigProjection.Instance.SelfSchedulingConfig;
		Assert.Equal(("https://dz.example/tos", TimeSpan.FromDays(2)), (config.Tos, config.EmailLinkTTL));
		Assert.True(config.IsAllowed(SchedulePermitType.Change));
		Assert.False(config.IsAllowed(SchedulePermitType.Schedule));
		// After a successful Apply the rendered text no longer holds "Apply" at all.
		Assert.False(Shows(render(), "Apply"));

		store.Open();
		config = ConfigProjection.Instance.SelfSchedulingConfig;
		Assert.Equal(("https://dz.example/tos", TimeSpan.FromDays(2)), (config.Tos, config.EmailLinkTTL));
		Assert.True(config.IsAllowed(SchedulePermitType.Change));
	}

	[Fact]
	public void SelfScheduling_WrongDuration_IsNotApplied()
	{
		using var store = new TestStore();
		var render = Screen(new SelfSchedulingConfigForm(() => ConfigProjection.Instance.SelfSchedulingConfig));

		Type(render, "Validity of payment links", "soon");
		Assert.True(Shows(render(), "Invalid value"));
		Assert.True(ApplyIsDisabled(render()));
		// Three days is the fresh store's payment link validity; the refused text "soon" left it
		// unchanged.
		Assert.Equal(TimeSpan.FromDays(3), ConfigProjection.Instance.SelfSchedulingConfig.PaymentLinkTTL);
	}

	[Fact]
	public void Comments_ChangedThroughTheForm_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = Screen(new CommentConfigForm(() => ConfigProjection.Instance.CommentConfig));

		Type(render, "Allowed sending notes to customer", "true");
		Type(render, "Title", "Note from the drop zone");
		Click(render, "Apply");

		var config = ConfigProjection.Instance.CommentConfig;
		Assert.True(config.AllowedSendingNotesToCustomer);
		Assert.Equal("Note from the drop zone", config.Title.GetValue(Languages.German));
		// Only the German title was typed. The English title must still equal the Default's, so
		// the form changes one language only.
		Assert.Equal(CommentConfig.Default.Title.GetValue(Languages.English), config.Title.GetValue(Languages.English));

		store.Open();
		config = ConfigProjection.Instance.CommentConfig;
		Assert.True(config.AllowedSendingNotesToCustomer);
		Assert.Equal("Note from the drop zone", config.Title.GetValue(Languages.German));
	}

	[Fact]
	public void Comments_EmptyTitle_IsRefusedOnlyWhileNotesGoToCustomers()
	{
		using var store = new TestStore();
		var render = Screen(new CommentConfigForm(() => ConfigProjection.Instance.CommentConfig));

		Type(render, "Allowed sending notes to customer", "true");
		// Notes to customers are switched on first, because the test's name ties the empty-title
		// rule to that switch. A single space counts as empty here.
		Type(render, "Title", " ");
		Assert.True(Shows(render(), "Must not be empty"));
		Assert.True(ApplyIsDisabled(render()));
		// The switch typed above is still off in the projection, so nothing from the refused form
		// was applied.
		Assert.False(ConfigProjection.Instance.CommentConfig.AllowedSendingNotesToCustomer);
	}

	[Fact]
	public void ICal_ChangedThroughTheForm_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = Screen(new ICalConfigForm(() => ConfigProjection.Instance.ICalConfigInfo));

		Type(render, "Send calendar invitation", "true");
		Type(render, "Title", "Tandem jump");
		// "2:00" is read as h:mm, which is the two hours checked in Check.
		Type(render, "Duration", "2:00");
		// OrderConfirmation is a checkbox named after the message kind; ticking it gives an EMails
		// list holding only that kind.
		Type(render, "OrderConfirmation", "true");
		Click(render, "Apply");

		// Reads the projection again on each call, so the call after Open sees the reloaded config
		// and not the object from before.
		void Check()
		{
			var config = ConfigProjection.Instance.ICalConfigInfo;
			Assert.True(config.SendICalInvite);
			Assert.Equal(("Tandem jump", TimeSpan.FromHours(2)), (config.Title.GetValue(Languages.German), config.AppointmentDuration));
			Assert.Equal([BC.Message.Template.MessageKind.OrderConfirmation], config.EMails);
		}
		Check();
		store.Open();
		Check();
	}
}
