/*
 * Edits the program-wide feature switches, one boolean field per setting, and builds a new config
 * record from them. Each field gets a lambda that reads its starting value from the current
 * config. Render lays the fields out and nests the half-sheet and AFF sub-options under their
 * parent switch. It also adds a button that issues a person-reordering command. GetNewConfig
 * rebuilds the whole nested config from every field's current value. Saving is therefore only
 * correct if each field goes back into the same constructor position it was read from.
 */
using ACL.ES;
using ACL.UI.React;
using BC.Manifest.Config;
using static BC.Manifest.Person.PersonProjection;
using BC.Manifest.Person;
using BC.Person;
using BC.Person.Command;
using System;
using System.Linq;
using ProgramFunctionsConfig = BC.Manifest.Config.ProgramFunctionsConfigInfo;
using DirectWebshopOrderManifestConfig = BC.Manifest.Config.DirectWebshopOrderManifestConfig;
using HalfSheetConfig = BC.Manifest.Config.HalfSheetConfig;
using ACL.MUI.Form;
using static BC.Manifest.Config.ProgramFunctionsConfigInfo;
using static ACL.MUI.DOM;
using static ACL.MUI.BasicStyles;
using static ACL.NUI.Styles;
using static ACL.MUI.T;
using static ACL.Sys.InternationalString;
using ACL.MUI;

namespace MainApp.Manifest.Controller.Backend.ConfigView
{
	/// <summary>
	/// Each field is handed a lambda over the inherited GetConfig rather than a plain value, so it
	/// reads through the getter the base form was given.
	/// </summary>
	internal class ProgramFunctionsForm : ConfigForm<ProgramFunctionsConfig>
	{
		private readonly BoolEditField DisableWeight;

		/// <summary>
		/// The UseHalfSheets validator also reads this field, so the two switches are checked
		/// against each other.
		/// </summary>
		private readonly BoolEditField UseWebshopOrders;

		private readonly BoolEditField UseHalfSheets;
		private readonly BoolEditField EnableClass;
		private readonly BoolEditField EnableRequests;
		private readonly BoolEditField EnableIDCheck;
		private readonly BoolEditField EnableCreditCardCheck;
		private readonly BoolEditField EnableClassRepetitionRequests;
		private readonly BoolEditField SameGroupNumberOnSplit;
		private readonly BoolEditField HideCreateNewGroupButton;
		private readonly BoolEditField HideAltitude;

		private readonly BoolEditField UseAffCheckIn;
		private readonly BoolEditField EnableAffRequests;
		private readonly BoolEditField ShowWithLicenseInsteadOfPermit;

		private readonly BoolEditField UseGroundSchool;

		private readonly BoolEditField ShowNickName;
		private readonly BoolEditField ShowEmailAddress;
		private readonly BoolEditField ShowPhoneNumber;
		private readonly BoolEditField ShowOrganization;
		private readonly BoolEditField ShowAvailableTickets;
		private readonly BoolEditField HasAvailableTickets;
		private readonly BoolEditField HasUnpaidTickets;
		private readonly BoolEditField HasAccountBalance;

		public ProgramFunctionsForm( System.Func<ProgramFunctionsConfig> getConfig ) : base( getConfig )
		{
			DisableWeight = new BoolEditField( () => GetConfig().DisableWeight, null );

			UseWebshopOrders = new BoolEditField( () => GetConfig().WebshopManifest.UseWebshopOrders, null );

			// Marks the half-sheet switch as erroneous when it is on while webshop orders are also
			// on. For example, b = true with UseWebshopOrders.Value = true gives
			// ErroneousState.True, and every other combination gives False. The check uses the
			// other field's live value, not the saved config.
			UseHalfSheets =
				new BoolEditField( () => GetConfig().Halfsheet.UseHalfsheets,
					b => ( b && UseWebshopOrders.Value ) ? ErroneousState.True : ErroneousState.False );
			EnableClass = new BoolEditField( () => GetConfig().Halfsheet.EnableClass, null );
			EnableRequests = new BoolEditField( () => GetConfig().Halfsheet.EnableRequests, null );
			EnableIDCheck = new BoolEditField( () => GetConfig().Halfsheet.EnableIDCheck, null );
			EnableCreditCardCheck = new BoolEditField( () => GetConfig().Halfsheet.EnableCreditCardCheck, null );
			EnableClassRepetitionRequests =
				new BoolEditField( () => GetConfig().Halfsheet.EnableClassRepetitionRequests, null );
			SameGroupNumberOnSplit = new BoolEditField( () => GetConfig().Halfsheet.SameGroupNumberOnSplit, null );
			HideCreateNewGroupButton = new BoolEditField( () => GetConfig().Halfsheet.HideCreateNewGroupButton, null );
			HideAltitude = new BoolEditField( () => GetConfig().Halfsheet.HideAltitude, null );

			UseAffCheckIn = new BoolEditField( () => GetConfig().AffCheckIn.UseAffCheckIn, null );
			EnableAffRequests = new BoolEditField( () => GetConfig().AffCheckIn.EnableRequests, null );
			ShowWithLicenseInsteadOfPermit =
				new BoolEditField( () => GetConfig().AffCheckIn.ShowWithLicenseInsteadOfPermit, null );

			UseGroundSchool = new BoolEditField( () => GetConfig().GroundSchool.UseGroundSchool, null );

			// The Show* fields hold the negation of the stored Hide* flags. A stored HideNickName
			// of true therefore appears as ShowNickName false, and GetNewConfig negates the value
			// again on save.
			ShowNickName = new BoolEditField( () => !GetConfig().PersonController.TableColumns.HideNickName, null );
			ShowEmailAddress = new BoolEditField( () => !GetConfig().PersonController.TableColumns.HideEmailAddress,
				null );
			ShowPhoneNumber =
				new BoolEditField( () => !GetConfig().PersonController.TableColumns.HidePhoneNumber, null );
			ShowOrganization =
				new BoolEditField( () => !GetConfig().PersonController.TableColumns.HideOrganization, null );
			ShowAvailableTickets =
				new BoolEditField( () => !GetConfig().PersonController.TableColumns.HideAvailableTickets, null );
			// Deletion preventers are stored and edited as they are, without inversion.
			HasAvailableTickets =
				new BoolEditField( () => GetConfig().PersonController.DeletionPreventers.HasAvailableTickets, null );
			HasUnpaidTickets =
				new BoolEditField( () => GetConfig().PersonController.DeletionPreventers.HasUnpaidTickets, null );
			HasAccountBalance =
				new BoolEditField( () => GetConfig().PersonController.DeletionPreventers.HasAccountBalance, null );
		}


		/// <summary>
		/// The sub-option blocks are only emitted when their parent field's Value is true, and null
		/// stands in the VNode? arrays when a block is left out. Sub-fields that are not rendered
		/// keep their values, and GetNewConfig still writes them.
		/// </summary>
		public override VNode Render()
		{
			// GetScrambleCommand is passed as a method group, not called here. A fresh random
			// order is built each time the button's delegate is invoked rather than once when the
			// form renders.
			return Div( WidthFitContent, new VNode?[]
			{
				Div( ChildContainer, new VNode?[]
				{
					DisableWeight.Render( BC.Tr.DisableWeight ),
					UseWebshopOrders.Render( BC.Tr.UseWebshopOrdersToManifest ),
					UseHalfSheets.Render( BC.Tr.TandemCheckIn ),
					UseHalfSheets.Value
						? Div( ML8, new VNode?[]
						{
							EnableClass.Render( Enable2( BC.Tr.TandemClass ) ),
							EnableRequests.Render( Enable2( BC.Tr.Requests ) ),
							EnableIDCheck.Render( Enable2( BC.Tr.CheckID ) ),
							EnableCreditCardCheck.Render( Enable2( BC.Tr.CheckCreditCard ) ),
							EnableClassRepetitionRequests.Render( Enable2( BC.Tr.RepeatClass ) ),
							SameGroupNumberOnSplit.Render( BC.Tr.SameGroupNumberOnSplit ),
							HideCreateNewGroupButton.Render( BC.Tr.HideCreateNewGroupButton ),
							HideAltitude.Render( T( "Hide altitude", "Höhe verstecken" ) )
						} )
						: null,
					UseAffCheckIn.Render( BC.Tr.AffCheckIn ),
					UseAffCheckIn.Value
						? Div( ML8, new []
						{
							EnableAffRequests.Render( Enable2( BC.Tr.Requests ) ),
							ShowWithLicenseInsteadOfPermit.Render( T( "Show people with only license and no permit",
								"Personen mit nur einer Lizenz anzeigen" ) )
						} )
						: null,
					UseGroundSchool.Render( BC.Tr.GroundSchool )
				} ),
				Div( ChildContainer, new VNode?[]
				{
					H3( T( "Person Controller", "Personenübersicht" ) ),
					Div( new VNode?[]
					{
						H4( T( "Show in overview", "In Gesamtübersicht anzeigen" ) ),
						ShowEmailAddress.Render( EmailAddress ),
						ShowPhoneNumber.Render( PhoneNumber )
					} ),
					Div( new VNode?[]
					{
						H4( T( "Prevent person deletion if they have:", "Löschen von Personen verhindern wenn vorhanden:" ) ),
						HasAvailableTickets.Render( BC.Tr.AvailableTickets ),
						HasUnpaidTickets.Render( BC.Tr.UnpaidTickets ),
						HasAccountBalance.Render( BC.Tr.AccountBalance )
					} ),
					Row( ItemsBaseline, new []
					{
						Button( T( "Scramble people", "Personen neu ordnen" ),
							ButtonType.Primary, GetScrambleCommand ),
						Text( T( "(useful for a change in recommended staff order)",
							"(nützlich für Abwechslung bei vorgeschlagenen Mitarbeitern bei Sprüngen)" ) )
					} )
				} )
			} );
		}

		/// <summary>
		/// Builds a command that gives every person in the projection a new random order. Each ID
		/// is paired with a random int, the pairs are sorted by that int, and only the IDs are
		/// kept. If IDs A, B and C draw 7, 2 and 5, the result is B, C, A. OrderBy is stable, so
		/// equal draws keep the projection's order.
		/// </summary>
		CommandAction
			GetScrambleCommand()
		{
			var random = new System.Random();
			var peopleIDs = Projection<PersonProjection>.Instance.Select( p => ( p.PersonID, ran: random.Next() ) )
				.OrderBy( t => t.ran ).Select( t => t.PersonID ).ToArray();
			return new CommandAction( new SetPersonOrder( peopleIDs ) );
		}

		/// <summary>
		/// The arguments are positional, so the values in each constructor call must follow the
		/// record's parameter order. Swapping two bools would still compile but would save the
		/// settings into the wrong flags.
		/// </summary>
		protected override ProgramFunctionsConfig GetNewConfig()
		{
			// The table-column arguments are negated back from the Show* fields into the stored
			// Hide* form.
			return new ProgramFunctionsConfigInfo( DisableWeight.Value,
				new DirectWebshopOrderManifestConfig( UseWebshopOrders.Value ),
				new HalfSheetConfig( UseHalfSheets.Value, EnableClass.Value, EnableRequests.Value, EnableIDCheck.Value,
					EnableCreditCardCheck.Value, EnableClassRepetitionRequests.Value, SameGroupNumberOnSplit.Value,
					HideCreateNewGroupButton.Value, HideAltitude.Value ),
				new AffCheckInConfig( UseAffCheckIn.Value, EnableAffRequests.Value,
					ShowWithLicenseInsteadOfPermit.Value ),
				new GroundSchoolConfig( UseGroundSchool.Value ),
				new PersonControllerConfig( new PersonTableColumns( !ShowNickName.Value, !ShowEmailAddress.Value,
						!ShowPhoneNumber.Value,
						!ShowOrganization.Value,
						!ShowAvailableTickets.Value ),
					new PersonDeletionPreventers( HasAvailableTickets.Value, HasUnpaidTickets.Value,
						HasAccountBalance.Value ) ) );
		}
	}
}
