/*
 * Defines the CSS rules for the orchestrator's day and week views and for their printed form. The
 * public static Style fields name the classes. The Rules property combines them with the private
 * colour and size constants into one rule set. In it, nested "&." selectors restyle an element
 * that also carries a marker class, and a print media query changes the row layout for paper. The
 * static constructor registers the type's styles with ACL.CSS.DOM, and C# runs it before any
 * static member of the type is first used.
 */
using System.Diagnostics.CodeAnalysis;
using ACL.CSS;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class PrintStyles {
   public static Style TandemDayContainer;
   public static Style DateRow;
   public static Style OrderCard;
   public static Style TandemItemCard;
   public static Style TimeSlotCard;
   public static Style TimeSlotTime;
   public static Style OrderCardName;
   public static Style FirstName;
   public static Style LastName;
   public static Style Circle;
   public static Style TextInCircle;
   public static Style Empty;
   public static Style Altitude;
   public static Style LowAltitude;
   public static Style HandyCam;
   public static Style OutsideCam;
   public static Style DayViewDate;
   public static Style Remark;
   public static Style ContainerRow;

   /// <summary>
   /// Rules is evaluated on each access, so it can use the colours and units declared below it,
   /// because static initialisers have already run by then. The Selected marker recolours a
   /// background or border in SelectedColor. The Altitude, LowAltitude, OutsideCam and Empty
   /// variants of Circle change only its fill and border colour. In print, ContainerRow switches
   /// from flex-wrap to block, and TimeSlotCard becomes inline-flex with break-inside: avoid-page,
   /// so slots flow inline and no slot is split across pages.
   /// </summary>
   public Rule[] Rules => RuleSet(
      Def(TandemDayContainer, FontSize("1.7rem")),
      Def(TandemItemCard, Def($"&.{MarkerStyles.Selected}", BackgroundColor(SelectedColor))),
      Def(Remark, MaxWidth("20rem")),
      Def(DateRow, AlignItems("baseline")),
      Def(TimeSlotTime, Width("2.5rem"), TextAlign("justify"), MarginBottom("0.5rem"), BorderBottom("0.2rem solid white"),
         Def($"&.{MarkerStyles.Selected}", FontWeight("600"), BorderColor(SelectedColor))),
      Def(TimeSlotCard, AlignItems("center"), MarginLeft(DayTimeSlotMargin), Height("fit-content"), Width("fit-content"),
         Def($"&.{MarkerStyles.Selected}", BorderColor(SelectedColor))),
      Def(OrderCard, BackgroundColor("#f3f3f3"), MarginBottom(OrderCardMargin), PaddingLeft(OrderCardPadding),
         PaddingRight(OrderCardPadding), Border($"{OrderCardBorder} solid #f3f3f3"), MinWidth(OrderCardWidth), PrintBackground,
         Def($"&.{MarkerStyles.Selected}", BorderTop($"{OrderCardBorder} solid {SelectedColor}"), BorderBottom($"{OrderCardBorder} solid {SelectedColor}"))),
      Def(OrderCardName, FontSize("0.8rem"), Width(OrderCardNameWidth), Overflow("hidden"), TextOverflow("ellipsis"), PaddingTop("0.1rem"), PaddingLeft("0.3rem"), Height("1.1rem"),
         Def($"&.{LastName}", Color("gray"), FontSize("0.7rem"), PaddingTop("0.1rem"))),
      Def(Circle, Width(OrderCardCircle), Height(OrderCardCircle), BorderRadius("50%"), MarginTop("0.4rem"), MarginBottom("0.2rem"),
            AndDef(Altitude, Border($"1px solid {AltitudeColor}"), BackgroundColor(AltitudeColor)),
            Def($"&.{LowAltitude}", Border($"1px solid {LowAltitudeColor}"), BackgroundColor(LowAltitudeColor)),
            Def($"&.{OutsideCam}", BackgroundColor(OutsideCamColor), Border($"1px solid {OutsideCamColor}")),
            Def($"&.{Empty}", BackgroundColor(EmptyColor), Border($"1px solid {EmptyColor}"))),
      Def(TextInCircle, Styles.TextAlignCenter, FontSize("0.7em"), Color("white")),
      Def(DayViewDate, PaddingBottom("0.5rem"), PaddingTop("0.5rem"), BackgroundColor("white"), FontSize("1.2rem"), Position("sticky"), Top("0"), TextAlign("center")),
      Def(ContainerRow, BasicStyles.FlexWrap),
      new MediaQuery("print", [Def(".ACL-MUI_Styles_OuterContainer", Height("unset")),
         Def(ContainerRow, Display("block")),
         Def(TimeSlotCard, Display("inline-flex"), BreakInside("avoid-page"))])
   );

   /// <summary>
   /// These colour values go straight into the CSS as border and background colours of the Circle
   /// variants.
   /// </summary>
   private static readonly string AltitudeColor = "royalblue";
   private static readonly string LowAltitudeColor = "lightskyblue";
   private static readonly string OutsideCamColor = "DarkSlateBlue";
   private static readonly string EmptyColor = "lightgray";
   /// <summary>
   /// SelectedColor is the one highlight colour for every selected state: item background, time
   /// underline, slot border and order-card top and bottom borders.
   /// </summary>
   private static readonly string SelectedColor = "#ff4700";
   private static readonly Unit DayTimeSlotMargin = Unit.Rem(0.2m);
   private static readonly Unit ScrollbarWidth = Unit.Rem(1.2m);
   private static readonly Unit DayTimeSlotContainerPadding = Unit.Rem(0.5m);
   /// <summary>
   /// DaysPerRow is used only in DayViewWidth, as the number of order-card columns.
   /// </summary>
   private const int DaysPerRow = 4;
   private static readonly Unit OrderCardMargin = Unit.Rem(0.1m);
   private static readonly Unit OrderCardPadding = Unit.Rem(0.2m);
   private static readonly Unit OrderCardBorder = Unit.Rem(0.2m);
   /// <summary>
   /// The name width is fixed, and overflow is hidden with an ellipsis, so a long name is cut off
   /// instead of widening the card.
   /// </summary>
   private static readonly Unit OrderCardNameWidth = Unit.Rem(4);
   private static readonly Unit OrderCardCircle = Unit.Rem(2);
   private static readonly Unit OrderCardWidth = Unit.Rem(6.5m);
   public static readonly Unit OrderFormWidth = Unit.Rem(34);
   public static readonly Unit WeekViewWidth = Unit.Rem(39);
   /// <summary>
   /// Static readonly initialisers run in declaration order, so every unit in this sum must be
   /// declared above it, or it would not yet be initialised when read. With the rem values above:
   /// (6.5 + 0.2) × 4 + 2 × 0.5 + 1.2 = 29rem. That is four card columns with their margins,
   /// padding on both sides and room for a scrollbar.
   /// </summary>
   public static readonly Unit DayViewWidth = (OrderCardWidth + DayTimeSlotMargin) * DaysPerRow + 2 * DayTimeSlotContainerPadding + ScrollbarWidth;
   public static readonly Unit OuterContainerHeight = Unit.Rem(53);
   /// <summary>
   /// PrintBackground is added to the OrderCard rule so that browsers print the card's grey
   /// background and border instead of dropping backgrounds when printing.
   /// </summary>
   private static readonly Declaration PrintBackground = new("-webkit-print-color-adjust", "exact");

   static PrintStyles() {
      ACL.CSS.DOM.RegisterStyles<PrintStyles>();
   }
}
