/*
 * Edits the weight of each configured rig, with one sub-form per rig built from the current
 * config's rig list. Render stacks one row per sub-form. GetNewConfig collects each sub-form's rig
 * into a new array in the same order. A rig's type is copied through unchanged, so only its weight
 * is editable.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.Manifest;
using BC.Manifest.Config;
using static BC.Manifest.Config.ConfigProjection;
using static BC.Tr;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.DOM;
using static ACL.NUI.Styles;

namespace MainApp.Manifest.Controller.Backend.ConfigView
{
	internal class RigForm : ConfigForm<RigConfigInfo>
	{
		private FormList<SingleRigForm> Rigs;

		public RigForm( System.Func<RigConfigInfo> getConfig ) : base( getConfig )
		{
			Rigs = new FormList<SingleRigForm>( () =>
				getConfig().Rigs.Select( r => new SingleRigForm( r ) ) );
			RegisterForms( Rigs );
		}

		public override VNode Render()
		{
			return Div( ChildContainer & WFit, new[]
			{
				Col( Rigs.Select( r => r.Render() ) )
			} );
		}

		protected override RigConfigInfo GetNewConfig()
		{
			return new RigConfigInfo( (RecordMemberArray<Rig>) Rigs.Select( r => r.GetInfo() ).ToArray() );
		}

		private class SingleRigForm : Form
		{
			private readonly RigType RigType;
			private readonly WeightEditField Weight;

			public SingleRigForm( Rig rig ) : base( false )
			{
				RigType = rig.RigType;
				// The weight field uses the manifest's default weight unit, which is read from the
				// config projection when the sub-form is constructed.
				Weight = new WeightEditField( () => rig.Weight,
					Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit, null );
			}

			public VNode Render()
			{
				return Row( ItemsBaseline, new []
				{
					Text( RigType.ToString(), W40 ),
					Weight.Render( BC.Tr.Weight, W24 )
				} );
			}

			public Rig
				GetInfo()
			{
				return new Rig( RigType, Weight.Value );
			}
		}
	}
}
