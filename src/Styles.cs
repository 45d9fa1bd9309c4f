/*
 * Defines the application's shared CSS classes as static Style handles plus theme-dependent rule
 * sets, and gathers the stylesheet for the whole app. The two constructors hand a theme to
 * StylesBase, and the rule-set properties read it back through CurrentTheme, so primary and
 * background colors follow the theme chosen at construction. GetRules joins the base class's rules
 * with those of many feature-specific style classes and the ACL.NUI style set, in a fixed order,
 * into one array. Shared Unit values feed static Declarations that the card styles reuse, and many
 * definitions pass earlier Styles as arguments to build on them.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;
using MainApp.Billing.Style;
using MainApp.Controller.ProductView.Webshop;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Manifest.Controller.Backend.AttendanceController;
using MainApp.Manifest.Controller.Backend.HalfSheetView;
using MainApp.Manifest.Controller.Backend.ManifestView;
using MainApp.Manifest.Controller.Backend.PersonView;
using static MainApp.Manifest.Controller.Backend.WorkRotationOverviewController;
using static MainApp.Manifest.Controller.LoadViewController;
using MainApp.Manifest.Controller.SharedViews.Order;
using MainApp.Webshop.Controller;
using static MainApp.Webshop.Controller.Backend.EmailSmsController;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using MainApp.Webshop.Controller.Backend.Planning.Course;
using MainApp.Webshop.Controller.Backend.Planning.Tandem;
using MainApp.Webshop.Controller.Backend.Planning.Tunnel;
using static MainApp.Webshop.Controller.Backend.SearchController;
using static MainApp.Webshop.Controller.Backend.TandemCheckout;
using MainApp.Webshop.Controller.CustomFrontends;
using MainApp.Webshop.Controller.CustomFrontends.Solbeno;
using MainApp.Webshop.Controller.CustomFrontends.Hurricane;
using static MainApp.Webshop.Static.ContactSearchFlyout;
using MainApp.Webshop2.Controller.MobileView;
using ACL.UI.Manager;
using ACL.ContextComponents.UserManagement.UI;
using System.Linq;
using System.IO;
using static ACL.NUI.Styles;

namespace MainApp
{
    /// <summary>
    /// The static Style fields below are class handles shared across the app; the private rule-set
    /// properties at the end of the class attach their declarations.
    /// </summary>
    class Styles : StylesBase<Styles>
    {
        /// <summary>
        /// Eight-digit hex color, so its last two digits carry alpha. Being const, it is copied
        /// into calling code at compile time, so other assemblies that use it must be rebuilt after
        /// a change.
        /// </summary>
        public const string SelectionColor = "#378347a3";

        public static Style DropdownSearchResult;
        /// <summary>
        /// Plain yellow highlight, distinct from MarkerStyles.Selected, which several rules below
        /// use as a state modifier.
        /// </summary>
        public static Style Selected;
        public static Style DisableUserSelect;
        public static Style HeaderStyle;
        /// <summary>
        /// Styled through a raw child selector: every direct div child from the second one on gets
        /// a 0.8rem left margin, so space appears only between items and never before the first.
        /// </summary>
        public static Style MultiTextRow;
        public static Style W100;
        public static Style H100;
        /// <summary>
        /// Styled only through an :only-child selector, so the element is hidden just when its
        /// parent holds nothing else.
        /// </summary>
        public static Style HideIfNoSiblings;
        public static Style NotVisible;
        /// <summary>
        /// Pushes the element right with margin-left: auto, which absorbs the free space in a flex
        /// row; it does not set CSS float.
        /// </summary>
        public static Style FloatRight;
        /// <summary>
        /// Has no base declarations, only a :hover rule, so it changes nothing until the pointer is
        /// over the element.
        /// </summary>
        public static Style Clickable;
        public static Style Text;
        /// <summary>
        /// Builds on EmptySquare and adds a 50% border radius, so both shapes share the same size
        /// and right margin.
        /// </summary>
        public static Style EmptyCircle;
        public static Style EmptySquare;
        public static Style TagRow;
        /// <summary>
        /// Used as a modifier on Tag: a tag that also carries this class collapses to zero width
        /// with overflow hidden.
        /// </summary>
        public static Style HiddenMarker;
        public static Style Tag;
        /// <summary>
        /// Absolutely placed 28px from the left and 13px from the top in white bold text; it
        /// anchors to the nearest positioned ancestor, which Tag supplies through position:
        /// relative when it contains the text.
        /// </summary>
        public static Style TagText;
        public static Style TagIcon;

        public static Style BaseCard;
        public static Style CardWithPadding;
        /// <summary>
        /// Repeats CardWithPadding and then sets margin-left to 0; the later declaration wins,
        /// cancelling BaseCard's 0.5rem.
        /// </summary>
        public static Style CardWithPaddingNoMargin;

        public static Style PhoneCountrySpecific;
        /// <summary>
        /// Absolutely placed 3.2rem down with z-index 99, so the country list overlays the content
        /// beneath its positioned ancestor.
        /// </summary>
        public static Style PhoneCountrySpecificCollection;
        public static Style PhoneCountrySpecificSelectionText;

        public static Style GenericHover;
        public static Style BgPrimary;
        /// <summary>
        /// Appends "12" to the theme's primary color: for a primary of #336699 this gives
        /// #33669912, alpha 0x12, about 7% opacity. The result is valid only when PrimaryColor is a
        /// six-digit hex string.
        /// </summary>
        public static Style BgPrimaryMuted;

        /// <summary>
        /// Has three states. NotInteractable greys it out with a not-allowed cursor. Hover, applied
        /// only without NotInteractable through a :not() selector, fills it with the primary color
        /// at 75% opacity. Selected fills it with the primary color. FrontendSelection starts from
        /// Package and adds a fixed background.
        /// </summary>
        public static Style Package;
        public static Style FrontendSelection;

        public static Style W7P5C;
        public static Style ContactContainer;
        public static Style W27C;
        public static Style W7Point7C;
        public static Style W31C;
        public static Style W10;
        public static Style W90;
        public static Style PositionRelative;
        public static Style PositionAbsolute;
        public static Style Border;
        public static Style BorderTop;
        public static Style TextAlignCenter;
        public static Style FitContent;
        public static Style MinHeightRow;
        /// <summary>
        /// Adds CardBackgroundColor on top of CardBaseWithoutBackground, which brings CardMargin,
        /// CardPadding, CardWidth and position: relative.
        /// </summary>
        public static Style CardBase;
        public static Style CardBaseWithoutBackground;
        public static Style CardText;
        public static Style CardTextAlignEnd;

        public static Style RedText;
        /// <summary>
        /// Pinned to the top-right corner; inside a card it anchors to the card's position:
        /// relative.
        /// </summary>
        public static Style CardButton;
        public static Style TextAlignRight;
        /// <summary>
        /// Builds on CardText's padding and line height, then pushes right through FloatRight's
        /// auto left margin.
        /// </summary>
        public static Style CardTextFloatRight;
        public static Style OverflowVisible;
        public static Style OverflowAuto;

        // backgrounds
        public static Style MainBackgroundColor;

        public static Style AlignItemsBaseline;
        public static Style AlignItemsCenter;
        public static Style ShopContainer;
        /// <summary>
        /// Starts from ShopContainer's centred flex column, then sets a width of 30rem that
        /// overrides the inherited 32rem, and adds a white, rounded background.
        /// </summary>
        public static Style TelmerioShopContainer;
        /// <summary>
        /// Fixed, with all four insets at 0, so it covers the whole viewport; ClosePDFPreview sits
        /// absolutely at its bottom-left corner.
        /// </summary>
        public static Style PDFPreview;
        public static Style ClosePDFPreview;
        /// <summary>
        /// Red and bold through RedText, at most 2rem wide and pushed to the row end by an auto
        /// left margin; hovering adds a grey, rounded background and a pointer cursor.
        /// </summary>
        public static Style DeleteButton;
        public static Style DeleteButtonPlaceholder;

        public static Style EMailTemplateContainer;
        public static Style TemplateList;
        public static Style TemplateListItem;
        public static Style TemplateListItemText;
        public static Style TemplateExclamationIcon;

        public static Style BreakSpaces;
        public static Style LineThrough;

        public static Style HeightFitContent;
        /// <summary>
        /// Combines FitContent and HeightFitContent from a different rule set, so the icon shrinks
        /// to its content in both directions.
        /// </summary>
        public static Style IconBase;

        public static Style ReportNumberCounter;
        public static Style HeadsupEmailCardContainer;
        public static Style HeadsupEmailCard;
        public static Style CamTitle;
        public static Style SpaceBetween;
        public static Style Bold;
        public static Style LocationRow;
        /// <summary>
        /// Background and border share LocationFormColor so the border blends into the fill;
        /// MarkerStyles.Selected swaps both to the theme's primary color.
        /// </summary>
        public static Style LocationForm;

        public static Style UiConfigOrderFormProperty;
        public static Style UiConfigOrderFormPropertyAdditionalRender;
        public static Style UiConfigOrderFormPropertyName;
        public static Style UiConfigOrderFormPropertiesTitle;

        /// <summary>
        /// Read each time WebshopRules is evaluated, so a new value applies to rule sets built
        /// afterwards.
        /// </summary>
        static string LocationFormColor = "#808080";

        /// <summary>
        /// Both constructors pass the theme to StylesBase; the rule-set properties read it back
        /// through CurrentTheme.
        /// </summary>
        public Styles(string theme)
            : base(theme)
        { }

        public Styles(Theme theme)
            : base(theme)
        { }

        /// <summary>
        /// Static initializers run in text order, so these Unit values must stay above the
        /// Declaration fields that read them; moved below, those fields would read the unassigned
        /// default.
        /// </summary>
        public static Unit InlinePaddingValue = Unit.Rem(0.5m);
        public static Unit TextFloatRightPaddingValue = Unit.Rem(0.5m);

        public static Unit CardMarginValue = Unit.Rem(0.5m);
        public static Unit CardPaddingValue = Unit.Rem(0.5m);
        public static Unit CardWidthValue = Unit.Rem(30);
        public static Unit InvoiceGroupWidth = Unit.Rem(24);

        /// <summary>
        /// Margin shorthand is top, right, bottom, left, so with 0.5rem this yields "0 0 0.5rem
        /// 0.5rem": margin only at the bottom and left. These Declarations are built once at type
        /// initialization, so later changes to the public Value fields do not reach them.
        /// </summary>
        public static readonly Declaration CardMargin = DOM.Margin($"0 0 {CardMarginValue} {CardMarginValue}");
        public static readonly Declaration CardPadding = DOM.Padding(CardPaddingValue);
        public static readonly Declaration CardWidth = DOM.Width(CardWidthValue);
        public static readonly Declaration InlinePadding = DOM.PaddingLeft(InlinePaddingValue);
        public static readonly string CardBackgroundColor = "#f5f5f0";

        /// <summary>
        /// Each call creates fresh instances of every feature style class and returns a new array;
        /// the order of concatenation fixes the order of the rules in the result. Classes that take
        /// a theme get CurrentTheme, and the rest are built without one. Fully qualified names
        /// separate the two TandemStyles and the two OrderStyles classes, and keep ACL.NUI.Styles
        /// apart from this class of the same name.
        /// </summary>
        public Rule[] GetRules() => base.GetRules()
            .Concat(ShopStyles.GetRules(CurrentTheme))
            .Concat(DOM.GetRulesOfType(new ManifestStyles()))
            .Concat(DOM.GetRulesOfType(new LoadViewStyles()))
            .Concat(DOM.GetRulesOfType(new AtStyles()))
            .Concat(DOM.GetRulesOfType(new WrStyles()))
            .Concat(DOM.GetRulesOfType(new PvStyles()))
            .Concat(DOM.GetRulesOfType(new BackendStyles()))
            .Concat(DOM.GetRulesOfType(new HalfSheetStyles()))
            .Concat(DOM.GetRulesOfType(new MainApp.Manifest.Controller.SharedViews.Order.OrderStyles()))
            .Concat(DOM.GetRulesOfType(new TunnelStyles()))
            .Concat(DOM.GetRulesOfType(new MainApp.Webshop.Controller.Backend.Orchestrator.TandemStyles(CurrentTheme)))
            .Concat(DOM.GetRulesOfType(new MainApp.Webshop.Controller.Backend.Planning.Tandem.TandemStyles()))
            .Concat(DOM.GetRulesOfType(new MainApp.Webshop.Controller.Backend.Planning.Course.CourseStyles()))
            .Concat(DOM.GetRulesOfType(new MainApp.Webshop.Controller.Backend.Orchestrator.OrderStyles(CurrentTheme)))
            .Concat(DOM.GetRulesOfType(new MainApp.Webshop.Controller.Backend.SearchController.SearchStyles()))
            .Concat(DOM.GetRulesOfType(new MainApp.Webshop.Controller.Backend.Orchestrator.TunnelBookingStyles()))
            .Concat(DOM.GetRulesOfType(new MainApp.Webshop.Controller.Backend.Orchestrator.CourseBookingStyles()))
            .Concat(DOM.GetRulesOfType(new MainApp.Controller.ProductView.Webshop.ProductStyles(CurrentTheme)))
            .Concat(DOM.GetRulesOfType(new HurricaneStyles()))
            .Concat(DOM.GetRulesOfType(new ContactSearchFlyoutStyles()))
            .Concat(DOM.GetRulesOfType(new ACL.ContextComponents.UserManagement.UI.Styles()))
            .Concat(DOM.GetRulesOfType(new MobileViewStyles(CurrentTheme)))
            .Concat(DOM.GetRulesOfType(new HistoryStyles()))
            .Concat(DOM.GetRulesOfType(new SolbenoStyles()))
            .Concat(DOM.GetRulesOfType(new CartStyles(CurrentTheme)))
            .Concat(DOM.GetRulesOfType(new PrintStyles()))
            .Concat(DOM.GetRulesOfType(new TandemCheckoutStyles()))
            .Concat(DOM.GetRulesOfType(new EmailSmsStyles()))
            .Concat(DOM.GetRulesOfType(new SpecialEventStyles(CurrentTheme)))
            .Concat(new ACL.NUI.Styles().GetRules())
            .ToArray();

        /// <summary>
        /// Expression-bodied, so every read builds a new rule set from CurrentTheme as it is at
        /// that moment. DropdownSearchResult gives both hover and MarkerStyles.Selected the same
        /// grey, and only hover adds rounding and a shadow.
        /// </summary>
        Rule[] Rules => DOM.RuleSet(
            DOM.Def(DropdownSearchResult, CursorPointer, P2, DOM.AndDef(":hover", BgGray300, Rounded, ShadowXl), DOM.AndDef(MarkerStyles.Selected, BgGray300)),
            DOM.Def(Selected, DOM.BackgroundColor("yellow")),
            DOM.Def(Package, Rounded, P2, TextGray600, FontSemiBold, WFit, DOM.AndDef(MarkerStyles.NotInteractable, TextGray400, BgGray300, CursorNotAllowed), DOM.AndDef($":not(.{MarkerStyles.NotInteractable}):hover", CursorPointer, TextWhite, DOM.BackgroundColor(CurrentTheme.PrimaryColor), Opacity75), DOM.AndDef(MarkerStyles.Selected, DOM.BackgroundColor(CurrentTheme.PrimaryColor), TextWhite)),
            DOM.Def(FrontendSelection, Package, DOM.BackgroundColor("#dadde3")),
            DOM.Def(W7P5C, DOM.Width("7.5rem")),

            DOM.Def(BgPrimary, DOM.BackgroundColor(CurrentTheme.PrimaryColor)),
            DOM.Def(BgPrimaryMuted, DOM.BackgroundColor(CurrentTheme.PrimaryColor + "12")),
            DOM.Def(GenericHover, DOM.AndDef(":hover", BgGray300, CursorPointer, Rounded)),
            DOM.Def(PhoneCountrySpecific, BasicStyles.SelectableCardChild, DOM.Padding("0.5rem"), DOM.Width("100%"), DOM.MinWidth("17rem")),
            DOM.Def(PhoneCountrySpecificSelectionText, DOM.MarginLeft("0.5rem")),
            DOM.Def(PhoneCountrySpecificCollection, DOM.Position("absolute"), DOM.Top("3.2rem"), DOM.Left("0.7rem"), DOM.Width("fit-content"), DOM.BackgroundColor("#f1f1f1"), DOM.Padding("0.5rem"), DOM.ZIndex("99")),

            DOM.Def(BaseCard, DOM.Padding("0.5rem"), DOM.MarginLeft("0.5rem")),
            DOM.Def(CardWithPadding, BasicStyles.CardChild, BaseCard),
            DOM.Def(CardWithPaddingNoMargin, CardWithPadding, DOM.MarginLeft("0")),
            DOM.Def(TagRow, DOM.MarginLeft("0.5rem")),
            DOM.Def(Tag, DOM.Padding("0.1rem"), DOM.Position("relative"), DOM.MarginRight("0.1rem"), DOM.BorderRadius("0.3rem"), DOM.AndDef(":hover", DOM.Cursor("pointer"), DOM.BackgroundColor("lightgray")), DOM.AndDef(MarkerStyles.NotInteractable, DOM.Cursor("default"), DOM.BackgroundColor("unset")), DOM.AndDef(HiddenMarker, DOM.Width("0"), DOM.Overflow("hidden"))),
            DOM.Def(TagIcon, DOM.FontSize("1.5rem"), DOM.Padding("0.25rem")),
            DOM.Def(TagText, DOM.Position("absolute"), DOM.Left("28px"), DOM.Top("13px"), DOM.Color("white"), DOM.FontWeight("bold")),
            DOM.Def(EmptySquare, BasicStyles.H1C, BasicStyles.W1C, DOM.MarginRight("0.5rem")),
            DOM.Def(EmptyCircle, DOM.BorderRadius("50%"), EmptySquare),

            DOM.Def(Text, DOM.Padding("0.5rem")),
            DOM.Def(DisableUserSelect, DOM.UserSelect("none")),
            DOM.Def(HeaderStyle, DOM.MarginLeft("0.5rem")),
            DOM.Def($".{MultiTextRow}>div:nth-child(n+2)", DOM.MarginLeft("0.8rem")),
            DOM.Def(H100, DOM.Height("100%")),
            DOM.Def(W100, DOM.Width("100%")),
            DOM.Def($".{HideIfNoSiblings}:only-child", DOM.Display("none")),
            DOM.Def(NotVisible, DOM.Visibility("hidden")),
            DOM.Def(FloatRight, DOM.MarginLeft("auto")),
            DOM.Def($".{Clickable}:hover", DOM.BackgroundColor("lightgray"), DOM.Cursor("pointer"))
            );

        /// <summary>
        /// Mixes definitions with IncludeFile entries whose stylesheet paths start from
        /// Application.ExeDirectory rather than the current directory. Several definitions pass
        /// earlier Styles as arguments to build on them, for example CardTextAlignEnd from
        /// CardText, and CardBase from CardBaseWithoutBackground.
        /// </summary>
        Rule[] WebshopRules => DOM.RuleSet(

            DOM.Def(W10, DOM.Width("10%")),
            DOM.Def(W90, DOM.Width("90%")),
            DOM.Def(PositionRelative, DOM.Position("relative")),
            new IncludeFile(Path.Combine(Application.ExeDirectory, "..", "web", "evtaro.css"), false),
            new IncludeFile(Path.Combine(Application.ExeDirectory, @"..\..\..\..\..\..\users\shopuser\", "web", "evtaro.css"), false),
            DOM.Def(MainBackgroundColor, DOM.BackgroundColor(CurrentTheme.BackgroundColor)),
            DOM.Def(ShopContainer, DOM.AlignItems("center"), DOM.Display("flex"), DOM.FlexDirection("column"), DOM.Width("32rem"), DOM.MarginLeft("auto"), DOM.MarginRight("auto")),
            DOM.Def(TelmerioShopContainer, ShopContainer, DOM.BackgroundColor("white"), DOM.BorderRadius("0.25rem"), DOM.Width("30rem")),
            DOM.Def(W27C, DOM.Width("27rem")),
            DOM.Def(W31C, DOM.Width("31rem")),
            DOM.Def(AlignItemsBaseline, DOM.AlignItems("baseline")),
            DOM.Def(AlignItemsCenter, DOM.AlignItems("center")),
            DOM.Def(DeleteButton, RedText, DOM.MarginLeft("auto"), DOM.Padding("0.25rem 0.5rem 0.5rem 0.5rem"), DOM.FontWeight("bold"), DOM.MaxWidth("2rem"), DOM.Height("fit-content"), DOM.TextAlign("center"), DOM.Def("&:hover", DOM.Cursor("pointer"), DOM.BackgroundColor("lightgray"), DOM.BorderRadius("0.25rem"))),

            DOM.Def(EMailTemplateContainer, BasicStyles.CardChild, DOM.Margin("0.5rem"), DOM.Padding("0.5rem"), DOM.Height("fit-content")),
            DOM.Def(TemplateList, DOM.MarginTop("0.5rem"), DOM.MarginLeft("1rem")),
            DOM.Def(TemplateListItemText, DOM.MarginRight("0.5rem")),
            DOM.Def(TemplateListItem, BasicStyles.SelectableCardChild, AlignItemsBaseline, DOM.Padding("0.5rem"), DOM.Width("auto")),
            DOM.Def(TemplateExclamationIcon, RedText, DOM.MarginLeft("auto")),
            DOM.Def(DeleteButtonPlaceholder, DOM.Width("1.5rem")),
            DOM.Def(FitContent, DOM.Width("fit-content")),
            DOM.Def(ContactContainer, DOM.MarginBottom("1rem")),
            DOM.Def(MinHeightRow, DOM.MinHeight("1.5rem")),
            DOM.Def(OverflowVisible, DOM.Overflow("visible")),
            DOM.Def(OverflowAuto, DOM.Overflow("auto")),
            DOM.Def(PositionAbsolute, DOM.Position("absolute")),
            DOM.Def(Border, DOM.Border("1px solid black;")),
            DOM.Def(BorderTop, DOM.BorderTop("1px solid black;")),
            DOM.Def(LocationRow, DOM.MarginLeft("2rem")),
            DOM.Def(LocationForm, BasicStyles.SelectableCardChild,
                DOM.BackgroundColor(LocationFormColor),
                DOM.BorderColor(LocationFormColor),
                DOM.Color("white"),
                DOM.Margin("0"),
                DOM.Padding("0.5rem"),
                DOM.AndDef(MarkerStyles.Selected,
                    DOM.BackgroundColor(CurrentTheme.PrimaryColor),
                    DOM.BorderColor(CurrentTheme.PrimaryColor)
                )
            ),
            DOM.Def(TextAlignCenter, DOM.TextAlign("center")),
            DOM.Def(CardBaseWithoutBackground, CardMargin, CardPadding, CardWidth, DOM.Position("relative")),
            DOM.Def(CardBase, CardBaseWithoutBackground, DOM.BackgroundColor(CardBackgroundColor)),
            DOM.Def(CardButton, DOM.Position("absolute"), DOM.Right("0"), DOM.Top("0")),
            DOM.Def(CardText, InlinePadding, DOM.LineHeight("1.3rem")),
            DOM.Def(RedText, DOM.Color("red")),
            DOM.Def(TextAlignRight, DOM.TextAlign("end")),
            DOM.Def(CardTextFloatRight, CardText, FloatRight),
            DOM.Def(CardTextAlignEnd, CardText, DOM.TextAlign("end"))
            );

        /// <summary>
        /// Besides the full-screen PDF preview and its close button, this set holds general layout
        /// helpers such as SpaceBetween, Bold, the UiConfigOrderForm styles and IconBase.
        /// HeadsupEmailCard and UiConfigOrderFormProperty build on BasicStyles card children,
        /// adding padding and full width.
        /// </summary>
        Rule[] PDFPreviewRules => DOM.RuleSet(
            DOM.Def(PDFPreview, DOM.Position("fixed"), DOM.Left("0"), DOM.Right("0"), DOM.Top("0"), DOM.Bottom("0")),
            DOM.Def(SpaceBetween, DOM.JustifyContent("space-between")),
            DOM.Def(Bold, DOM.FontWeight("bold")),
            DOM.Def(CamTitle, DOM.Width("6.5rem")),
            DOM.Def(W7Point7C, DOM.Width("7.7rem")),
            DOM.Def(UiConfigOrderFormPropertyName, DOM.Width("10rem")),
            DOM.Def(ReportNumberCounter, DOM.MarginLeft("1rem"), DOM.MarginRight("1rem"), DOM.FontSize("1.2rem")),
            DOM.Def(HeadsupEmailCardContainer, DOM.Width("fit-content"), DOM.Padding("0.25rem")),
            DOM.Def(HeadsupEmailCard, BasicStyles.SelectableCardSubChild, DOM.Padding("0.25rem"), DOM.Margin("0.1rem 0.5rem 0 0"), DOM.Width("100%")),
            DOM.Def(UiConfigOrderFormProperty, BasicStyles.CardSubChild, W100, DOM.Padding("0.5rem")),
            DOM.Def(UiConfigOrderFormPropertyAdditionalRender, DOM.MarginLeft("1rem")),
            DOM.Def(UiConfigOrderFormPropertiesTitle, DOM.MarginLeft("0.5rem")),
            DOM.Def(HeightFitContent, DOM.Height("fit-content")),
            DOM.Def(IconBase, FitContent, HeightFitContent),
            DOM.Def(BreakSpaces, DOM.WhiteSpace("break-spaces")),
            DOM.Def(LineThrough, DOM.TextDecoration("line-through")),
            DOM.Def(ClosePDFPreview, DOM.Position("absolute"), DOM.Bottom("0"), DOM.Left("0"), DOM.BackgroundColor("green"), DOM.Color("white"), DOM.Padding("0.5rem"))
            );
    }
}
