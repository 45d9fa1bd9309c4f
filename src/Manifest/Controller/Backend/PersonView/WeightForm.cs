/*
 * Edits a person's weight in the configured default unit, warns when the value exceeds the
 * configured AffJump weight limit, and produces a WeighPerson command only when the value has
 * changed.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Manifest.Config;
using BC.Manifest.Person;
using static BC.Manifest.Person.PersonProjection;
using BC.Person.Command;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.DOM;
using static ACL.NUI.Styles;

namespace MainApp.Manifest.Controller.Backend.PersonView;

class WeightForm : ACL.MUI.Form.Form
{
	private readonly WeightEditField Weight;

	public WeightForm(PersonEntry entry) : base(false)
		=> Weight = new WeightEditField(getter: ()        => entry.CurrentWeight?.Weight ?? default,
		                                unit: Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit);

	public void SetWeight(Weight weight)
		=> Weight.Value = weight;

	public VNode Render()
	{
		var limit = Projection<ConfigProjection>.Instance.ManifestConfig.JumpEdit.AffJump.WeightLimit;
		// If no limit is configured, no warning appears; with a limit of 100 and a value of 105,
		// the attention text is shown.
		var violatesWeightLimit = limit.HasValue && Weight.Value > limit.Value;
		return Row(AlignItemsBaseline,
		           Weight.Render(_: Tr.Weight, Class: W28),
		           violatesWeightLimit
			           ? AttentionText(_: Tr.AffWeightLimit)
			           : null);
	}

	public ICommand? Apply(BC.Person.Person.Ref personID)
	    => HasChanged
		       ? new WeighPerson(PersonID: personID, weight: Weight.Value)
		       : null;

}
