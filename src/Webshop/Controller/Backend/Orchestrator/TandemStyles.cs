/*
 * Declares the named styles and the CSS rule set for a tandem booking calendar: day, week and
 * search containers, headers, time slots, slot dots, order cards and colored circles. The static
 * Style fields are handles shared by every instance, and the static constructor passes the class
 * to DOM.RegisterStyles before any of them is read. An instance holds a Theme, and its Rules
 * property turns the handles and the private sizes and colors into rules. The public widths are
 * derived from the same constants as the rules, so layout code that reads them stays in step with
 * the rules.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;


namespace MainApp.Webshop.Controller.Backend.Orchestrator;

/// <summary>
/// Instances differ only in the theme they carry, while the Style handles and size constants are
/// static and shared.
/// </summary>
public class TandemStyles
{
  /// <summary>
  /// Read only by the CalendarDayNumber rule, for its background color.
  /// </summary>
  private readonly Theme CurrentTheme;

  internal TandemStyles(Theme currentTheme)
  {
    CurrentTheme = currentTheme;
  }

  /// <summary>
  /// Style handles used both as class names in markup and inside selectors in Rules, as in
  /// "&amp;.{HasPrevious}::before".
  /// </summary>
  public static Style DisabledMarker;
  public static Style CantEnableMarker;
  public static Style TandemBookingContainer;
  public static Style TandemBookingContainerChild;
  public static Style ShadowContainer;
  public static Style WeekViewContainer;
  public static Style SearchViewContainer;
  public static Style HeaderContainer;
  public static Style HeaderDate;
  public static Style HeaderTitle;
  public static Style Header;
  public static Style NoShrink;
  public static Style WeekItem;
  public static Style CalendarDayContainer;
  public static Style CalendarDay;
  public static Style CalendarMonth;
  public static Style CalendarDayNumberContainer;
  public static Style CalendarDayNumber;
  public static Style MonthSeparator;
  public static Style TimeSlot;
  public static Style TimeSlotTimeText;
  public static Style TimeSlotTimeRow;
  public static Style WeekTimeSlotContainer;
  public static Style WeekAppointmentSlotContainer;
  public static Style Slot;
  public static Style SlotEmpty;
  public static Style SlotFull;
  /// <summary>
  /// Plain-class rule in Rules for the base slot with a pulsing border; its own name also names the
  /// keyframes it animates with.
  /// </summary>
  public static Style SlotReschedulingSelection;
  /// <summary>
  /// Modifier combined with SlotFull or SlotOverbooked: on SlotFull it turns border and fill
  /// orange, while on SlotOverbooked it changes only the fill, so the border stays red.
  /// </summary>
  public static Style SlotUnpaid;
  public static Style SlotOverbooked;
  public static Style SlotToMove;
  /// <summary>
  /// HasPrevious and HasNext are added beside Slot to draw a short green connector into the gap
  /// before or after the dot.
  /// </summary>
  public static Style HasPrevious;
  public static Style HasNext;
  public static Style TandemDayContainer;
  public static Style OrderCard;
  public static Style TandemItemCard;
  public static Style TimeSlotCard;
  public static Style TimeSlotTime;
  /// <summary>
  /// Added beside TimeSlotTime to give it a bold green underline instead of the selected color.
  /// </summary>
  public static Style RescheduleMarker;
  public static Style OrderCardName;
  public static Style FirstName;
  public static Style LastName;
  /// <summary>
  /// Circle takes its color from a modifier class set beside it (DefaultAltitude, OtherAltitude,
  /// OutsideCam or Empty); only Empty reacts to hover.
  /// </summary>
  public static Style Circle;
  public static Style TextInCircle;
  public static Style Empty;
  public static Style DefaultAltitude;
  public static Style OtherAltitude;
  public static Style HandyCam;
  public static Style OutsideCam;
  public static Style DayViewDate;

  /// <summary>
  /// Items per row for the week grid; each width below is per-item width times the count.
  /// </summary>
  private const int TimeSlotsPerRow = 5;
  private const int AppointmentSlotsPerRow = 5;
  private const int DaysPerRow = 4;

  /// <summary>
  /// Base spacing unit of the slot dots, 0.125rem; the gap between two neighbouring dots is twice
  /// this.
  /// </summary>
  private static readonly Unit Margin = Unit.Rem(0.125m);
  /// <summary>
  /// Half of Margin, 0.0625rem, used for every slot border.
  /// </summary>
  private static readonly Unit BorderWidth = Margin / 2;

  private static readonly string DefaultAltitudeColor = "royalblue";
  private static readonly string OtherAltitudeColor = "lightskyblue";
  private static readonly string HandyCamColor = "DarkGoldenRod";
  private static readonly string OutsideCamColor = "DarkSlateBlue";

  private static readonly string EmptyColor = "lightgray";
  /// <summary>
  /// Accent for selection and hover across time texts, time labels, item cards and order cards.
  /// </summary>
  private static readonly string SelectedColor = "#ff4700";

  /// <summary>
  /// Used for width, height and line-height of the day number, so one line of text sits vertically
  /// centred in the round badge.
  /// </summary>
  private static readonly Unit TandemCalendarBall = Unit.Rem(2);

  private static readonly Unit WeekTimeSlotWidth = Unit.Rem(6);
  private static readonly Unit SlotSize = Unit.Rem(0.625m);

  private static readonly Unit DayTimeSlotMargin = Unit.Rem(0.2m);
  private static readonly Unit ScrollbarWidth = Unit.Rem(1.2m);

  /// <summary>
  /// Shared declarations for the slot connectors: empty content so the pseudo-element renders at
  /// all, absolute position against the slot, and a green square one Margin wide and high.
  /// </summary>
  private static Rule BeforeAfter => new(
    DOM.Content("''"),
    DOM.BackgroundColor("green"),
    DOM.Height(Margin),
    DOM.Width(Margin),
    DOM.Position("absolute")
  );

  private static readonly Unit DayTimeSlotContainerPadding = Unit.Rem(0.5m);
  private static readonly string UnpaidColor = "orange";

  /// <summary>
  /// Order card box sizes; OrderCardWidth is also reused for TimeSlotCard and for the day view
  /// width.
  /// </summary>
  private static readonly Unit OrderCardMargin = Unit.Rem(0.1m);
  private static readonly Unit OrderCardPadding = Unit.Rem(0.2m);
  private static readonly Unit OrderCardBorder = Unit.Rem(0.2m);
  private static readonly Unit OrderCardNameWidth = Unit.Rem(4);
  private static readonly Unit OrderCardCircle = Unit.Rem(1);

  private static readonly Unit OrderCardWidth = Unit.Rem(6.5m);

  public static readonly Unit OrderFormWidth = Unit.Rem(34);
  public static readonly Unit WeekViewWidth = Unit.Rem(39);
  /// <summary>
  /// Four cards per row, each with its left margin, plus padding on both sides and room for a
  /// scrollbar: (6.5 + 0.2) * 4 + 2 * 0.5 + 1.2 = 29rem.
  /// </summary>
  public static readonly Unit DayViewWidth = (OrderCardWidth + DayTimeSlotMargin) * DaysPerRow + 2 * DayTimeSlotContainerPadding + ScrollbarWidth;

  public static readonly Unit OuterContainerHeight = Unit.Rem(53);

  /// <summary>
  /// It runs once, before the first instance is created or any static member is read, so
  /// registration precedes any use of the Style fields in Rules.
  /// </summary>
  static TandemStyles()
  {
    DOM.RegisterStyles<TandemStyles>();
  }

  public Rule[] Rules => DOM.RuleSet(
    DOM.Def(TandemDayContainer,
      DOM.Width(DayViewWidth),
      DOM.MarginLeft("0.5rem"),
      DOM.MarginRight("0.5rem")
    ),
    DOM.Def(MonthSeparator,
      DOM.BorderTop("3px dashed gray"),
      DOM.MarginTop("0.5rem")
    ),
    DOM.Def(SearchViewContainer,
      DOM.Width(DayViewWidth + WeekViewWidth),
      DOM.Height("98%"),
      DOM.OverflowY("auto"),
      DOM.Margin("0.5rem"),
      DOM.FlexShrink("0")
    ),
    DOM.Def(CalendarDayNumberContainer),
    DOM.Def(CalendarDayNumber,
      DOM.BackgroundColor(CurrentTheme.PrimaryColor),
      DOM.Color("white"),
      DOM.Width(TandemCalendarBall),
      DOM.Height(TandemCalendarBall),
      DOM.BorderRadius("50%"),
      DOM.TextAlign("center"),
      DOM.LineHeight(TandemCalendarBall)
    ),
    DOM.Def(ShadowContainer,
      DOM.BoxShadow("rgba( 0, 0, 0, 0.24 ) 0px 3px 8px"),
      DOM.OverflowY("auto"),
      DOM.Height("fit-content"),
      DOM.MinHeight("45rem"),
      DOM.MaxHeight("98.5%"),
      DOM.MarginBottom("0.5rem"),
      DOM.MarginTop("0.5rem"),
      DOM.PaddingLeft(DayTimeSlotContainerPadding),
      DOM.PaddingRight(DayTimeSlotContainerPadding),
      DOM.PaddingBottom(DayTimeSlotContainerPadding),
      DOM.Display("flex"),
      DOM.FlexDirection("column"),
      DOM.BorderRadius("0.3rem")
    ),
    DOM.Def(WeekViewContainer,
      DOM.OverflowY("auto"),
      DOM.Height("98%"),
      DOM.MarginBottom("0.5rem"),
      DOM.MarginTop("0.5rem"),
      DOM.PaddingLeft(DayTimeSlotContainerPadding),
      DOM.PaddingRight(DayTimeSlotContainerPadding),
      DOM.PaddingBottom(DayTimeSlotContainerPadding),
      DOM.Width(WeekViewWidth)
    ),
    DOM.Def(WeekItem,
      DOM.Def("&:nth-of-type(odd)",
        DOM.BackgroundColor("#FFFAFA")
      )
    ),
    DOM.Def(Header),
    DOM.Def(HeaderContainer,
      DOM.FlexGrow("1")
    ),
    DOM.Def(CalendarDayContainer,
      DOM.Width("3rem"),
      DOM.TextAlign("center"),
      DOM.Padding("0.5rem"),
      DOM.Def($"& > .{CalendarDay}",
        DOM.Color("gray"),
        DOM.Width("fit-content")
      ),
      DOM.Def($"& > .{CalendarMonth}",
        DOM.Color("gray")
      )
    ),
    DOM.Def(HeaderTitle,
      DOM.FontSize("1.3rem"),
      DOM.MarginTop("0.8rem"),
      DOM.MarginRight("1.5rem"),
      DOM.FontWeight("bolder")
    ),
    DOM.Def(HeaderDate,
      DOM.FontSize("1.2rem"),
      DOM.PaddingTop("1.25rem"),
      DOM.PaddingLeft("0.5rem")
    ),
    DOM.Def(TimeSlot,
      DOM.Width(WeekTimeSlotWidth),
      DOM.Padding("0.5rem")
    ),
    DOM.Def(TimeSlotTimeText,
      DOM.AndDef(TandemStyles.DisabledMarker,
        DOM.TextDecoration("line-through")
      ),
      DOM.AndDef(MarkerStyles.Selected,
        DOM.FontWeight("600"),
        DOM.Color(SelectedColor)
      ),
      DOM.AndDef(":hover",
        DOM.Color(SelectedColor),
        DOM.Cursor("pointer")
      )
    ),
    DOM.Def(TimeSlotTimeRow,
      Styles.AlignItemsBaseline,
      DOM.Padding("0.25rem"),
      DOM.Width("fit-content")
    ),
    DOM.Def(WeekTimeSlotContainer,
      DOM.Width(WeekTimeSlotWidth * TimeSlotsPerRow),
      DOM.Display("flex")
    ),
    DOM.Def(Slot,
      DOM.MarginTop(Margin * 2),
      DOM.MarginRight(Margin),
      DOM.MarginLeft(Margin),
      DOM.Width(SlotSize),
      DOM.Height(SlotSize),
      DOM.BorderRadius("50%"),
      DOM.Display("flex"),
      DOM.AlignItems("center"),
      DOM.Position("relative"),
      DOM.Def($"&.{HasPrevious}::before",
        BeforeAfter,
        DOM.Left(-Margin - BorderWidth)
      ),
      DOM.Def($"&.{HasNext}::after",
        BeforeAfter,
        DOM.Right(-Margin - BorderWidth)
      )
    ),
    DOM.Def(SlotEmpty, Slot,
      DOM.Border($"{BorderWidth} solid gray")
    ),
    DOM.Def(SlotFull, Slot,
      DOM.Border($"{BorderWidth} solid green"),
      DOM.BackgroundColor("green"),
      DOM.AndDef(SlotUnpaid,
        DOM.BorderColor(UnpaidColor),
        DOM.BackgroundColor(UnpaidColor)
      ),
      DOM.AndDef(MarkerStyles.Clickable,
        DOM.AndDef(":hover",
          DOM.BorderColor("red"),
          DOM.Cursor("pointer")
        )
      )
    ),
    DOM.Def(SlotReschedulingSelection, Slot,
      DOM.Border($"{BorderWidth} solid green"),
      DOM.BackgroundColor("green"),
      DOM.Animation($"{SlotReschedulingSelection} 1.5s ease 0s infinite normal")
    ),
    DOM.Keyframes(SlotReschedulingSelection,
      DOM.Def("0%", DOM.BorderColor("white")),
      DOM.Def("50%", DOM.BorderColor("green")),
      DOM.Def("100%", DOM.BorderColor("white"))
    ),
    DOM.Def(SlotOverbooked, Slot,
      DOM.Border($"{BorderWidth} solid red"),
      DOM.BackgroundColor("red"),
      DOM.AndDef(SlotUnpaid,
        DOM.BackgroundColor(UnpaidColor)
      )
    ),
    DOM.Def(SlotToMove, Slot,
      DOM.Border($"{BorderWidth} solid skyblue"),
      DOM.BackgroundColor("skyblue")
    ),
    DOM.Def(WeekAppointmentSlotContainer,
      DOM.Width((SlotSize + Margin * 2) * AppointmentSlotsPerRow),
      DOM.Display("flex")
    ),
    DOM.Def(TandemBookingContainer,
      DOM.Height("98%"),
      DOM.FlexGrow("1"),
      DOM.OverflowX("auto")
    ),
    DOM.Def(TandemBookingContainerChild,
      DOM.Height("100%"),
      DOM.Overflow("hidden"),
      DOM.AndDef(NoShrink,
        DOM.FlexShrink("0")
      )
    ),
    DOM.Def(TandemItemCard,
      DOM.Def($"&.{MarkerStyles.Selected}",
        DOM.BackgroundColor(SelectedColor)
      )
    ),
    DOM.Def(TimeSlotTime,
      DOM.Width("2.5rem"),
      DOM.TextAlign("justify"),
      DOM.MarginBottom("0.5rem"),
      DOM.BorderBottom("0.2rem solid transparent"),
      DOM.Width("fit-content"),
      DOM.AndDef(TandemStyles.DisabledMarker,
        DOM.TextDecoration("line-through")
      ),
      DOM.Def($"&.{MarkerStyles.Selected}",
        DOM.FontWeight("600"),
        DOM.BorderColor(SelectedColor)
      ),
      DOM.Def($"&.{RescheduleMarker}",
        DOM.FontWeight("600"),
        DOM.BorderColor("green")
      ),
      DOM.AndDef(":hover",
        DOM.BorderColor(SelectedColor),
        DOM.Cursor("pointer")
      )
    ),
    DOM.Def(TimeSlotCard,
      DOM.AlignItems("center"),
      DOM.MarginLeft(DayTimeSlotMargin),
      DOM.Height("fit-content"),
      DOM.Width(OrderCardWidth),
      DOM.Def($"&.{MarkerStyles.Selected}",
        DOM.BorderColor(SelectedColor)
      )
    ),
    DOM.Def(OrderCard,
      DOM.BackgroundColor("#f3f3f3"),
      DOM.MarginBottom(OrderCardMargin),
      DOM.PaddingLeft(OrderCardPadding),
      DOM.PaddingRight(OrderCardPadding),
      DOM.Border($"{OrderCardBorder} solid #f3f3f3"),
      DOM.Width(OrderCardWidth),
      DOM.Def($"&.{MarkerStyles.Selected}",
        DOM.BorderTop($"{OrderCardBorder} solid {SelectedColor}"),
        DOM.BorderBottom($"{OrderCardBorder} solid {SelectedColor}")
      ),
      DOM.AndDef(MarkerStyles.Clickable,
        DOM.AndDef(":hover",
          DOM.BorderTop($"{OrderCardBorder} solid {SelectedColor}"),
          DOM.BorderBottom($"{OrderCardBorder} solid {SelectedColor}"),
          DOM.Cursor("pointer")
        )
      )
    ),
    DOM.Def(OrderCardName,
      ACL.NUI.Styles.TextXs,
      DOM.Width(OrderCardNameWidth),
      DOM.Overflow("hidden"),
      DOM.TextOverflow("ellipsis"),
      DOM.PaddingTop("0.1rem"),
      DOM.PaddingLeft("0.3rem"),
      DOM.Height("1.1rem"),
      DOM.Def($"&.{LastName}",
        ACL.NUI.Styles.FontThin,
        DOM.Color("gray"),
        DOM.PaddingTop("0.1rem")
      )
    ),
    DOM.Def(Circle,
      DOM.Width(OrderCardCircle),
      DOM.Height(OrderCardCircle),
      DOM.FlexShrink("0"),
      DOM.BorderRadius("50%"),
      DOM.MarginTop("0.4rem"),
      DOM.MarginBottom("0.2rem"),
      DOM.Def($"&.{DefaultAltitude}",
        DOM.Border($"1px solid {DefaultAltitudeColor}"),
        DOM.BackgroundColor(DefaultAltitudeColor)
      ),
      DOM.Def($"&.{OtherAltitude}",
        DOM.Border($"1px solid {OtherAltitudeColor}"),
        DOM.BackgroundColor(OtherAltitudeColor)
      ),
      DOM.Def($"&.{OutsideCam}",
        DOM.BackgroundColor(OutsideCamColor),
        DOM.Border($"1px solid {OutsideCamColor}")
      ),
      DOM.Def($"&.{Empty}",
        DOM.BackgroundColor(EmptyColor),
        DOM.Border($"1px solid {EmptyColor}"),
        DOM.AndDef(":hover",
          DOM.Cursor("pointer"),
          DOM.BorderColor("red")
        )
      )
    ),
    DOM.Def(TextInCircle,
      Styles.TextAlignCenter,
      DOM.FontSize("0.7em"),
      DOM.MarginTop("-1px"),
      DOM.Color("white")
    ),
    DOM.Def(DayViewDate,
      ACL.NUI.Styles.PX2,
      ACL.NUI.Styles.ItemsBaseline,
      DOM.PaddingBottom("0.5rem"),
      DOM.PaddingTop("0.5rem"),
      DOM.FontSize("1.2rem"),
      DOM.Position("sticky"),
      DOM.Top("0"),
      DOM.TextAlign("center")
    )
  );
}
