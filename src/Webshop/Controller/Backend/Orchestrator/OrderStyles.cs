/*
 * Builds a CSS rule set of class-bound styles for order cards, comments, clipboard entries,
 * invoices, contacts, statistics, flyouts and tab, icon and text buttons. Static Style fields
 * serve as class handles, and the static constructor hands the type to DOM.RegisterStyles once,
 * before the type is first used. The instance Rules property pairs each handle with declarations
 * through DOM.Def, so an instance built with a Theme is needed to read it. Shared Declaration and
 * Unit fields and several handles are reused inside other definitions, and marker handles such as
 * Left, Right, FirstTimer or Voucher take effect only as nested '&.' or AndDef selectors under
 * another class.
 */
using ACL.MUI;
using ACL.CSS;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
   /// <summary>
   /// Only Rules needs an instance, because it is the one member that reads theme colours; every
   /// other member is static.
   /// </summary>
   public class OrderStyles
   {
      /// <summary>
      /// Shared top margin; the MarginTop rule consists of this declaration alone.
      /// </summary>
      private static readonly Declaration MarginContainerT = DOM.MarginTop( "1rem" );
      /// <summary>
      /// Reused by ContactImportant, ContactOverview and MarginLeft, so changing it moves all three
      /// together.
      /// </summary>
      private static readonly Declaration MarginContainerL = DOM.MarginLeft( "0.5rem" );
      /// <summary>
      /// Paired with MarginContainerL in ContactImportant, giving that 18rem block 0.5rem of space
      /// on both sides.
      /// </summary>
      private static readonly Declaration MarginContainerR = DOM.MarginRight( "0.5rem" );
      /// <summary>
      /// Listed in OrderItemCard and OrderItemCardIconWrapper; OrderItemCard is in turn listed
      /// inside OrderItemCardRow and OrderItemCardSingleColumn.
      /// </summary>
      private static readonly Declaration MarginItemL      = DOM.MarginLeft( "0.2rem" );
      /// <summary>
      /// Gives ContactTextSmall and ContactTextLarge the same 0.2rem right gap between neighbouring
      /// contact texts.
      /// </summary>
      private static readonly Declaration MarginItemR      = DOM.MarginRight( "0.2rem" );
      /// <summary>
      /// Spaces stacked cards 0.2rem apart through OrderItemCardColor and OrderItemCardContainer.
      /// </summary>
      private static readonly Declaration MarginItemB      = DOM.MarginBottom( "0.2rem" );
      /// <summary>
      /// Background of ClipboardItem. As a C# const, its value is copied into any code that reads
      /// it when that code is compiled.
      /// </summary>
      public const            string      GrayCardColor    = "#f3f3f3";

      /// <summary>
      /// Bottom padding of ContactImportant; the m suffix makes the literal a decimal for Unit.Rem.
      /// </summary>
      private static readonly Unit PaddingContainerBottom = Unit.Rem( 0.1m );
      /// <summary>
      /// Left padding of OrderItemCardText, so it also reaches OrderItemCardEmail,
      /// OrderItemCardAmount and UnchangablePrice, which list that style.
      /// </summary>
      private static readonly Unit PaddingContainerLeft   = Unit.Rem( 0.2m );
      /// <summary>
      /// IconButton and TextButton round only their outer corners with this radius: a Left element
      /// gets the two left corners and a Right element the two right ones, so a Left…Right row
      /// reads as one segmented control with square inner joins.
      /// </summary>
      private static readonly Unit IconButtonBorderRadius = Unit.Rem( 0.25m );
      /// <summary>
      /// Read only inside Rules, for PrimaryColor and AttentionColor; if it is null, reading Rules
      /// throws NullReferenceException. The IconButton hover appends "b3" to PrimaryColor: for a
      /// six-digit hex such as #336699 this gives #336699b3, an alpha of 0xb3 = 179/255, about 70%.
      /// </summary>
      private                 Theme        theme;

      /// <summary>
      /// Background of OrderItemCardContainer when the element also carries the FirstTimer class.
      /// </summary>
      public static readonly string FirstTimerColor          = "hsl(134, 53%, 58%)" ;
      /// <summary>
      /// Same hue with alpha 0.1; it is nested under FirstTimer, so it applies only when FirstTimer
      /// and MarkerStyles.NotInteractable are both present.
      /// </summary>
      public static readonly string FirstTimerColorTonedDown = "hsl(134, 53%, 58%, 0.1)" ;

      /// <summary>
      /// Space-separated hsl syntax with a "/ 68%" alpha; used when OrderItemCardContainer carries
      /// ProFlyer.
      /// </summary>
      public static readonly string ProflyerColor = "hsl(217deg 47% 52% / 68%)" ;

      /// <summary>
      /// Keeps the 68% alpha but drops saturation from 47% to 26% and raises lightness from 52% to
      /// 75%; used for ProFlyer cards that are also NotInteractable.
      /// </summary>
      public static readonly string ProflyerColorTonedDown = "hsl(217deg 26% 75% / 68%)" ;

      private static         Unit        MaxHeight  = TandemStyles.OuterContainerHeight -  Unit.Rem( 0.5m );
      
      /// <summary>
      /// Negative 0.5rem left margin pulls the date row left.
      /// </summary>
      public static Style SaveAsPDFRowDate;
      
      /// <summary>
      /// Floats right with a 1rem right gap.
      /// </summary>
      public static Style SaveAsPDFCheckboxWrapper;

      public static Style Remark;

      public static Style SchedulingReasonText;

      /// <summary>
      /// 1rem left margin, unlike MarginLeft, which gets 0.5rem through MarginContainerL.
      /// </summary>
      public static Style MarginLeft1;

      /// <summary>
      /// Combines Styles.IconBase with red, weight 800 and an auto left margin, which pushes the
      /// button to the far end of a flex row.
      /// </summary>
      public static Style DeleteButton;

      public static Style DateRow;

      /// <summary>
      /// The auto left margin pushes the wrapper right, and the 3rem right margin keeps it off the
      /// edge.
      /// </summary>
      public static Style NewOrderButtonWrapper;

      /// <summary>
      /// 30rem wide with centred text; position relative makes it the containing block for the
      /// absolutely placed OrderItemCardIconWrapper.
      /// </summary>
      public static Style OrderItemCard;

      /// <summary>
      /// Lists OrderItemCard first and then sets width to unset, which drops the fixed 30rem width;
      /// items align on their text baseline.
      /// </summary>
      public static Style OrderItemCardRow;

      /// <summary>
      /// Lists OrderItemCard and adds 0.5rem padding on all sides plus a 1px black border;
      /// CommentContainer builds on it.
      /// </summary>
      public static Style OrderItemCardSingleColumn;

      /// <summary>
      /// Overflow hidden, white-space nowrap and text-overflow ellipsis are needed together for a
      /// single-line "…" cut; start alignment overrides the card's centred text.
      /// </summary>
      public static Style OrderItemCardText;

      /// <summary>
      /// Only makes text bold, so it is meant to sit alongside another text style.
      /// </summary>
      public static Style OrderItemCardTextChanged;

      /// <summary>
      /// A fixed 15rem width gives the inherited ellipsis a limit, so long addresses are cut.
      /// </summary>
      public static Style OrderItemCardEmail;

      /// <summary>
      /// End-aligned text with an auto left margin keeps amounts flush right in a flex row.
      /// </summary>
      public static Style OrderItemCardAmount;

      /// <summary>
      /// Light gray by default; nested FirstTimer and ProFlyer selectors replace the background,
      /// and a further nested NotInteractable swaps in the toned-down variants.
      /// </summary>
      public static Style OrderItemCardContainer;

      /// <summary>
      /// Rounded 0.3rem card whose opacity drops to 75% when it also carries
      /// MarkerStyles.NotInteractable.
      /// </summary>
      public static Style OrderItemCardColor;

      /// <summary>
      /// Marker class only: its colours come from the nested selector inside
      /// OrderItemCardContainer.
      /// </summary>
      public static Style FirstTimer;

      /// <summary>
      /// Marker class only, used like FirstTimer with the Proflyer colours.
      /// </summary>
      public static Style ProFlyer;

      /// <summary>
      /// Placed 0.25rem from the top and 0.5rem from the right of the nearest positioned ancestor,
      /// such as OrderItemCard.
      /// </summary>
      public static Style OrderItemCardIconWrapper;

      /// <summary>
      /// 37rem wide with TandemStyles.ShadowContainer; the -0.5rem left margin offsets the
      /// container's own spacing.
      /// </summary>
      public static Style OrderForm;

      /// <summary>
      /// 1rem above and below, no horizontal margin.
      /// </summary>
      public static Style OrderCardsWrapper;

      /// <summary>
      /// Gray 1rem text that turns red when ErrorMessage is also present.
      /// </summary>
      public static Style ContactTextSmall;

      /// <summary>
      /// Has no rule of its own here; it acts only as a modifier of ContactTextSmall.
      /// </summary>
      public static Style ErrorMessage;
      
      public static Style RedeemVoucherOrderEntry;
      
      public static Style ContactTextLarge;

      /// <summary>
      /// 18rem wide with overflow hidden, so longer content is clipped rather than widening the
      /// row.
      /// </summary>
      public static Style ContactImportant;

      public static Style ContactUnimportant;

      public static Style ContactOverview;

      /// <summary>
      /// Builds on BasicStyles.CardChild with auto width and margins on the right and bottom of 0
      /// except 0.5rem top and right.
      /// </summary>
      public static Style TandemEdit;

      public static Style TunnelEdit;

      /// <summary>
      /// 10rem wide; CamSummary lists it and adds an inline flex row.
      /// </summary>
      public static Style Cam;

      /// <summary>
      /// Inline-flex row aligned on baseline, so it flows inside text while keeping Cam's 10rem
      /// width.
      /// </summary>
      public static Style CamSummary;

      /// <summary>
      /// 1rem top padding, reduced to 0.3rem when Voucher is also present.
      /// </summary>
      public static Style Selector;

      /// <summary>
      /// 1.25rem top padding, set to 0 through AndDef when combined with Voucher; the 0.95rem
      /// minimum width keeps single digits from collapsing.
      /// </summary>
      public static Style TicketNumber;

      /// <summary>
      /// Modifier for Selector and TicketNumber; it has no standalone rule.
      /// </summary>
      public static Style Voucher;

      public static Style MarginLeft;

      public static Style MarginTop;

      public static Style IconColor;

      /// <summary>
      /// 3.8rem left margin shared by CommentTextArea, CommentFirstRow and CommentContainer, so all
      /// three start at the same left edge.
      /// </summary>
      private static readonly Declaration CommentMargin = DOM.MarginLeft( "3.8rem" ) ;

      public static Style CheckBoxWrapper;
      /// <summary>
      /// 13.5rem wide, slightly narrower than the 14rem of ContactLanguage.
      /// </summary>
      public static Style ContactItemWidth;
      /// <summary>
      /// White background with the shared comment indent and a 1rem gap below.
      /// </summary>
      public static Style CommentTextArea;
      public static Style CommentFirstRow;
      /// <summary>
      /// Consists only of OrderItemCardText, so it renders like ordinary card text.
      /// </summary>
      public static Style UnchangablePrice;
      public static Style OrderDateText;
      /// <summary>
      /// Gray tab with white text; hover switches to theme.PrimaryColor at 80% opacity, and
      /// MarkerStyles.Selected shows the primary colour at full opacity.
      /// </summary>
      public static Style TabSelectionItem;
      /// <summary>
      /// Applied through AndDef inside TabSelectionItem, so it removes padding only on elements
      /// carrying both classes.
      /// </summary>
      public static Style TabItemSmall;
      public static Style CloseSidebarButton;
      /// <summary>
      /// Gray flex row that wraps; ClipboardChangedMarker on the same element turns it goldenrod.
      /// </summary>
      public static Style ClipboardItem;
      /// <summary>
      /// Marker used only through AndDef on ClipboardItem.
      /// </summary>
      public static Style ClipboardChangedMarker;
      /// <summary>
      /// 6rem name cell cut with an ellipsis; adding ClipboardLastName makes it smaller and gray.
      /// </summary>
      public static Style ClipboardName;
      /// <summary>
      /// Modifier nested under ClipboardName, not a rule of its own.
      /// </summary>
      public static Style ClipboardLastName;
      public static Style ClipboardTitle;
      /// <summary>
      /// Small 0.8rem text with a 1.1rem height; ClipboardTime on the same element turns it gray.
      /// </summary>
      public static Style ClipboardDateTime;
      public static Style ClipboardTime;
      /// <summary>
      /// Lists OrderItemCardColor and OrderItemCardSingleColumn and adds the comment indent.
      /// Flex-shrink 0 stops a flex parent from squeezing the comment below its content height, and
      /// min-height 0 removes any inherited minimum.
      /// </summary>
      public static Style CommentContainer;
      public static Style CommentText;
      public static Style CustomerMessage;
      public static Style CommentCard;
      /// <summary>
      /// Absolutely pinned to the top-right corner of the nearest positioned ancestor.
      /// </summary>
      public static Style CommentCardButtonWrapper;
      /// <summary>
      /// Styles.CardBase is listed first, and the following margin and padding declarations
      /// override its spacing.
      /// </summary>
      public static Style CommentCardItem;
      /// <summary>
      /// Lists CommentCardItem and caps it at 6rem with an ellipsis, matching the 6rem minimum so
      /// the cell stays exactly that wide.
      /// </summary>
      public static Style CommentCardItemOverrideEmail;
      public static Style CommentCardItemRow;
      /// <summary>
      /// Auto left margin plus right-aligned text moves the amount to the right end.
      /// </summary>
      public static Style CommentCardItemAmount;
      public static Style CardHeadline;
      public static Style CardHeadlineWrapper;
      /// <summary>
      /// Capped at TandemStyles.OuterContainerHeight with overflow auto, so long lists scroll while
      /// short ones shrink to fit-content.
      /// </summary>
      public static Style ListContainer;
      public static Style CommentListContainerItem;
      /// <summary>
      /// Width comes from Styles.InvoiceGroupWidth turned into a string by interpolation; zero
      /// margin and horizontal padding let entries fill the group width.
      /// </summary>
      public static Style InvoiceEntryCard;
      public static Style InvoiceGroupCard;
      public static Style RightSidebarContent;
      public static Style RightSidebarWrapper;
      public static Style LatestInvoiceNoStorno;
      /// <summary>
      /// Strikes through the latest invoice when it is a storno.
      /// </summary>
      public static Style LatestInvoiceIsStorno;
      public static Style MultipleItems;
      /// <summary>
      /// Absolutely placed at the right edge of the nearest positioned ancestor.
      /// </summary>
      public static Style HamburgerMenuWrapper;
      public static Style SearchbarWrapper;
      public static Style Searchbar;
      /// <summary>
      /// 4rem gray button with vertical margins; Selected shows the primary colour with white text,
      /// hover uses the 70% alpha variant, and a direct child div receives 0.5rem padding.
      /// </summary>
      public static Style IconButton;
      /// <summary>
      /// Sets the text colour to theme.PrimaryColor.
      /// </summary>
      public static Style IconButtonColorGreen;
      /// <summary>
      /// Sets the text colour to theme.AttentionColor.
      /// </summary>
      public static Style IconButtonColorOrange;
      public static Style IconRow;
      public static Style JumpTypeSelectionContainer;
      /// <summary>
      /// Like IconButton, but with a fixed 2rem height and a dark green Selected state and without
      /// a hover rule.
      /// </summary>
      public static Style TextButton;
      /// <summary>
      /// Marker only: it rounds the left corners of IconButton and TextButton.
      /// </summary>
      public static Style Left;
      /// <summary>
      /// Marker only: it rounds the right corners of IconButton and TextButton.
      /// </summary>
      public static Style Right;
      /// <summary>
      /// 14rem with ellipsis truncation and an aliceblue hover.
      /// </summary>
      public static Style ContactLanguage;
      /// <summary>
      /// Pushed right by the auto left margin and kept 1.5rem from the edge.
      /// </summary>
      public static Style OrderTotalAmount;
      /// <summary>
      /// Position relative turns it into an anchor for absolutely placed children.
      /// </summary>
      public static Style ButtonsAndMailContainer;
      /// <summary>
      /// Absolute, aligned to the right edge of FlyoutContainer; z-index 1001 lifts it above
      /// siblings with a lower stack order, and vertical overflow scrolls past 49.7rem.
      /// </summary>
      public static Style Flyout;
      /// <summary>
      /// Position relative makes it the containing block that Flyout is positioned against.
      /// </summary>
      public static Style FlyoutContainer;
      /// <summary>
      /// 3rem line height with ellipsis truncation and a cornflowerblue hover.
      /// </summary>
      public static Style FlyoutProduct;
      public static Style ResetProductContainer;
      public static Style ResetProductButton;
      public static Style ShowLastOrdersWrapper;
      public static Style EmailRow;
      /// <summary>
      /// Width is the sum of TandemStyles.DayViewWidth, TandemStyles.WeekViewWidth and 1rem, so it
      /// follows those two views when they are resized.
      /// </summary>
      public static Style OrderExtenstionsWrapper;
      /// <summary>
      /// The auto left margin pushes the panel right; the shadow, rounded corners and overflow auto
      /// make it a scrolling card.
      /// </summary>
      public static Style OrderExtenstionsLeft;
      public static Style OrchestratorOuterContainer;
      public static Style StatisticWrapper;
      /// <summary>
      /// Fixed 15rem title with 1rem left padding and the shared top padding.
      /// </summary>
      public static Style StatisticTitle;
      /// <summary>
      /// Auto left margin and end alignment keep quantities flush right, with at least 9rem of
      /// width.
      /// </summary>
      public static Style StatisticQuantity;
      /// <summary>
      /// Private by default access; it only shares 1rem of top padding with StatisticTitle and
      /// StatisticQuantity.
      /// </summary>
      static Style      StatisticTextBase;
      /// <summary>
      /// A Selected element gets a darker blue background, while unselected elements show a pointer
      /// cursor, so only those invite a click.
      /// </summary>
      public static Style      CheckBoxReplacement;
      /// <summary>
      /// Gray rounded container indented 3rem, with white text and a 1.6rem line height.
      /// </summary>
      public static Style      CheckBoxReplacementContainer;

      /// <summary>
      /// Stores the theme that Rules later reads; nothing is resolved here.
      /// </summary>
      public OrderStyles( Theme currentTheme ) => theme = currentTheme;

      /// <summary>
      /// Runs once, after all static field initializers and before the type's first use, passing
      /// OrderStyles as the generic argument and null as the argument.
      /// </summary>
      static OrderStyles() => DOM.RegisterStyles<OrderStyles>( null );
      
      public static Style RowWithMargin;
      public static Style DayGuestCount;
      public static Style ElapsedDay;
      public static Style MarginLeftNegative;
      public static Style MarginLeftZero;
      public static Style RowPaddingRight;
      /// <summary>
      /// Card sub-child whose width is kept between 18rem and 33rem.
      /// </summary>
      public static Style TandemGroupingContainer;
      /// <summary>
      /// 2.6rem spacer for rows that have no checkbox.
      /// </summary>
      public static Style CheckboxPlaceholder;
      public static Style RedeemVoucherInput;

      /// <summary>
      /// Generates the rules.
      /// </summary>
      /// <value>The rules.</value>
      public Rule[] Rules
         => DOM.RuleSet(
            DOM.Def( SaveAsPDFRowDate, DOM.MarginLeft("-0.5rem") ),
            
            DOM.Def(RedeemVoucherInput, DOM.MarginBottom("0.5rem")),
            
            DOM.Def(RedeemVoucherOrderEntry,BasicStyles.SelectableCardChild, DOM.Padding("0.5rem"), DOM.Width("100%")),

            DOM.Def( OrchestratorOuterContainer,
                     BasicStyles.W100,
                     DOM.Height( "96%" ) ),

            DOM.Def( MarginLeft1, DOM.MarginLeft( "1rem" ) ),

            DOM.Def( RowPaddingRight, DOM.PaddingRight( "1rem" ) ),

            DOM.Def( OrderExtenstionsWrapper,
                     DOM.Width( TandemStyles.DayViewWidth + TandemStyles.WeekViewWidth + Unit.Rem( 1 ) ) ),

            DOM.Def( CheckboxPlaceholder, DOM.Width( "2.6rem" ) ),

            DOM.Def( OrderExtenstionsLeft,
                     DOM.BorderRadius( "0.3rem" ),
                     DOM.Margin( "1rem 0.5rem 0.5rem auto" ),
                     DOM.BoxShadow( "rgba( 0, 0, 0, 0.24 ) 0px 3px 8px" ),
                     DOM.Overflow( "auto" ),
                     DOM.Padding( "1rem" ) ),

            DOM.Def( TandemGroupingContainer,
                     BasicStyles.CardSubChild,
                     DOM.Padding( "0.5rem" ),
                     DOM.MaxWidth( "33rem" ),
                     DOM.MinWidth( "18rem" ) ),

            DOM.Def( ListContainer,
                     DOM.MaxHeight( TandemStyles.OuterContainerHeight ),
                     DOM.Padding( "1rem" ),
                     DOM.Height( "fit-content" ),
                     DOM.Overflow( "auto" ) ),

            DOM.Def( CommentListContainerItem,
                     DOM.Height( "100%" ),
                     DOM.Overflow( "auto" ) ),

            DOM.Def( IconRow, DOM.FontSize( "1.3rem" ) ),

            DOM.Def( EmailRow, DOM.FlexWrap( "wrap" ), DOM.Margin( "0 0 0.25rem 0.3rem" ) ),

            DOM.Def( TabSelectionItem,
                     BasicStyles.SelectableCardChild,
                     ACL.NUI.Styles.P2,
                     ACL.NUI.Styles.TextWhite,
                     DOM.BackgroundColor( "lightgray" ),
                     DOM.BorderColor( "lightgray" ),
                     ACL.NUI.Styles.M0,
                     ACL.NUI.Styles.HFit,
                     DOM.MarginTop( "0.1rem" ),
                     DOM.AndDef( TabItemSmall, DOM.Padding( "0" ) ),
                     DOM.AndDef( ":hover", DOM.BackgroundColor( theme.PrimaryColor ), DOM.BorderColor( theme.PrimaryColor ), DOM.Opacity( "80%" ) ),
                     DOM.AndDef( MarkerStyles.Selected, DOM.BackgroundColor( theme.PrimaryColor ), DOM.BorderColor( theme.PrimaryColor ) ) ),

            DOM.Def( IconButtonColorGreen, DOM.Color( theme.PrimaryColor ) ),
            DOM.Def( IconButtonColorOrange, DOM.Color( theme.AttentionColor ) ),

            DOM.Def( CloseSidebarButton,
                     DOM.Height( "fit-content" ) ),

            DOM.Def( MarginLeftNegative, DOM.MarginLeft( "-1rem" ) ),

            DOM.Def( MarginLeftZero, DOM.MarginLeft( "0" ) ),

            DOM.Def( OrderItemCardColor, MarginItemB, DOM.BorderRadius( "0.3rem" )
            , DOM.AndDef( MarkerStyles.NotInteractable, DOM.Opacity( "75%" ) ) ),

            DOM.Def( SchedulingReasonText, DOM.MarginLeft( "0.5rem" ) ),

            DOM.Def( CommentTextArea, DOM.BackgroundColor( "white" ), CommentMargin, DOM.MarginBottom( "1rem" ) ),

            DOM.Def( CommentFirstRow, CommentMargin ),

            DOM.Def( CommentContainer, OrderItemCardColor, OrderItemCardSingleColumn, DOM.TextAlign( "left" ), CommentMargin, DOM.MinHeight( "0" ), 
               DOM.BorderRadius("0.3rem"), DOM.FlexShrink("0") ),

            DOM.Def( ElapsedDay,
                     DOM.BackgroundColor( "purple" ),
                     DOM.Color( "white" ),
                     DOM.Padding( "0.25rem" ),
                     DOM.MarginLeft( "-0.7rem" ),
                     DOM.MarginBottom( "-0.7rem" ),
                     DOM.BorderBottomLeftRadius( "0.3rem" ),
                     DOM.BorderTopRightRadius( "0.3rem" ) ),

            DOM.Def( RowWithMargin, Styles.AlignItemsCenter, DOM.MarginLeft( "0.5rem" ) ),

            DOM.Def( OrderDateText, DOM.MarginRight( "1rem" ) ),

            DOM.Def( CommentText, DOM.Padding("0 0.5rem")),

            DOM.Def( SaveAsPDFCheckboxWrapper, DOM.MarginRight( "1rem" ), Styles.FloatRight ),

            DOM.Def( Remark, DOM.Width( "100%" ), DOM.Padding( "1rem" ) ),

            DOM.Def( UnchangablePrice, OrderItemCardText ),

            DOM.Def( DayGuestCount,
                     DOM.Width( "2rem" ),
                     DOM.Height( "2rem" ),
                     DOM.BackgroundColor( "rebeccapurple" ),
                     DOM.TextAlign( "center" ),
                     DOM.MarginLeft( "auto" ),
                     DOM.Color( "white" ),
                     DOM.PaddingTop( "0.25rem" ),
                     DOM.BorderBottomLeftRadius( "50%" ) ),

            DOM.Def( CheckBoxReplacementContainer,
                     DOM.BackgroundColor( "#98a2ae" ),
                     DOM.BorderRadius( "0.3rem" ),
                     DOM.MarginLeft( "3rem" ),
                     DOM.Color( "white" ),
                     DOM.LineHeight( "1.6rem" ),
                     DOM.Height( "fit-content" ) ),

            DOM.Def( CheckBoxReplacement,
                     DOM.Padding( "0.5rem" ),
                     DOM.BorderRadius( "0.3rem" ),
                     DOM.Def( $"&:not(.{MarkerStyles.Selected})", DOM.Cursor( "pointer" ) ),
                     DOM.Def( $"&.{MarkerStyles.Selected}", DOM.BackgroundColor( "#5c83a6" ) ) ),

            DOM.Def( OrderItemCard, MarginItemL, DOM.Width( "30rem" ), DOM.TextAlign( "center" ), DOM.MinHeight( "1.5rem" ), DOM.Position( "relative" ) ),

            DOM.Def( OrderItemCardRow, OrderItemCard, DOM.Width( "unset" ), BasicStyles.AlignItemsBaseline ),

            DOM.Def( OrderItemCardSingleColumn, OrderItemCard, DOM.Padding( "0.5rem 0.5rem 0.5rem 0.5rem" ), DOM.Border( "1px solid black" ) ),

            DOM.Def( ShowLastOrdersWrapper, DOM.MarginTop( "0.5rem" ) ),

            DOM.Def( DateRow, DOM.MarginLeft( "1rem" ) ),

            DOM.Def( ResetProductContainer, DOM.PaddingBottom( "0.5rem" ) ),

            DOM.Def( StatisticWrapper,
                     DOM.MarginLeft( "1rem" ),
                     DOM.BackgroundColor( "lightgray" ),
                     DOM.MarginBottom( "0.1rem" ),
                     DOM.Height( "3rem" ),
                     DOM.Width( "fit-content" ),
                     DOM.BorderRadius( "0.25rem" ) ),

            DOM.Def( StatisticTextBase, DOM.PaddingTop( "1rem" ) ),
            DOM.Def( StatisticTitle, DOM.Width( "15rem" ), DOM.PaddingLeft( "1rem" ), StatisticTextBase ),
            DOM.Def( RightSidebarContent,
                     DOM.MaxHeight( TandemStyles.OuterContainerHeight ),
                     DOM.Overflow( "auto" ) ),
            DOM.Def( RightSidebarWrapper, DOM.MarginTop( "0.5rem" ) ),

            DOM.Def( StatisticQuantity, DOM.MarginLeft( "auto" ), StatisticTextBase, DOM.PaddingRight( "1rem" ), DOM.MinWidth( "9rem" ), DOM.TextAlign( "end" ) ),

            DOM.Def( ResetProductButton, DOM.MarginLeft( "auto" ) ),

            DOM.Def( NewOrderButtonWrapper, DOM.MarginRight( "3rem" ), DOM.MarginLeft( "auto" ) ),

            DOM.Def( ContactItemWidth, DOM.Width( "13.5rem" ) ),
            DOM.Def( ContactLanguage, DOM.Width( "14rem" ), DOM.Overflow( "hidden" ), DOM.TextOverflow( "ellipsis" ), DOM.Margin( "0.2rem" ), DOM.LineHeight( "1.5rem" ),
                     DOM.Def( "&:hover", DOM.BackgroundColor( "aliceblue" ) ) ),

            DOM.Def( SearchbarWrapper,
                     DOM.MarginRight( "2rem" ) ),
            DOM.Def( Searchbar, DOM.Width( "13rem" ) ),

            DOM.Def( DeleteButton, Styles.IconBase, DOM.Color( "red" ), DOM.FontSize( "1.4rem" ), DOM.FontWeight( "800" ), DOM.MarginLeft( "auto" ) ),

            DOM.Def( OrderTotalAmount, DOM.MarginLeft( "auto" ), DOM.MarginRight( "1.5rem" ), DOM.Width( "fit-content" ) ),

            DOM.Def( ButtonsAndMailContainer, DOM.Position( "relative" ) ) ,
            
            DOM.Def( IconButton,
                     DOM.MarginTop( "0.5rem" ),
                     DOM.MarginBottom( "0.5rem" ),
                     DOM.BackgroundColor( "gainsboro" ),
                     DOM.Width( "4rem" ),
                     ACL.NUI.Styles.TextCenter,
                     ACL.NUI.Styles.CursorPointer,
                     DOM.Def( $"&.{Left}", DOM.BorderBottomLeftRadius( IconButtonBorderRadius ), DOM.BorderTopLeftRadius( IconButtonBorderRadius ) ),
                     DOM.Def( $"&.{Right}", DOM.BorderBottomRightRadius( IconButtonBorderRadius ), DOM.BorderTopRightRadius( IconButtonBorderRadius ) ),
                     DOM.Def( $"&.{MarkerStyles.Selected}", DOM.BackgroundColor( theme.PrimaryColor ), DOM.Color( "white" ) ),
                     DOM.AndDef( ":hover", DOM.BackgroundColor( theme.PrimaryColor + "b3" ), DOM.Color( "white" ) ),
                     DOM.Def( "& > div", DOM.Padding( "0.5rem" ) ) ),

            DOM.Def( CommentCard, Styles.CardBase, DOM.BorderRadius( "0.3rem" ) ),

            DOM.Def( CommentCardItem, Styles.CardBase,
                     DOM.Margin( "0" ), DOM.MarginLeft( "0.5rem" ), DOM.MinWidth( "6rem" ), DOM.Width( "fit-content" ), DOM.PaddingLeft( "0" ),
                     DOM.PaddingRight( "0.5rem" ) ),

            DOM.Def( CommentCardItemOverrideEmail, CommentCardItem, DOM.MaxWidth( "6rem" ), DOM.Overflow( "hidden" ), DOM.TextOverflow( "ellipsis" ) ),

            DOM.Def( CommentCardItemRow, DOM.MarginTop( "-0.5rem" ) ),

            DOM.Def( CommentCardItemAmount, CommentCardItem, DOM.MarginLeft( "auto" ), DOM.TextAlign( "right" ) ),

            DOM.Def( CommentCardButtonWrapper, DOM.Position( "absolute" ), DOM.Top( "0" ), DOM.Right( "0" ) ),

            DOM.Def( CardHeadline, DOM.FontSize( "1.2rem" ), DOM.PaddingLeft("0.5rem") ),

            DOM.Def( CardHeadlineWrapper, DOM.JustifyContent( "space-between" ) ),

            DOM.Def( ClipboardTitle, DOM.MarginBottom( "1rem" ), DOM.MarginTop( "1rem" ), DOM.FontSize( "1.2rem" ), DOM.Padding( "0.5rem" ) ),

            DOM.Def( ClipboardItem, DOM.BackgroundColor( GrayCardColor ), DOM.MarginBottom( "0.1rem" ), DOM.MarginRight( "0.1rem" ), DOM.Padding( "0.5rem" ), DOM.Display( "flex" ), DOM.FlexWrap("wrap"),
                     DOM.AndDef( ClipboardChangedMarker,  DOM.BackgroundColor( "goldenrod" ) ) ),
            DOM.Def( ClipboardDateTime, DOM.FontSize( "0.8rem" ), DOM.PaddingLeft( "0.3rem" ), DOM.Height( "1.1rem" ),
                     DOM.PaddingTop("0.1rem"),
                     DOM.Def( $"&.{ClipboardTime}", DOM.Color("gray") ) ),
            DOM.Def( ClipboardName, DOM.Width( "6rem" ), DOM.Overflow( "hidden" ), DOM.TextOverflow( "ellipsis" ), DOM.PaddingTop("0.1rem"),
                     DOM.PaddingLeft("0.3rem"),
                     DOM.Def( $"&.{ClipboardLastName}", DOM.FontSize( "0.9rem" ), DOM.Color( "gray" ), DOM.PaddingTop("0.1rem") ) ),

            DOM.Def( FlyoutContainer, DOM.Position( "relative" ) ),
            DOM.Def( Flyout,
                     DOM.Width( "15rem" ),
                     DOM.MaxHeight( "49.7rem" ),
                     DOM.Position( "absolute" ),
                     DOM.BackgroundColor( "aliceblue" ),
                     DOM.OverflowY( "auto" ),
                     DOM.Right( "0" ),
                     DOM.ZIndex( "1001" ) ),

            DOM.Def( FlyoutProduct,
                     DOM.LineHeight( "3rem" ),
                     DOM.PaddingLeft( "1rem" ),
                     DOM.Overflow( "hidden" ),
                     DOM.TextOverflow( "ellipsis" ),
                     DOM.Def( "&:hover", DOM.BackgroundColor( "cornflowerblue" ) ) ),

            DOM.Def( TextButton,
                     DOM.BackgroundColor( "gainsboro" ),
                     DOM.Width( "4rem" ),
                     DOM.Height( "2rem" ),
                     DOM.TextAlign( "center" ),
                     DOM.PaddingTop( "0.3rem" ),
                     DOM.Def( $"&.{Left}", DOM.BorderBottomLeftRadius( IconButtonBorderRadius ), DOM.BorderTopLeftRadius( IconButtonBorderRadius ) ),
                     DOM.Def( $"&.{Right}", DOM.BorderBottomRightRadius( IconButtonBorderRadius ), DOM.BorderTopRightRadius( IconButtonBorderRadius ) ),
                     DOM.Def( $"&.{MarkerStyles.Selected}", DOM.BackgroundColor( "darkgreen" ) ) ),

            DOM.Def( CheckBoxWrapper, DOM.MarginBottom( "0.5rem" ), DOM.PaddingLeft( "0.55rem" ) ),

            DOM.Def(
               OrderItemCardContainer,
               MarginItemB,
               DOM.BorderRadius( "0.3rem" ),
               DOM.BackgroundColor( "lightgray" ),
               DOM.Def( $"&.{FirstTimer}", DOM.BackgroundColor( FirstTimerColor ), DOM.Def( $"&.{MarkerStyles.NotInteractable}", DOM.BackgroundColor( FirstTimerColorTonedDown ) ) ),
               DOM.Def( $"&.{ProFlyer}", DOM.BackgroundColor( ProflyerColor ), DOM.Def( $"&.{MarkerStyles.NotInteractable}", DOM.BackgroundColor( ProflyerColorTonedDown ) ) )
            ),

            DOM.Def(
               OrderItemCardText,
               DOM.Overflow( "hidden" ),
               DOM.TextOverflow( "ellipsis" ),
               DOM.TextAlign( "start" ),
               DOM.PaddingLeft( PaddingContainerLeft ),
               DOM.WhiteSpace( "nowrap" )
            ),

            DOM.Def( OrderItemCardTextChanged, DOM.FontWeight( "bold" ) ),

            DOM.Def( OrderItemCardEmail, OrderItemCardText, DOM.Width( "15rem" ) ),

            DOM.Def( OrderItemCardAmount, OrderItemCardText, DOM.TextAlign( "end" ), DOM.MarginLeft( "auto" ) ),

            DOM.Def( OrderForm, DOM.Width( "37rem" ), TandemStyles.ShadowContainer, DOM.MarginLeft( "-0.5rem" ), DOM.PaddingTop(  "0.5rem") ),

            DOM.Def( IconColor, DOM.Color( "#595959" ) ),

            DOM.Def( InvoiceEntryCard, Styles.CardBase, DOM.Margin( "0" ), DOM.Width( $"{Styles.InvoiceGroupWidth}" ), DOM.PaddingLeft( "0" ), DOM.PaddingRight( "0" ) ),

            DOM.Def( InvoiceGroupCard, Styles.CardBase ),

            DOM.Def( LatestInvoiceIsStorno, DOM.TextDecoration( "line-through" ) ),

            DOM.Def( HamburgerMenuWrapper, DOM.Position( "absolute" ), DOM.Right( "0" ) ),

            DOM.Def( OrderItemCardIconWrapper, MarginItemL, DOM.Position( "absolute" ), DOM.Top( "0.25rem" ), DOM.Right( "0.5rem" ) ),

            DOM.Def(
               ContactTextSmall,
               DOM.FontSize( "1rem" ),
               MarginItemR,
               DOM.Color( "#676767" ),
               DOM.Def( $"&.{ErrorMessage}", DOM.Color( "red" ) )
            ),

            DOM.Def(
               ContactTextLarge,
               DOM.FontSize( "1.2rem" ),
               MarginItemR
            ),

            DOM.Def(
               ContactImportant,
               DOM.Width( "18rem" ),
               DOM.Overflow( "hidden" ),
               MarginContainerR,
               MarginContainerL,
               DOM.PaddingBottom( PaddingContainerBottom )
            ),

            DOM.Def( ContactOverview, MarginContainerL ),

            DOM.Def( TandemEdit, BasicStyles.CardChild, DOM.Width( "auto" ), DOM.Margin( "0.5rem 0.5rem 0 0" ) ),

            DOM.Def( JumpTypeSelectionContainer, DOM.PaddingTop( "0.6rem" ), DOM.Height( "3rem" ) ),

            DOM.Def( TunnelEdit, DOM.MarginLeft( "2rem" ) ),

            DOM.Def( Cam, DOM.Width( "10rem" ) ),

            DOM.Def( CamSummary, Cam, DOM.Display( "inline-flex" ), DOM.FlexDirection( "row" ), DOM.AlignItems( "baseline" ) ),

            DOM.Def( Selector, DOM.PaddingTop( "1rem" ), DOM.Def($"&.{Voucher}", DOM.PaddingTop("0.3rem"))),

            DOM.Def( TicketNumber, DOM.PaddingTop( "1.25rem" ), DOM.FontSize( "0.9rem" ), DOM.MinWidth( "0.95rem" ), DOM.AndDef( Voucher, DOM.PaddingTop( "0" ) ) ),
            
            DOM.Def(MarginLeft, MarginContainerL),

            DOM.Def(MarginTop, MarginContainerT),

            DOM.Def(OrderCardsWrapper, DOM.Margin("1rem 0"))

         );
   }
}
