/*
 * Declares the named style classes for the Hurricane shop and checkout pages and builds the rule
 * set that styles them. The static constructor hands this type to RegisterStyles before any static
 * member is first read. The Rules getter then nests Def calls so that child classes are styled
 * only inside their parent containers. Shared colour strings feed several rules at once, so one
 * edit can change buttons, quantity buttons and title borders together.
 */
using ACL.CSS;
using ACL.UI.React;
using static System.Environment;
using static ACL.MUI.DOM;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.Hurricane;

public class HurricaneStyles
{
	public static Style BaseContainer;
	public static Style OuterCheckoutContainer;
	public static Style InnerCheckoutContainer;
	public static Style CheckoutBillingContainer;
	public static Style CheckoutShippingPaymentContainer;
	public static Style CheckoutOrderContainer;
	public static Style CheckoutOrderItem;
	public static Style CheckoutOrderItemTitle;
	public static Style CheckoutOrderItemQuantityBtn;
	public static Style CheckoutOrderItemQuantity;
	public static Style CheckoutOrderItemSubtotal;
	public static Style CheckoutOrderItemRemoveBtn;
	public static Style ContactContainer;
	public static Style TitleText;
	public static Style CartMoneyContainer;
	public static Style CartMoneyText;
	public static Style CartMoneyAmount;
	public static Style NormalBtn;
	public static Style OrderContainer;
	public static Style OrderDeleteBtn;
	public static Style OrderTitleText;
	public static Style OrderSinglePrice;
	public static Style OrderInputWrapper;
	public static Style OrderInput;
	public static Style OrderSubtotal;
	public static Style OrderEntries;
	public static string OrderPaddingValue = "1.7rem";
	/// <summary>
	/// Used as the background of NormalBtn and CheckoutOrderItemQuantityBtn and as the 4px left
	/// border of TitleText, so changing it recolours all three.
	/// </summary>
	public static string TitleBorderColor = "#f6ab15";
	public static string TitleBackgroundColor = "#fafafa";
	/// <summary>
	/// Background of BaseContainer, and through it of OuterCheckoutContainer and OrderEntries,
	/// which both list BaseContainer among their declarations.
	/// </summary>
	public static string BaseBackgroundColor = "#ffffff";
	
	/// <summary>
	/// C# runs this once, before the first access to any static member, so registration for this
	/// type has happened before Rules interpolates the fields into selectors.
	/// </summary>
	static HurricaneStyles()
	{
		RegisterStyles<HurricaneStyles>();
	}

	/// <summary>
	/// Instance property although every style it touches is static; each read builds a new array.
	/// </summary>
	public Rule[] Rules
	{
		get
		{
			// Passing one Style inside another's Def, as BaseContainer inside
			// OuterCheckoutContainer or InnerCheckoutContainer inside the three checkout columns,
			// includes its declarations there. A "& .{X}" string nests X as a descendant of the
			// enclosing rule, so item title, quantity and subtotal widths apply only inside a
			// CheckoutOrderItem within the order column. In OrderEntries the rows default to
			// aliceblue and the nth-of-type(even) rule turns every second OrderContainer
			// lightgray. Item titles are clipped to 1.2rem high with an ellipsis.
			Rule[] rules = RuleSet(
				Def(BaseContainer,
					BackgroundColor(BaseBackgroundColor),
					Display("flex"),
					FlexShrink("0"),
					FlexGrow("1"),
					MaxWidth("75rem"),
					MarginLeft("auto"),
					MarginRight("auto"),
					FlexWrap("wrap")
				),
				Def(NormalBtn,
					BorderRadius("1.25rem"),
					BackgroundColor(TitleBorderColor),
					Padding("0.5rem 1rem"),
					Width("fit-content"),
					FontWeight("700"),
					Margin("0.5rem 0"),
					Def("&:hover",
						Cursor("pointer")
					)
				),
				Def(OuterCheckoutContainer,
					BaseContainer,
					Def($"& .{CheckoutBillingContainer}",
						InnerCheckoutContainer
					),
					Def($"& .{CheckoutShippingPaymentContainer}",
						InnerCheckoutContainer
					),
					Def($"& .{CheckoutOrderContainer}",
						InnerCheckoutContainer,
						Position("relative"),
						Def($"& .{CheckoutOrderItem}",
							Width("100%"),
							MarginBottom("0.5rem"),
							Def($"& .{CheckoutOrderItemTitle}",
								Width("7rem"),
								TextTransform("uppercase"),
								Overflow("hidden"),
								TextOverflow("ellipsis"),
								MaxHeight("1.2rem"),
								PaddingRight("0.5rem")
							),
							Def($"& .{CheckoutOrderItemQuantityBtn}",
								Width("1rem"),
								BackgroundColor(TitleBorderColor),
								TextAlign("center"),
								MarginTop("-0.2rem"),
								FontSize("1.2rem"),
								FontWeight("800")
							),
							Def($"& .{CheckoutOrderItemQuantity}",
								Width("2rem"),
								TextAlign("center")
							),
							Def($"& .{CheckoutOrderItemSubtotal}",
								TextAlign("right"),
								Width("5rem"),
								PaddingRight("0.5rem")
							),
							Def($"& .{CheckoutOrderItemRemoveBtn}",
								Color("red"),
								Width("1rem")
							)
						)
					)
				),
				Def(InnerCheckoutContainer,
					Width("20rem"),
					FlexShrink("0"),
					FlexGrow("0"),
					Margin("1rem")
				),
				Def(ContactContainer,
					MarginBottom("1rem")
				),
				Def(TitleText,
					Width("100%"),
					Height("auto"),
					LineHeight("1.3125rem"),
					TextAlign("left"),
					Padding("0.625rem"),
					BackgroundColor(TitleBackgroundColor),
					BorderLeft($"4px solid {TitleBorderColor}"),
					MarginBottom("0.75rem"),
					MarginTop("0.625rem"),
					TextTransform("uppercase"),
					Display("inline-block"),
					FontSize("1rem"),
					FontWeight("500"),
					BoxSizing("border-box")
				),
				Def(CartMoneyContainer,
					Width("20rem"),
					FontSize("0.875rem"),
					AlignContent("space-between"),
					Def($"& .{CartMoneyText}",
						Width("4rem"),
						FlexGrow("0"),
						TextAlign("left")
					),
					Def($"& .{CartMoneyAmount}",
						Width("100%"),
						TextAlign("right"),
						FlexGrow("1")
					)
				),
				Def(OrderEntries,
					BaseContainer,
					FlexDirection("column"),
					AlignItems("flex-end"),
					AlignContent("center"),
					Def($"& .{OrderContainer}",
						Width("33rem"),
						AlignItems("baseline"),
						PaddingBottom("1.5rem"),
						PaddingLeft("0.5rem"),
						BackgroundColor("aliceblue"),
						Def("&:nth-of-type(even)",
							BackgroundColor("lightgray")
						),
						Def($"& .{OrderDeleteBtn}",
							Color("red"),
							Width("1.2rem"),
							FontSize("1.2rem"),
							FontWeight("800")
						),
						Def($"& .{OrderSubtotal}",
							Width("5rem"),
							TextAlign("right")
						),
						Def($"& .{OrderSinglePrice}",
							Width("5rem"),
							TextAlign("right"),
							PaddingRight("1rem")
						),
						Def($"& .{OrderInputWrapper}",
							Def($"& .{OrderInput}",
								Width("3rem")
							)
						),
						Def($"& .{OrderTitleText}",
							Width("10rem"),
							MarginLeft("1rem"),
							TextTransform("uppercase")
						)
					)
				)
			);

			// Returned unchanged; callers get the full nested set in declaration order.
			return rules;
		}
	}
}
