/*
 * Declares the CSS classes used by the person view and gives each its declarations through Rules.
 * The Style fields are handed to RegisterStyles in the static constructor, which the runtime runs
 * before any static member is first read. Rules then refers to those fields by name, and nested
 * definitions target a class combined with its parent class.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.PersonView
{
	public class PvStyles
	{
		/// <summary>
		/// ErrorTextMarker gets no Def of its own; it only takes effect together with TicketCard,
		/// where it turns that card's text red.
		/// </summary>
		public static Style TicketCard, ErrorTextMarker, BadgeCount, ButtonsColumn, FilterRow, PvCard, PvCardColumn,
		                    RequiredLicenseRow, LicenseHeadline, LicenseText, LicenseIconWrapper, LicenseFormRow, LicenseFormContainer,
		                    PaymentRowText;

		static PvStyles()
		{
			RegisterStyles<PvStyles>();
		}

		/// <summary>
		/// The rule list is built anew each time this property is read. BadgeCount is absolutely
		/// positioned 0.7rem beyond the top right corner of its nearest positioned ancestor, and
		/// TicketCard can serve as that ancestor through position relative. Its 20rem border radius
		/// far exceeds its 2rem width, so the badge renders with fully rounded ends.
		/// </summary>
		public Rule[] Rules
			=> RuleSet(
			           Def(TicketCard,
			               BasicStyles.CardChild,
			               Padding("0.5rem"),
			               Width("20rem"),
			               Position("relative"),
			               MarginRight("1rem"),
			               MarginTop("0.25rem"),
			               Def($"&.{ErrorTextMarker}",
			                   Color("red")
			                  )
			              ),
			           Def(RequiredLicenseRow,
			               BasicStyles.CardSubChild,
			               AlignItems("baseline"),
			               Width("100%"),
			               Padding("0 0.5rem")
			              ),
			           Def(LicenseFormRow,
			               MarginTop("0.5rem"),
			               AlignItems("baseline")
			              ),
			           Def(LicenseFormContainer,
			               BasicStyles.CardChild,
			               Padding("0.5rem")
			              ),
			           Def(LicenseHeadline,
			               Padding("0 0.5rem")
			              ),
			           Def(LicenseText,
			               Padding("0 0.5rem")
			              ),
			           Def(LicenseIconWrapper,
			               MarginLeft("auto")
			              ),
			           Def(ButtonsColumn,
			               MarginRight("0.5rem"),
			               MarginLeft("auto")
			              ),
			           Def(FilterRow, AlignItems("baseline")),
			           Def(BadgeCount,
			               BackgroundColor("darkgreen"),
			               Color("white"),
			               Width("2rem"),
			               Position("absolute"),
			               Right("-0.7rem"),
			               Top("-0.7rem"),
			               TextAlign("center"),
			               BorderRadius("20rem")
			              ),
			           Def(PvCard,
			               BasicStyles.CardChild,
			               BasicStyles.AlignItemsCenter
			              ),
			           Def(PvCardColumn,
			               Width("25rem")
			              ),
			           Def(PaymentRowText,
			               BasicStyles.W15C,
			               TextAlign("end"),
			               PaddingRight("1rem")
			              )
			          );
	}
}
