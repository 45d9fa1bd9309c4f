/*
 * Drives the discount screen through its rendered tree, typing and clicking as a user would, and
 * checks what ModificationProjection holds. Screen renders header and body together so that
 * buttons from both can be found. It is called anew for each step, so every click sees the current
 * state. One test saves a percent discount and a weight-limited fee and compares them after a
 * restart; the other shows that bad input keeps Apply disabled and that an activation code is
 * saved without spaces and only once.
 */
using ACL.MUI;
using ACL.UI.React;
using ACL.Units;
using BC.Billing.Modification;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class DiscountTests
{
	static Func<VNode> Screen(DiscountController controller) => () => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

	/// <summary>Types the title in each language that the title field asks for.</summary>
	static void TypeTitle(Func<VNode> render, string title)
	{
		// The title is asked for in German and English; each language tab is clicked before typing
		// into it.
		foreach (var language in new[] { "DE", "EN" })
		{
			Click(render, language);
			Type(render, "Title", title);
		}
	}

	/// <summary>
	/// Single throws unless there is exactly one Apply button, so a screen without one fails the
	/// test instead of reading as enabled.
	/// </summary>
	static bool ApplyIsDisabled(VNode root) => All(root).Single(n => n.Tag == "button" && n.InnerText == "Apply").Attributes.ContainsKey("disabled");

	[Fact]
	public void DiscountAndFee_SurviveRestart()
	{
		using var store = new TestStore();
		var render = Screen(new DiscountController());

		Click(render, "Add discount");
		Type(render, "Group", "Season");
		TypeTitle(render, "Early bird");
		Type(render, "Discount in %", "true");
		Type(render, "Discount", "10");
		Click(render, "Type");
		Click(render, "Tandem");
		Click(render, "Apply");
		var discount = Assert.Single(ModificationProjection.Instance);
		var info = Assert.IsType<DiscountModificationInfo>(discount.Info);
		// The 10 typed as a percent is stored as 0.1.
		Assert.Equal(("Season", "Early bird", 0.1m, ModificationType.PercentDiscount), (info.Group, info.Title.ToString(), info.Alteration.AlterationValue, info.Alteration.ModificationType));
		Assert.Equal([DiscountType.Tandem], Assert.IsType<DiscountTypeRestriction>(info.Modifyable).ValidCouponTypes);
		Assert.True(Shows(render(), "-10.00%"));

		Click(render, "Add fee");
		Type(render, "Group", "Extras");
		TypeTitle(render, "Overweight");
		Type(render, "Fee", "25");
		Click(render, "Weight");
		Type(render, "Weight limit", "100");
		Click(render, "Apply");
		Assert.Equal(2, ModificationProjection.Instance.Count);
		var fee = Assert.IsType<FeeModificationInfo>(ModificationProjection.Instance.Last().Info);
		Assert.Equal((25m, new Weight(100, WeightUnit.kg)), (fee.Alteration.AlterationValue, Assert.IsType<FeeWeightRestriction>(fee.Modifyable).WeightLimit));
		Assert.IsType<AbsoluteAlteration>(fee.Alteration);
		// Snapshot taken before the restart for the comparison below.
		var before = ModificationProjection.Instance.ToArray();

		store.Open();
		var after = ModificationProjection.Instance.ToArray();
		Assert.Equal(before.Select(e => (e.ModificationID, e.Info.Title.ToString(), e.Info.Alteration, e.Info.StartDate, e.Info.EndDate, e.IsDisabled)),
			after.Select(e => (e.ModificationID, e.Info.Title.ToString(), e.Info.Alteration, e.Info.StartDate, e.Info.EndDate, e.IsDisabled)));
		// The restrictions are checked by cast: in the reopened projection the discount comes
		// first and the fee second.
		Assert.Equal([DiscountType.Tandem], ((DiscountTypeRestriction)after[0].Info.Modifyable).ValidCouponTypes);
		Assert.Equal(new Weight(100, WeightUnit.kg), ((FeeWeightRestriction)after[1].Info.Modifyable).WeightLimit);
	}

	[Fact]
	public void WrongInput_IsRefused()
	{
		using var store = new TestStore();
		var render = Screen(new DiscountController());

		Click(render, "Add discount");
		Type(render, "Group", "Season");
		Type(render, "Discount", "-5");
		Assert.True(Shows(render(), "Must not be negative"));
		Assert.True(ApplyIsDisabled(render()));

		TypeTitle(render, "Spring");
		// The discount still reads −5, so a title alone does not enable Apply.
		Assert.True(ApplyIsDisabled(render()));
		Type(render, "Discount", "5");
		Type(render, "Activation code", "SPRING 24");
		Click(render, "Apply");
		// The space typed in the code is removed before saving.
		Assert.Equal("SPRING24", ((DiscountModificationInfo)Assert.Single(ModificationProjection.Instance).Info).CouponInfo.ActivationCode);

		Click(render, "Add discount");
		TypeTitle(render, "Spring again");
		Type(render, "Discount", "5");
		Type(render, "Activation code", "spring24");
		Click(render, "Apply");
		// A code that differs only in case from the saved one is not saved as a second discount.
		Assert.Single(ModificationProjection.Instance);
	}
}
