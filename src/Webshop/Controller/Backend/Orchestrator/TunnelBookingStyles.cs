/*
 * Builds the CSS for a tunnel booking view: a month grid of day cells colored by availability, a
 * day view with time slots and segmented bars, and a detailed slot list of entries. The Style
 * fields have no initializers here and are read as class names inside Rules, so the static
 * constructor's call to ACL.CSS.DOM.RegisterStyles is the only place shown where this type is
 * handed over before those reads. Colors and sizes also come from TandemStyles, OrderStyles and
 * the MUI marker styles, so changing those classes changes this layout.
 */
using ACL.CSS;
using ACL.Units;
using System.Runtime.CompilerServices;
using static ACL.MUI.DOM;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class TunnelBookingStyles
{
    /// <summary>
    /// Used for both width and height of a day cell, so each cell is a 1.5rem square.
    /// </summary>
    static Unit GrindSingleDayWidth = Unit.Rem(1.5m);
    /// <summary>
    /// Kept as a string and used for both the bar and its text overlay, so the right-aligned text
    /// ends at the bar's edge.
    /// </summary>
    static readonly string BarWidth = Unit.Rem(1.2m);
    /// <summary>
    /// Public, unlike the other colors, so code outside this class can read it.
    /// </summary>
    public readonly static string AddBtnColor = "#4c77be";
    /// <summary>
    /// In the CSS #RRGGBBAA form the last two digits are alpha, and the hover variant below uses a
    /// higher alpha than this base color.
    /// </summary>
    static readonly string OverbookedColor = "#af2222a8";
    static readonly string OverbookedHoverColor = "#af2222f2";
    static readonly string EmptyColor = "gray";
    /// <summary>
    /// Same alpha pattern: the base color carries alpha and the hover color is a six-digit, fully
    /// opaque value.
    /// </summary>
    static readonly string HasSpaceColor = "#248036c9";
    static readonly string HasSpaceHoverColor = "#1d5b29";


    /// <summary>
    /// GridContainer, GridMonth and GridSingleDay are styled only as descendants of an element with
    /// Grid, and DayViewDateHeader only inside DayViewContainer.
    /// </summary>
    public static Style OuterContainer;
    public static Style Grid;
    public static Style GridContainer;
    public static Style GridMonth;
    public static Style GridSingleDay;
    public static Style DayView;
    public static Style DayViewContainer;
    public static Style DayViewDateHeader;

    /// <summary>
    /// All time slot classes sit under DayViewContainer, then TimeSlotContainer; date, type and
    /// delay cells are further nested inside TimeSlot, a fixed 20rem by 2rem row.
    /// </summary>
    public static Style TimeSlotContainer;
    public static Style TimeSlot;
    public static Style TimeSlotDate;
    public static Style TimeSlotType;
    public static Style TimeSlotDelay;
    public static Style TimeSlotCalendarTime;

    /// <summary>
    /// The color and corner classes style descendants of a Bar, so a bar is made of child segments.
    /// Only FirstInBar rounds the left corners and only LastInBar the right. TimeSlotBarText is
    /// absolutely placed against the Bar, which is position relative.
    /// </summary>
    public static Style Bar;
    public static Style FirstInBar;
    public static Style LastInBar;
    public static Style ProFlyerBar;
    public static Style DelayBar;
    public static Style OverbookedBar;
    public static Style FirstTimerBar;
    public static Style EmptyBar;
    public static Style TextInBar;
    public static Style TimeSlotBarText;

    /// <summary>
    /// Scoped under DetailedTimeSlotContainer. The header is sticky, so the absolute add button is
    /// placed 2rem from its right. EntryAmount applies only to an element that also has EntryText
    /// and is pinned to the right of its relatively positioned Entry.
    /// </summary>
    public static Style DetailedTimeSlot;
    public static Style DetailedTimeSlotHeader;
    public static Style DetailedTimeSlotTime;
    public static Style DetailedTimeSlotAddBtn;
    public static Style DetailedTimeSlotContainer;
    public static Style Entry;
    public static Style EntryText;
    public static Style EntryAmount;

    /// <summary>
    /// These take effect only on an element that also has GridSingleDay inside Grid. Empty gets no
    /// hover or pointer cursor, so only Overbooked and HasSpace cells react to hover.
    /// </summary>
    public static Style Overbooked;
    public static Style HasSpace;
    public static Style Empty;

    /// <summary>
    /// Defined at top level, so it applies wherever the class is used, not only inside Grid.
    /// </summary>
    public static Style DayNumber;

    /// <summary>
    /// A static constructor runs once, before any static member is first accessed, so registration
    /// happens before the style fields are read.
    /// </summary>
    static TunnelBookingStyles()
    {
        ACL.CSS.DOM.RegisterStyles<TunnelBookingStyles>();
    }

    /// <summary>
    /// Builds a new rule array on every read. In nested Defs, "&amp; .X" targets an X descendant of
    /// the parent, while "&amp;.X" targets the parent element itself when it also has class X. For
    /// example, a day cell with GridSingleDay and HasSpace inside Grid gets HasSpaceColor, switches
    /// to HasSpaceHoverColor on hover, and keeps that color while it also has
    /// MarkerStyles.Selected. DayViewContainer's width is TandemStyles.DayViewWidth plus
    /// WeekViewWidth.
    /// </summary>
    public Rule[] Rules => RuleSet
    (
        Def
        (
            Grid,
            Def
            (
                $"& .{GridContainer}",
                Margin("0.5rem 1rem 0.5rem 0.5rem "),
                Def
                (
                    $"& .{MUI.CalendarMarkerStyles.CalendarFirstRow}",
                    Display("flex"),
                    JustifyContent("flex-end")
                )
            ),
            Def
            (
                $"& .{GridMonth}",
                TextAlign("center"),
                FontWeight("bolder")
            ),
            Def
            (
                $"& .{GridSingleDay}",

                Width(GrindSingleDayWidth),
                Height(GrindSingleDayWidth),
                Margin("0.1rem"),
                BorderRadius("0.2rem"),
                Def
                (
                    $"&.{Overbooked}",
                        BackgroundColor(OverbookedColor),
                        Def
                        (
                            "&:hover",
                                Cursor("pointer"),
                                BackgroundColor(OverbookedHoverColor)
                        ),
                        Def
                        (
                            $"&.{MUI.MarkerStyles.Selected}",
                                BackgroundColor(OverbookedHoverColor)
                        )
                ),
                Def
                (
                    $"&.{HasSpace}",
                        BackgroundColor(HasSpaceColor),
                        Def
                        (
                            "&:hover",
                                Cursor("pointer"),
                                BackgroundColor(HasSpaceHoverColor)
                        ),
                        Def
                        (
                            $"&.{MUI.MarkerStyles.Selected}",
                                BackgroundColor(HasSpaceHoverColor)
                        )
                ),
                Def
                (
                    $"&.{Empty}",
                        BackgroundColor(EmptyColor)
                )
            )
        ),
        Def
        (
            DayNumber,
            Color("white"),
            PaddingTop("0.2rem"),
            FontSize("0.8rem"),
            TextAlign("center")
        ),
        Def
        (
            OuterContainer,
            Width("100%"),
            Height("100%")
        ),
        Def
        (
            DayViewContainer,
            Width(TandemStyles.DayViewWidth + TandemStyles.WeekViewWidth),
            PaddingRight("1rem"),
            Margin("0.5rem"),
            OverflowX("auto"),
            Def
            (
                $"& .{DayViewDateHeader}",
                    Width("8rem"),
                    TextAlign("start"),
                    MarginLeft("0.5rem"),
                    MarginBottom("0.5rem"),
                    FontWeight("600"),
                    FontSize("1.3rem")

            ),
            Def
            (
                $"& .{TimeSlotContainer}",
                OverflowY("auto"),
                Width("47rem"),
                Height("40rem"),
                Def
                (
                    $"& .{TimeSlotCalendarTime}",
                        Height("2.5rem"),
                        TextAlign("right")
                ),
                Def
                (
                    $"& .{TimeSlot}",
                    MarginBottom("0.5rem"),
                    Height("2rem"),
                    Width("20rem"),
                    Def
                    (
                        $"& .{TimeSlotDate}",
                        Width("5rem")
                    ),
                    Def
                    (
                        $"& .{TimeSlotType}",
                        Width("2rem"),
                        MarginLeft("0.5rem")
                    ),
                    Def
                    (
                        $"& .{TimeSlotDelay}",
                        MarginLeft("0.5rem")
                    )
                )
            )
        ),
        Def
        (
            DetailedTimeSlotContainer,
            Def
            (
                $"& .{DetailedTimeSlotHeader}",
                Position("sticky"),
                BackgroundColor("#979a9c00"),
                Height("2rem"),
                FontWeight("600"),
                FontSize("1.3rem"),

                Def
                (
                    $"& .{DetailedTimeSlotTime}",
                        PaddingTop(".1rem"),
                        MarginLeft("0.5rem")
                ),
                Def
                (
                    $"& .{DetailedTimeSlotAddBtn}",
                        Width("1.5rem"),
                        Height("1.5rem"),
                        TextAlign("center"),
                        PaddingTop("0.25rem"),
                        BorderRadius("50%"),
                        Position("absolute"),
                        Right("2rem")
                )
            ),
            Def
            (
                $"& .{DetailedTimeSlot}",
                OverflowY("auto"),
                Width("17rem"),
                MaxHeight("39rem"),
                MarginLeft("0.5rem"),
                Position("relative"),
                Def
                (
                    $"& .{Entry}",
                    BackgroundColor("lightgray"),
                    BorderRadius("0.3rem"),
                    MarginBottom("0.5rem"),
                    Position("relative"),
                    Def
                    (
                        $"& .{EntryText}",
                        Padding("0.25rem"),
                        Overflow("hidden"),
                        TextOverflow("ellipsis"),

                        Def
                        (
                            $"&.{EntryAmount}",
                                Position("absolute"),
                                Right("0")
                        )
                    )
                )
            )
        ),
        Def
        (
            Bar,
            Width(BarWidth),
            Height("1rem"),
            Position("relative"),
            MarginTop("0.2rem"),

            Def
            (
                $"& .{EmptyBar}",
                    BackgroundColor("gray")
            ),
            Def
            (
                $"& .{FirstTimerBar}",
                    BackgroundColor(OrderStyles.FirstTimerColor)
            ),
            Def
            (
                $"& .{ProFlyerBar}",
                    BackgroundColor(OrderStyles.ProflyerColor)
            ),
            Def
            (
                $"& .{DelayBar}",
                    BackgroundColor("orange")
            ),
            Def
            (
                $"& .{OverbookedBar}",
                    BackgroundColor("red")
            ),
            Def
            (
                $"& .{TimeSlotBarText}",
                    Position("absolute"),
                    Bottom("-0.05rem"),
                    Color("white"),
                    Width(BarWidth),
                    TextAlign("end"),
                    Right("0.1rem")
            ),
            Def
            (
                $"& .{FirstInBar}",
                    BorderBottomLeftRadius("0.2rem"),
                    BorderTopLeftRadius("0.2rem")
            ),
            Def
            (
                $"& .{LastInBar}",
                    BorderBottomRightRadius("0.2rem"),
                    BorderTopRightRadius("0.2rem")
            )
        )
    );
}
