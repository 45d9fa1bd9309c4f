/*
 * Builds the CSS-in-C# stylesheet for the manifest screen. It covers load sheets and their rows,
 * jumper circles, the entry wizard with its person search, the aircraft timeline row and
 * jumper-type backgrounds. Public static Style fields are class handles; the static constructor
 * passes the class to RegisterStyles, and the instance members Rules, AircraftRowRules and
 * SkydiverStyles each build a rule array with RuleSet and Def, binding handles to declarations and
 * nested selectors. Shared Rule fragments (LoadSheetColors, PhotoVideoCircle,
 * AbsoluteTimelineContent) are mixed into several definitions. MarkerStyles classes such as
 * Selected, Highlighted and NotInteractable switch variants through "&." selectors.
 */
using ACL.UI.React;
using ACL.CSS;
using static ACL.MUI.DOM;
using ACL.MUI;

namespace MainApp.Manifest.Controller.Backend.ManifestView
{
  partial class ManifestStyles
  {
    // * Base Styles

    public static Style MainWindow;

    // * LoadSheet
    // ===================
    public const string LOADSHEET_BGCOLOR = "lightgrey";
    /// <summary>
    /// Status backgrounds applied by LoadSheetColors: a sheet carrying OnCall gets this colour,
    /// TakenOff the next, Landed the next and LandingConfirmed the last, while a sheet with none of
    /// those markers keeps LOADSHEET_BGCOLOR.
    /// </summary>
    public const string LOADSHEET_CALL_BGCOLOR = "#ffcd33";
    public const string LOADSHEET_FLIGHT_BGCOLOR = "#dc8c6e";
    public const string LOADSHEET_LANDED_BGCOLOR = "#8a9dbb";
    public const string LOADSHEET_LANDING_CONFIRMED_BGCOLOR = "#9dbb8a";

    // * LoadSHeet
    public static Style LoadSheet;
    // ? LoadSheet Header
    public static Style LoadSheetHeader;
    /// <summary>
    /// Lays the header out as one flex row with items pushed to both ends and centred vertically.
    /// </summary>
    public static Style LoadSheetHeaderRow;


    /// <summary>
    /// Aligns its children on the text baseline so the last div, enlarged to 2rem bold, lines up
    /// with the smaller text before it.
    /// </summary>
    public static Style LoadSheetCode;
    public static Style LoadSheetPlannedTime;
    // ? LoadSheet Body
    public static Style LoadSheetBody;


    /// <summary>
    /// LoadSheetBody and LoadSheetFooter are given Defs with no declarations, so they act only as
    /// class hooks.
    /// </summary>
    public static Style LoadSheetFooter;


    /// <summary>
    /// These four handles get no declarations of their own here; LoadSheetColors uses them only as
    /// "&amp;." selectors to recolour a sheet, both in LoadSheet and in AircraftRowLoadSheet.
    /// </summary>
    public static Style OnCall;
    public static Style TakenOff;
    public static Style Landed;
    public static Style LandingConfirmed;

    // ? LoadSheet Row

    public static Style LoadSheetRow;
    /// <summary>
    /// Zeroes padding and margin on direct div children, so icon containers and buttons sit tight
    /// inside the 2px column padding.
    /// </summary>
    public static Style LoadSheetRowIconCol;

    /// <summary>
    /// Private base mixed into the Top and Bottom variants: 0.5rem wide and 0.75rem high,
    /// absolutely positioned. The variants offset it by -0.375rem, half its height, so the
    /// connector straddles the row edge, half inside and half outside.
    /// </summary>
    private static Style JumpGroupConnection;
    public static Style JumpGroupConnectionBottom;
    public static Style JumpGroupConnectionTop;

    /// <summary>
    /// Only adds a 0.1rem margin around the attention marker.
    /// </summary>
    public static Style JumperAttention;

    // ? LoadSheetRow: OrderButtons

    public static Style OrderButton;

    // * LoadSheetRowCircles


    public static Style CircleIconContainer;
    /// <summary>
    /// Each circle mixes in PhotoVideoCircle and is pushed 0.25rem outside one corner of the
    /// relatively positioned CircleIconContainer: photo at top right, video at bottom right, rain
    /// check at top left, external cam at bottom left.
    /// </summary>
    public static Style PhotoCircle;
    public static Style VideoCircle;
    public static Style RainCheckCircle;
    public static Style ExternalCamCircle;

    /// <summary>
    /// Both entry lines stay on one line and cut overflow with an ellipsis; the second line is
    /// smaller (.5rem) and upper-cased.
    /// </summary>
    public static Style PersonEntryFirstLine;
    public static Style PersonEntrySecondLine;

    // * LoadPreviewIcons
    public static Style LoadPreviewCircle;
    // * Entry Wizard
    // ===================
    // ? Wrapper
    public static Style EditWindowWrapper;
    // ? Scroll wrapper
    public static Style ScrollWrapper;
    // ? Main Window
    public static Style EditWindow;

    // ? Jump Details
    public static Style JumpTypeSelection;
    /// <summary>
    /// Bolder label text with a 0.5rem left margin.
    /// </summary>
    public static Style JumpTypeSelectionText;
    /// <summary>
    /// Mixes in BasicStyles.SelectableCardSubChild and adds spacing around each altitude option.
    /// </summary>
    public static Style AltitudeSelectionText;

    /// <summary>
    /// Instance field of 40rem shared by two rules: EditWindow uses it as its width, and
    /// PersonSearchResultWindow uses it as its absolute right offset, so the result window ends
    /// 40rem in from the right edge of its positioned ancestor.
    /// </summary>
    private readonly Unit EditWindowWidth = Unit.Rem(40);

    // ? Person Search Field List
    public static Style PersonSearchResultWindow;
    /// <summary>
    /// Fixed-size bordered card. Highlighted switches it to the load-sheet grey; NotInteractable
    /// overlays 45-degree stripes made of 10px transparent bands alternating with 10px lightgrey
    /// bands.
    /// </summary>
    public static Style PersonSearchResultCard;
    /// <summary>
    /// Pulled 6px left and 14px up past the card's top-left corner; its own background hides the
    /// card border behind it.
    /// </summary>
    public static Style PersonSearchResultCardAttention;
    public static Style PersonSearchResultCardName;
    /// <summary>
    /// A flex-grow of 1 on a 1px width lets this column take the remaining row space without its
    /// contents widening the card.
    /// </summary>
    public static Style PersonSearchResultCardWork;
    /// <summary>
    /// Right set to 100% places the element just outside the left edge of the relatively positioned
    /// work column.
    /// </summary>
    public static Style PersonSearchResultCardWorkRequested;
    public static Style PersonSearchResultCardWorkRow;
    // ? Person Search Field List: Work Pill
    public static Style PersonSearchResultCardWorkPill;
    /// <summary>
    /// A 1rem relative box in which the icon and circle text below are both absolutely positioned,
    /// so the text (full width, centred) overlays the icon.
    /// </summary>
    public static Style PersonSearchResultCardWorkContainer;
    public static Style PersonSearchResultCardWorkIcon;
    public static Style PersonSearchResultCardWorkCircleText;
    /// <summary>
    /// Serves as a background and also as the text colour in JumpModeContainer and
    /// CircleIconContainer, so changing it changes both.
    /// </summary>
    const string SEARCH_BACKGROUND = "white";

    // ? Person Field
    public static Style PersonFieldContainer;
    public static Style PersonFieldLabel;
    /// <summary>
    /// Private mixin for the person-field icons: 0.5rem padding and a grey, rounded, pointer hover
    /// state.
    /// </summary>
    static Style PersonFieldIconBase;
    public static Style PersonFieldEditIcon;
    /// <summary>
    /// Combines the danger text style with the shared icon base; the edit icon uses the base alone.
    /// </summary>
    public static Style PersonFieldDeleteIcon;

    // ? Jump Mode Option Field
    public static Style JumpMode;
    /// <summary>
    /// JumpModeContainer gives grey-blue rounded backing with white text; each JumpMode option
    /// shows a pointer only while not Selected and takes a darker blue once Selected.
    /// </summary>
    public static Style JumpModeContainer;
    /// <summary>
    /// Targets Selected elements anywhere inside the group (note the space in "&amp; ."), making
    /// them inline-block with a 2px green border.
    /// </summary>
    public static Style GroupEdit;
    public static Style PersonText;

    // ? MISC
    public static Style TextWithMargin;

    /// <summary>
    /// Misc single-purpose helpers: a 1rem top margin, bold text, and a header with baseline
    /// alignment and a 2rem gap.
    /// </summary>
    public static Style DivWithMarginTop;

    public static Style BoldText;

    public static Style HeaderStyle;

    /// <summary>
    /// The style's own name is used as its keyframes name, and the animation shorthand appends
    /// IconAnimationPattern. The icon's opacity runs 0.4 to 1 and back to 0.4 every 0.75s, looping
    /// without end.
    /// </summary>
    public static Style SelectedAddIcon;

    /// <summary>
    /// Static constructor, so registration happens once before the first use of any static member
    /// of the class.
    /// </summary>
    static ManifestStyles()
    {
      RegisterStyles<ManifestStyles>();
    }
    // ******************************
    // PATTERNS
    // ******************************

    const string InfiniteAnimationPattern = " ease 0s infinite normal";
    /// <summary>
    /// Appended after an animation name to form the shorthand: duration, timing, delay, iteration
    /// count, direction.
    /// </summary>
    const string IconAnimationPattern = " 0.75s ease 0s infinite normal";

    // ******************************
    // RULES
    // ******************************

    Rule[] Rules => RuleSet(
    // ? Main Window
    Def(MainWindow,
        UserSelect(none),
        Height("100%")
      ),
      Def(HeaderStyle,
        AlignItems("baseline"),
        Gap("2rem")
      ),

      Def(DivWithMarginTop,
        MarginTop("1rem")
      ),

      Def(BoldText,
        FontWeight("bold")
      ),

      

      Def(JumpModeContainer,
        BackgroundColor("#98a2ae"),
        BorderRadius("0.3rem"),
        Color(SEARCH_BACKGROUND),
        LineHeight("1.6rem")
      ),

      Def(JumpMode,
        Padding("0.5rem"),
        BorderRadius("0.3rem"),
        Def($"&:not(.{MarkerStyles.Selected})",
          Cursor(pointer)
        ),
        Def($"&.{MarkerStyles.Selected}",
          BackgroundColor("#5c83a6")
        )
      ),

      // ? MISC

      Def(TextWithMargin,
        MarginLeft("0.5rem")
      ),

      // ? Person Field

      Def(PersonFieldContainer,
        BasicStyles.CardSubChild,
        Padding("0.25rem"),
        PaddingBottom("0.5rem"),
        MarginTop("0.5rem")
      ),
      Def(PersonText,
        Padding("0.5rem"),
        Overflow(hidden),
        TextOverflow(ellipsis),
        Width("10rem")
      ),
      Def(PersonFieldLabel,
        PaddingRight("0.5rem"),
        Width("10rem")
      ),

      // ? Icon Fields
      Def(PersonFieldIconBase,
        Padding("0.5rem"),
        Def("&:hover",
          BackgroundColor(lightgray),
          Cursor(pointer),
          BorderRadius("0.2rem")
        )
      ),

      Def(PersonFieldEditIcon, PersonFieldIconBase),
      Def(PersonFieldDeleteIcon, BasicStyles.DangerText, PersonFieldIconBase),

      // * LoadSheet

      Def(LoadSheet,
        LoadSheetColors,
        MarginBottom("1rem"),
        BorderRadius(".25rem"),
        MarginLeft("0.5rem"),
        Height("fit-content"),
        Padding("4px"),
        Def($"&.{MarkerStyles.Selected}",
          Padding("0"),
          Border("4px solid #378347a3")
        ),

        Def("> div",
          PaddingLeft(".5rem"),
          PaddingRight(".5rem"),
          Def("&:first-child",
            PaddingTop(".5rem"),
            BorderTopLeftRadius(".25rem"),
            BorderTopRightRadius(".25rem")
          ),
          Def("&:last-child",
            PaddingBottom(".5rem"),
            BorderBottomLeftRadius(".25rem"),
            BorderBottomRightRadius(".25rem")
          )
        )
      ),

      // ? LoadSheetHeader

      Def(LoadSheetHeader,
        MarginBottom(".25rem"),
        PaddingBottom(".25rem"),
        ChildDef(".ACL-MUI_Styles_DropContent",
          Color(black)
        )
      ),

      Def(LoadSheetHeaderRow,
        Display(flex),
        FlexDirection(row),
        JustifyContent("space-between"),
        AlignItems(center),
        TextAlign(center)
      ),

      Def(LoadSheetCode,
        Display(flex),
        FlexDirection(row),
        AlignItems("baseline"),
        Def("& > div:last-child",
          FontSize("2rem"),
          FontWeight("bold")
        )
      ),

      Def(LoadSheetPlannedTime,
        MarginLeft("0.25rem"),
        FontSize("0.8rem"),
        AlignSelf("center")
      ),

      // ? LoadSheetBody

      Def(LoadSheetBody
      ),

      // ? LoadSheetFooter

      Def(LoadSheetFooter
      ),


      // ? LoadSheetRow

      Def(LoadSheetRow,
        MarginBottom("0.5rem"),
        Border("0.125rem solid transparent"),
        BorderRadius("0.5rem"),
        Def($"&.{MarkerStyles.Selected}",
          BackgroundColor(SEARCH_BACKGROUND)
        ),
        Def($"&.{MarkerStyles.Highlighted}",
          BorderColor("red")
        )
      ),

      Def(LoadSheetRowIconCol,
        Padding("2px"),
        FontSize("0.75rem"),
        // * Unset Padding and Margin in Iconcontainer and buttons/dropdowns
        DirectChildDef("div",
          Padding("0"),
          Margin("0")
        )
      ),

      Def(JumpGroupConnection,
        Position(absolute),
        Width("0.5rem"),
        Height("0.75rem")
      ),

      Def(JumpGroupConnectionTop, JumpGroupConnection,
        Top("-0.375rem")
      ),

      Def(JumpGroupConnectionBottom, JumpGroupConnection,
        Bottom("-0.375rem")
      ),

      Def(JumperAttention,
        Margin("0.1rem")
      ),

      // ? LoadSheetRow: OrderButton

      Def(OrderButton,
        Color("grey"),
        BorderRadius("0.25rem"),
        AndDef(MarkerStyles.Selected,
          Color("#195319")
        )
      ),

      // * JumperCircles

      Def(CircleIconContainer,
        BorderRadius("50%"),
        BasicStyles.W2C,
        BasicStyles.H2C,
        JustifyContent(center),
        AlignItems(center),
        Display(flex),
        Position(relative),
        FontSize("0.85rem"),
        Color(SEARCH_BACKGROUND),
        FontWeight(bold)
      ),

      Def(PhotoCircle,
        PhotoVideoCircle,
        Right(PHOTO_VIDEO_ABS_OFFSET),
        Top(PHOTO_VIDEO_ABS_OFFSET)
      ),

      Def(VideoCircle,
        PhotoVideoCircle,
        Right(PHOTO_VIDEO_ABS_OFFSET),
        Bottom(PHOTO_VIDEO_ABS_OFFSET)
      ),

      Def(RainCheckCircle,
        PhotoVideoCircle,
        Left(PHOTO_VIDEO_ABS_OFFSET),
        Top(PHOTO_VIDEO_ABS_OFFSET)
      ),

      Def(ExternalCamCircle,
        PhotoVideoCircle,
        Left(PHOTO_VIDEO_ABS_OFFSET),
        Bottom(PHOTO_VIDEO_ABS_OFFSET)
      ),

      // * PersonEntry

      Def(PersonEntryFirstLine,
        FontSize(".8rem"),
        WhiteSpace(nowrap),
        Overflow(hidden),
        Width("100%"),
        TextOverflow(ellipsis)
      ),

      Def(PersonEntrySecondLine,
        FontSize(".5rem"),
        WhiteSpace(nowrap),
        Overflow(hidden),
        Width("100%"),
        TextOverflow(ellipsis),
        TextTransform(uppercase)
      ),

      // * LoadPreviewCircle

      Def(LoadPreviewCircle,
        BorderRadius("50%"),
        Width("5px"),
        Height("5px"),
        Margin("1px")
      ),

      // ? Wrapper

      Def(EditWindowWrapper,
        MarginLeft(auto),
        Position(relative),
        UserSelect(text),
        Height("100%")
      ),

      // ? Scroll Wrapper
      Def(ScrollWrapper,

        Height("100%"),
        OverflowY(overlay),
        OverflowX(hidden)
      ),

      // ? Main Window

      Def(EditWindow,
        Width(EditWindowWidth),
        BorderRadius("0.3rem"),
        Padding("1rem"),
        BackgroundColor(SEARCH_BACKGROUND)
      ),

      // ?Jump Type Selection
      Def(JumpTypeSelection,
        Display("flex"),
        FlexWrap("wrap"),
        AlignItems("baseline"),
        MarginBottom("0.5rem"),

        Def("& > div",
          MarginRight("0.5rem")
        )
      ),
      Def(JumpTypeSelectionText,

        FontWeight("bolder"),
        MarginLeft("0.5rem")
      ),

      Def(AltitudeSelectionText,

        BasicStyles.SelectableCardSubChild,
        MarginRight("0.5rem"),
        Padding("0.25rem")
      ),

      // ? Person Search Field List
      Def(PersonSearchResultWindow,

        Display(flex),
        FlexWrap(wrap),
        BasicStyles.W24C,
        Position(absolute),
        MaxHeight("80vh"),
        OverflowY(auto),
        Right(EditWindowWidth),
        BackgroundColor(SEARCH_BACKGROUND)
      ),

      Def(PersonSearchResultCard,
        BasicStyles.W22C,
        BasicStyles.H6C,
        Position(relative),
        Border("1px solid black"),
        Margin("0.5rem"),
        Padding("0.5rem"),
        BackgroundColor(SEARCH_BACKGROUND),


        Def($"&.{MarkerStyles.Highlighted}",
          BackgroundColor(LOADSHEET_BGCOLOR)
        ),

        Def($"&.{MarkerStyles.NotInteractable}",
          Background("repeating-linear-gradient( 45deg, transparent, transparent 10px, lightgrey 10px, lightgrey 20px )")
        )
      ),

      

      Def(PersonSearchResultCardAttention,

        Position(absolute),
        Left("-6px"),
        Top("-14px"),
        Padding("3px"),
        BackgroundColor(SEARCH_BACKGROUND)
      ),

      Def(PersonSearchResultCardName,
        BasicStyles.W8C
      ),

      Def(PersonSearchResultCardWork,
        FlexGrow("1"),
        Width("1px"),
        Position(relative)
      ),

      Def(PersonSearchResultCardWorkRequested,
        Position("absolute"),
        Right("100%")
      ),

      Def(PersonSearchResultCardWorkRow,
        FlexWrap(wrap)
      ),

      Def(PersonSearchResultCardWorkPill,

        Width("2rem"),
        BorderRadius("0.5rem"),
        TextAlign(center),
        MarginRight("0.25rem"),
        MarginLeft("0.25rem")
      ),

      Def(PersonSearchResultCardWorkContainer,

        Position(relative),
        Width("1rem"),
        Height("1rem")
      ),

      Def(PersonSearchResultCardWorkIcon,
        Position(absolute)
      ),

      Def(PersonSearchResultCardWorkCircleText,

        Position(absolute),
        Width("100%"),
        FontSize("0.8rem"),
        TextAlign(center)
      ),
      Def(GroupEdit, 
        Def($"& .{MarkerStyles.Selected}",
          Display("inline-block"),
          Padding("2px"),
          Border("2px solid #378347a3")
        )
      ),

      Def(SelectedAddIcon,
        Animation(SelectedAddIcon + IconAnimationPattern)
      ),

      Keyframes(SelectedAddIcon, 
        Def("0%", Opacity("0.4")),
        Def("50%", Opacity("1")),
        Def("100%", Opacity("0.4"))
      )
    );

    /// <summary>
    /// Builds a direct-child selector: for a style rendered as class c it yields "&amp; &gt; .c".
    /// The aircraft-row rules nest with it so that each handle is styled only in that exact parent
    /// chain.
    /// </summary>
    string SelectChild(Style style) => $"& > .{style}";

    /// <summary>
    /// Returns a new rule on each read: full-height, absolutely pinned to the top of the timeline,
    /// mixed into the three bar styles that set their own colour and width.
    /// </summary>
    Rule AbsoluteTimelineContent => Def(
      Height("100%"),
      Position(absolute),
      Top("0")
    );
  }

  // * AircraftRowStylesheet
  partial class ManifestStyles
  {

    // Aircraft Status
    public static Style AircraftRow;

    /// <summary>
    /// Absolute time label nudged 0.5rem left of its position at a smaller font.
    /// </summary>
    public static Style AircraftRowTime;

    /// <summary>
    /// Fixed 8rem by 4rem aircraft column; a line height equal to the height centres the single
    /// text line vertically.
    /// </summary>
    public static Style AircraftRowAircraft;

    public static Style AircraftRowTimelineHeader;
    /// <summary>
    /// Grows to fill the row after the aircraft column and is relatively positioned, so absolute
    /// sheets and bars inside it are placed against the timeline itself.
    /// </summary>
    public static Style AircraftRowTimelineWrapper;

    /// <summary>
    /// Sheets reuse LoadSheetColors, so timeline sheets follow the same status colours as full load
    /// sheets; Selected switches them to translucent green.
    /// </summary>
    public static Style AircraftRowLoadSheet;

    public static Style AircraftRowHourWrapper;
    /// <summary>
    /// Hour blocks share the width equally through flex-grow and are separated by 2px right
    /// borders, removed on the last block so the row has no trailing line.
    /// </summary>
    public static Style AircraftRowHourBlock;

    // Style Settings

    public static Style CurrentTimeBar;
    public static Style SunTimeBar;
    /// <summary>
    /// Darkens elapsed time with a translucent overlay; pointer-events none lets clicks pass
    /// through to the sheets underneath.
    /// </summary>
    public static Style ShadowOfPassedTime;
    /// <summary>
    /// Every selector after the root is nested through SelectChild, so these styles apply only
    /// along AircraftRow &gt; timeline wrapper &gt; sheet or hour wrapper &gt; hour block.
    /// </summary>
    Rule[] AircraftRowRules => RuleSet(
      Def(AircraftRow,
        Width("100%"),
        Display(flex),
        Position(relative),

        Def(SelectChild(AircraftRowAircraft),
          Width("8rem"),
          Height("4rem"),
          LineHeight("4rem"),
          PaddingLeft("0.5rem")
        ),

        Def(SelectChild(AircraftRowTimelineWrapper),
          FlexGrow("1"),
          Position(relative),

          Def(SelectChild(AircraftRowLoadSheet),
            LoadSheetColors,
            Height("90%"),
            Display("inline-block"),
            Position("absolute"),
            Top("0"),
            FontSize("0.6rem"),
            BorderRadius("4px"),
            Padding("4px"),

            Def($"&.{MarkerStyles.Selected}",
              BackgroundColor("#378347a3")
            )
          ),
          Def(SelectChild(AircraftRowHourWrapper),
            Height("100%"),
            Display(flex),
            FlexFlow(row),
            Def(SelectChild(AircraftRowHourBlock),
              Height("100%"),
              FlexGrow("1"),
              BorderRight("2px solid black"),
              Def("&:last-of-type",
                BorderRight(none)
              )
            )
          )
        )
      ),

      Def(AircraftRowTime,
        Position(absolute),
        MarginLeft("-0.5rem"),
        FontSize("0.8rem")
      ),

      // ? Bars

      Def(CurrentTimeBar,
        AbsoluteTimelineContent,
        BackgroundColor("#8c0000"),
        Width("2px")
      ),

      Def(SunTimeBar,
        AbsoluteTimelineContent,
        BackgroundColor("#bec100"),
        Width("2px")
      ),

      Def(ShadowOfPassedTime,
        AbsoluteTimelineContent,
        BackgroundColor("#1b1b1b7a"),
        PointerEvents("none")
      )
    );
  }

  // * SkdyiverStyles
  partial class ManifestStyles
  {
    /// <summary>
    /// Background colours for jumper entries of unknown jump type and for the pilot.
    /// </summary>
    public static Style BgJumptypeUnkown;
    public static Style BgPilot;

    Rule[] SkydiverStyles => RuleSet(
      Def(BgJumptypeUnkown,
        BackgroundColor("#DDDDDD")
      ),

      Def(BgPilot,
        BackgroundColor("#8D3DA7")
      )
    );
  }


  // * LoadSheetStyles
  partial class ManifestStyles
  {
    /// <summary>
    /// Instance constructor assigning LoadSheetColors; field initializers such as PhotoVideoCircle
    /// and EditWindowWidth run before this body. The rule properties read LoadSheetColors only when
    /// accessed, after construction.
    /// </summary>
    public ManifestStyles()
    {
      // Grey base background plus one "&." override per status marker. Later overrides have the
      // same specificity, so if two markers are present the one listed last here wins.
      LoadSheetColors =
        Def(
          BackgroundColor(LOADSHEET_BGCOLOR),
          Def($"&.{OnCall}", BackgroundColor(LOADSHEET_CALL_BGCOLOR)),
          Def($"&.{TakenOff}", BackgroundColor(LOADSHEET_FLIGHT_BGCOLOR)),
          Def($"&.{Landed}", BackgroundColor(LOADSHEET_LANDED_BGCOLOR)),
          Def($"&.{LandingConfirmed}", BackgroundColor(LOADSHEET_LANDING_CONFIRMED_BGCOLOR))
        );
    }

    // * LoadSHeet
    // ===================

    // * LoadShetRowIcons

    const string PHOTO_VIDEO_ABS_OFFSET = "-0.25rem";

    /// <summary>
    /// Shared 1rem round badge with centred text. Its line height equals its height, so one line
    /// sits vertically centred; the four corner circles add only their offsets.
    /// </summary>
    Rule PhotoVideoCircle = Def(
        Position(absolute),
        BorderRadius("50%"),
        Width("1rem"),
        Height("1rem"),
        LineHeight("1rem"),
        TextAlign(center)
    );

    /// <summary>
    /// Left unset until the instance constructor runs; mixed into LoadSheet and
    /// AircraftRowLoadSheet.
    /// </summary>
    Rule LoadSheetColors;
  }

}
