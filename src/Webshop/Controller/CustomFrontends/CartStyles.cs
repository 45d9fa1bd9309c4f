/*
 * Defines the stylesheet of a shop front end: cart rows, ticket and package pickers, quantity and
 * time-slot choosers, two calendar skins, voucher and coupon inputs, and checkout and thank-you
 * views. The static constructor passes the type to ACL.CSS.DOM.RegisterStyles once. An instance
 * stores a theme, and each read of Rules builds a new Rule array by calling Def on the static
 * Style fields. Many rules list other rules as items, so Text, TakeOffSlot, ChildBase, SmallButton
 * and ProductBase act as shared building blocks. Marker styles such as EvtaroMarker and
 * TakeOffMarker key AndDef blocks that give a rule a second look.
 */
using ACL.CSS;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.CustomFrontends
{
    /// <summary>
    /// The Style handles and color strings are static and shared by all instances; the only
    /// per-instance state is CurrentTheme. Two instances built with different themes, read under
    /// the same static values, give Rules arrays that differ only in the items that read
    /// CurrentTheme. Those are the PrimaryColor backgrounds and borders and OuterContainer's
    /// BackgroundColor.
    /// </summary>
    internal class CartStyles
    {
        /// <summary>
        /// Keeps the theme for later Rules reads; nothing is computed here. No null check is made.
        /// A null theme surfaces only when Rules is read, as a NullReferenceException at the first
        /// CurrentTheme member access. By C# rules the static constructor has already run before
        /// this body executes.
        /// </summary>
        public CartStyles(ACL.MUI.Theme currentTheme)
        {
            // CurrentTheme is assigned only here, so every Rules read on this instance uses the
            // same theme. PrimaryColor and BackgroundColor are read again at each Rules call
            // rather than captured now.
            CurrentTheme = currentTheme;
        }

        /// <summary>
        /// Runs once per type, before the first instance is constructed and before any static
        /// member is used. C# runs the static field initializers first. BronzeColor,
        /// EvtaroBackgroundChildColor and the other color strings therefore already hold their
        /// values when this body runs. The Style fields, which have no initializer here, are still
        /// at their default when RegisterStyles is called.
        /// </summary>
        static CartStyles()
        {
            // Only the type is passed, so no theme reaches this call; theme-dependent values enter
            // only through an instance's Rules getter.
            ACL.CSS.DOM.RegisterStyles<CartStyles>();
        }

        /// <summary>
        /// A get-only computed property with no cache: each read evaluates every Def call again and
        /// returns a new array. The public static colors EvtaroBackgroundChildColor and
        /// DefaultBackgroundColor are read during that evaluation, so assigning them from elsewhere
        /// changes what the next read produces.
        /// </summary>
        public Rule[] Rules
        {
            // Each X.Def(...) takes a mix of items. These can be single declarations from
            // ACL.CSS.DOM, other Style fields or library styles whose rules are reused, nested Def
            // blocks whose selector starts with "&" (":hover", "&.{Selected}", "& >
            // .{CalendarHead}"), and AndDef blocks keyed on a marker. List position carries no
            // dependency order. MoneyVoucher names ProductBase, SelfSchedulingOrderLocation names
            // Text, and QuantitySingleSlot names QuantityTimeChildSingleSlot before those rules'
            // own Def entries appear further down.
            get => ACL.CSS.DOM.RuleSet(
                DeleteButton.Def(
                    Styles.RedText,
                    ACL.CSS.DOM.MarginLeft("auto"),
                    ACL.CSS.DOM.Padding("0.25rem 0.5rem 0.5rem 0.5rem"),
                    ACL.CSS.DOM.FontWeight("bold"),
                    ACL.CSS.DOM.MaxWidth("2rem"),
                    ACL.CSS.DOM.Height("fit-content"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.Def("&:hover",
                        ACL.CSS.DOM.Cursor("pointer"),
                        ACL.CSS.DOM.BackgroundColor("lightgray"),
                        ACL.CSS.DOM.BorderRadius("0.25rem")
                    )
                ),
                MoneyVoucher.Def(
                    ProductBase,
                    ACL.NUI.Styles.ItemsBaseline,
                    ACL.CSS.DOM.BoxShadow("#00000052 0px 2px 8px 0px"),
                    ACL.NUI.Styles.WFull
                ),
                MarginTop1.Def(
                    ACL.CSS.DOM.MarginTop("1rem")
                ),
                SelfschedulingFrontendRender.Def(
                    EvtaroMarker.AndDef(ACL.MUI.BasicStyles.CardChild,
                        ACL.CSS.DOM.Padding("1rem"),
                        ACL.CSS.DOM.Margin("0 auto")
                    )
                ),
                NameRow.Def(
                    ACL.CSS.DOM.MarginBottom("0.5rem")
                ),
                SelfSchedulingAmountPayment.Def(
                    ACL.CSS.DOM.MarginRight("0.5rem")
                ),
                CouponWrapper.Def(
                    ACL.MUI.BasicStyles.W10C,
                    ACL.CSS.DOM.MarginBottom("1.5rem")
                ),
                OptionHeadline.Def(
                    ACL.CSS.DOM.MarginLeft("0.5rem"),
                    ACL.CSS.DOM.Width("8rem")
                ),
                PhotoVideoRow.Def(
                    ACL.MUI.BasicStyles.AlignItemsBaseline
                ),
                OrderItemIsVoucherErrorMessage.Def(
                    Styles.RedText, ACL.MUI.BasicStyles.TextOverflowMultiLine, ACL.CSS.DOM.Width("13rem")
                ),
                EvtaroPackageBase.Def(
                    ACL.CSS.DOM.Padding("0.5rem"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.BorderRadius("0.25rem"),
                    ACL.CSS.DOM.Color("white")
                    , ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.NotInteractable, ACL.CSS.DOM.Cursor("default"))
                ),
                EvtaroValidInvalidPackage.Def(
                    EvtaroPackageBase,
                    ACL.CSS.DOM.BackgroundColor("lightgray"),
                    ACL.CSS.DOM.BorderColor("lightgray")
                ),
                EvtaroValidPackage.Def(
                    EvtaroPackageBase,
                    ACL.CSS.DOM.BackgroundColor("darkgreen"),
                    ACL.CSS.DOM.BorderColor("darkgreen"),
                    ACL.CSS.DOM.Cursor("pointer"),
                    ACL.CSS.DOM.Opacity("75%"),
                    ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.Selected, ACL.CSS.DOM.Opacity("100%")),
                    ACL.CSS.DOM.AndDef(EvtaroMarker,
                        ACL.CSS.DOM.BackgroundColor(EvtaroBackgroundChildColor),
                        ACL.CSS.DOM.BorderColor(EvtaroBackgroundChildColor)
                    ),
                    ACL.CSS.DOM.AndDef(TakeOffMarker,
                        ACL.CSS.DOM.BackgroundColor(CurrentTheme.PrimaryColor),
                        ACL.CSS.DOM.BorderColor(CurrentTheme.PrimaryColor)
                    )
                ),
                SelfSchedulingOrderLocation.Def(
                    Text,
                    ACL.CSS.DOM.Width("20rem")
                ),
                NoSpaceInSlot.Def(
                    ThankYouTextBig,
                    ACL.CSS.DOM.TextAlign("center")
                ),
                SelfSchedulingOrderDateTime.Def(
                    Text
                ),
                SelfSchedulingOrderTitle.Def(
                    Text,
                    ACL.CSS.DOM.Width("16rem")
                ),
                ScheduleFormButtons.Def(
                    ACL.CSS.DOM.MarginTop("2rem")
                ),
                ScheduleFormThankYouMessage.Def(
                    ACL.CSS.DOM.Width("30rem"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.MarginLeft("auto"),
                    ACL.CSS.DOM.MarginRight("auto"),
                    ACL.CSS.DOM.MarginTop("10%"),
                    ACL.CSS.DOM.BorderRadius("0.3rem"),
                    ACL.CSS.DOM.BackgroundColor("#bebebe"),
                    ACL.CSS.DOM.AndDef(EvtaroMarker)
                ),
                SelfSchedulingContainer.Def(
                    ACL.CSS.DOM.Padding("0.5rem"),
                    ACL.CSS.DOM.Width("32rem"), ACL.CSS.DOM.MarginLeft("auto"), ACL.CSS.DOM.MarginRight("auto")
                ),
                InvalidOrderItemText.Def(
                    Text,
                    Styles.RedText,
                    ACL.MUI.BasicStyles.WidthFitContent
                ),
                ProductBase.Def(
                    ACL.MUI.BasicStyles.ChildContainer,
                    ACL.CSS.DOM.MaxWidth("31rem"),
                    ACL.NUI.Styles.MLAuto,
                    ACL.NUI.Styles.MRAuto,
                    ACL.CSS.DOM.BackgroundColor(CurrentTheme.PrimaryColor + "12"),
                    ACL.CSS.DOM.BoxShadow("rgba(99, 99, 99, 0.2) 0px 2px 8px 0px;")
                ),
                InvalidOrderItem.Def(
                    SelfSchedulingOrderItem,
                    ACL.CSS.DOM.BackgroundColor("#f2f2f2"),
                    ACL.CSS.DOM.BorderColor("#f2f2f2")
                ),
                SelfSchedulingOrderItem.Def(
                    ACL.MUI.BasicStyles.CardSubChild,
                    Styles.AlignItemsCenter,
                    ACL.CSS.DOM.Width("100%"),
                    ACL.CSS.DOM.Padding("0.5rem")
                ),
                SelectionPlaceholder.Def(
                    ACL.CSS.DOM.Width("1.7rem")
                ),
                EvtaroPaymentSelectionText.Def(
                    ACL.CSS.DOM.Width("10rem"),
                    ACL.CSS.DOM.TextAlign("left")
                ),
                EvtaroPaymentSelectionMethods.Def(
                    ACL.CSS.DOM.PaddingLeft("3rem"),
                    ACL.CSS.DOM.Width("17rem")
                ),
                MarginZero.Def(
                    ACL.CSS.DOM.Margin("0")
                ),
                CartItemOption.Def(
                    ACL.CSS.DOM.BackgroundColor("#7e7e7f"),
                    ACL.CSS.DOM.Padding("0.5rem"),
                    ACL.CSS.DOM.MarginLeft("0.5rem"),
                    ACL.CSS.DOM.MarginBottom("0.5rem"),
                    ACL.CSS.DOM.Width("fit-content"),
                    ACL.CSS.DOM.Display("flex"),
                    ACL.CSS.DOM.FlexDirection("column"),
                    ACL.CSS.DOM.AlignItems("center"),
                    ACL.CSS.DOM.BorderRadius("0.25rem"),
                    ACL.CSS.DOM.Color("white"),
                    ACL.CSS.DOM.Cursor("pointer"),
                    ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.Selected,
                        ACL.CSS.DOM.BackgroundColor(CurrentTheme.PrimaryColor),
                        ACL.CSS.DOM.BorderColor(CurrentTheme.PrimaryColor)
                    ),
                    ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.NotInteractable,
                        ACL.CSS.DOM.BackgroundColor("lightgray"),
                        ACL.CSS.DOM.BorderColor("lightgray"),
                        ACL.CSS.DOM.Cursor("default")
                    )
                ),
                Recipient.Def(
                    ACL.CSS.DOM.Width("12.5rem")
                ),
                RecipientInput.Def(
                    ACL.CSS.DOM.MarginBottom("0.5rem")
                ),
                VoucherMessage.Def(
                    RecipientInput, ACL.CSS.DOM.MinHeight("10rem")
                ),
                RecipientContainer.Def(
                    ACL.CSS.DOM.MarginBottom("1rem")),
                EvtaroSelectionContainer.Def(
                    ACL.CSS.DOM.Width("30rem"),
                    ACL.CSS.DOM.Margin("1rem"),
                    ACL.CSS.DOM.AndDef(TakeOffMarker,
                        TakeOffText
                    )
                ),
                TosColumn.Def(
                    ACL.CSS.DOM.Padding("1rem")),
                Line.Def(
                    ACL.CSS.DOM.BorderTop("1px solid black"), ACL.CSS.DOM.AndDef(WithMargin, ACL.CSS.DOM.Margin("1rem 0"))
                ),
                EvtaroSelectionRow.Def(
                    ACL.CSS.DOM.Padding("1rem"), ACL.CSS.DOM.AlignItems("center")
                ),
                TosLink.Def(
                    ACL.MUI.BasicStyles.Underline, PreserveWhiteSpace, ACL.CSS.DOM.Cursor("pointer")
                ),
                PaymentFailedText.Def(
                    ThankYouTextBig, ACL.CSS.DOM.TextAlign("center"), ACL.CSS.DOM.Width("28rem"),
                    ACL.CSS.DOM.Margin("1rem"), ACL.CSS.DOM.Padding("0.5rem")
                ),
                PreserveWhiteSpace.Def(
                    ACL.CSS.DOM.WhiteSpace("pre")
                ),
                SmallButton.Def(
                    ACL.CSS.DOM.BackgroundColor(CurrentTheme.PrimaryColor),
                    ACL.CSS.DOM.BorderRadius("0.3rem"),
                    ACL.CSS.DOM.Padding("0.25rem 0.5rem"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.Color("white"),
                    ACL.CSS.DOM.Cursor("pointer"),
                    ACL.CSS.DOM.Def("&:hover",
                        ACL.CSS.DOM.Opacity("75%")
                    ),
                    ACL.CSS.DOM.AndDef(EvtaroMarker,
                        ACL.CSS.DOM.BackgroundColor(EvtaroBackgroundChildColor)
                    )
                ),
                EvtaroUpgradeButton.Def(
                    SmallButton, ACL.CSS.DOM.Width("12.5em")
                ),
                CouponButton.Def(
                    SmallButton, ACL.MUI.BasicStyles.WidthFitContent, ACL.CSS.DOM.MarginLeft("0.5rem"),
                    ACL.CSS.DOM.MinHeight("2rem")
                ),
                ThankYouContainer.Def(
                    ACL.CSS.DOM.Width("28rem"), ACL.CSS.DOM.Margin("1rem"), ACL.CSS.DOM.AlignItems("center"),
                    ACL.CSS.DOM.TextAlign("center"), ACL.CSS.DOM.BackgroundColor("#f0f0f0"), ACL.CSS.DOM.Padding("0.5rem"),
                    ACL.CSS.DOM.BorderRadius("0.3rem"), ACL.CSS.DOM.MarginLeft("auto"), ACL.CSS.DOM.MarginRight("auto")
                ),
                ThankYouTextOk.Def(
                    ACL.CSS.DOM.BorderRadius("0.2rem"), ACL.CSS.DOM.Padding("0.5rem"), ACL.CSS.DOM.Color("white"),
                    ACL.CSS.DOM.Cursor("pointer")
                ),
                ThankYouTextBig.Def(
                    ACL.CSS.DOM.FontSize("1.2rem"), ACL.CSS.DOM.WhiteSpace("break-spaces")
                ),
                EntryText.Def(
                    ACL.CSS.DOM.TextAlign("center"), ACL.CSS.DOM.WhiteSpace("break-spaces"),
                    ACL.CSS.DOM.AndDef(EvtaroMarker, ACL.CSS.DOM.Color(EvtaroHeaderColor))
                ),
                ThankYouTextSmall.Def(
                    ACL.CSS.DOM.FontSize("0.9rem"), ACL.CSS.DOM.WhiteSpace("break-spaces")
                ),
                TosRow.Def(
                    ACL.CSS.DOM.FontSize("0.8rem"), ACL.CSS.DOM.Color("gray"), ACL.CSS.DOM.MarginLeft("2.2rem"),
                    ACL.CSS.DOM.AndDef(TakeOffMarker, TakeOffText, ACL.CSS.DOM.FontSize("0.8rem"))
                ),
                SubHeadline.Def(
                    ACL.CSS.DOM.MarginLeft("0.3rem"), ACL.CSS.DOM.FontSize("1.2rem"), ACL.CSS.DOM.FontWeight("bold")
                ),
                QuantityRowAllSlots.Def(
                    ACL.CSS.DOM.Width("30rem"), ACL.MUI.BasicStyles.FlexWrap
                ),
                TakeOffSlot.Def(
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                    ACL.CSS.DOM.Color("rgb(73,105,121)"),
                    ACL.CSS.DOM.BackgroundColor("rgb(230,232,235)"),
                    ACL.CSS.DOM.BorderBottomColor("rgb(206,212,218)"),
                    ACL.CSS.DOM.BorderBottomWidth("0.75rem"),
                    ACL.CSS.DOM.BorderBottomStyle("solid"),
                    ACL.CSS.DOM.FontWeight("400"),
                    ACL.CSS.DOM.LineHeight("1.4"),
                    ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.Selected,
                        ACL.CSS.DOM.BackgroundColor("rgb(73,105,121)"),
                        ACL.CSS.DOM.Color("rgb(196,214,46)"),
                        ACL.CSS.DOM.BorderBottomColor("rgb(196,214,46)")
                    )
                ),
                TakeOffCourseCartItem.Def(
                    TakeOffSlot,
                    ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                    ACL.CSS.DOM.Padding("0.75rem"),
                    ACL.CSS.DOM.Width("28rem"),
                    ACL.CSS.DOM.FontSize("1.8rem")
                ),
                TakeOffMoneyVoucher.Def(
                    TakeOffSlot,
                    ACL.CSS.DOM.MarginBottom("0.5rem"),
                    ACL.CSS.DOM.Width("15rem"),
                    ACL.CSS.DOM.FontSize("1.2rem"),
                    ACL.CSS.DOM.Cursor("pointer"),
                    ACL.CSS.DOM.AndDef(":hover",
                        ACL.CSS.DOM.BackgroundColor("rgb(73,105,121)"),
                        ACL.CSS.DOM.Color("rgb(196,214,46)"),
                        ACL.CSS.DOM.BorderBottomColor("rgb(196,214,46)")
                    )
                ),
                TakeOffCustomMoneyVoucher.Def(
                    TakeOffMoneyVoucher,
                    ACL.MUI.BasicStyles.AlignItemsBaseline,
                    ACL.CSS.DOM.Cursor("default"),
                    ACL.CSS.DOM.Padding("0 0 0.25rem 0.5rem"),
                    ACL.CSS.DOM.AndDef($":hover, {ACL.MUI.MarkerStyles.Selected}",
                        ACL.CSS.DOM.Color("rgb(73,105,121)"),
                        ACL.CSS.DOM.BackgroundColor("rgb(230,232,235)"),
                        ACL.CSS.DOM.BorderBottomColor("rgb(206,212,218)")
                    )
                ),
                TakeOffCartOption.Def(
                    TakeOffSlot,
                    ACL.CSS.DOM.Padding("0.75rem"),
                    ACL.CSS.DOM.MarginLeft("0.5rem"),
                    ACL.CSS.DOM.Width("7rem"),
                    ACL.CSS.DOM.AndDef(TakeOffCartOptionBig,
                        ACL.CSS.DOM.Position("relative"),
                        ACL.CSS.DOM.Width("9rem")
                    )
                ),
                TakeOffTicketCounter.Def(TakeOffText,
                    ACL.CSS.DOM.TextAlign("left"),
                    ACL.CSS.DOM.FontSize("2rem"),
                    ACL.CSS.DOM.FontWeight("600"),
                    ACL.CSS.DOM.MarginBottom("0.5rem")
                ),
                TakeOffCartOptionAllInc.Def(
                    TakeOffCartOption,
                    ACL.CSS.DOM.Width("24rem"),
                    ACL.CSS.DOM.Position("relative")
                ),
                TakeOffText.Def(
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                    ACL.CSS.DOM.Color("rgb(73,105,121)"),
                    ACL.CSS.DOM.FontWeight("400"),
                    ACL.CSS.DOM.LineHeight("1.5"),
                    ACL.CSS.DOM.FontSize("1.5rem"),
                    ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.Selected,
                        ACL.CSS.DOM.BackgroundColor("rgb(73,105,121)"),
                        ACL.CSS.DOM.Color("rgb(196,214,46)"),
                        ACL.CSS.DOM.BorderBottomColor("rgb(196,214,46)")
                    ),
                    ACL.CSS.DOM.AndDef(Bold,
                        ACL.CSS.DOM.FontWeight("600")
                    ),
                    ACL.CSS.DOM.AndDef(Left,
                        ACL.CSS.DOM.TextAlign("left"),
                        ACL.CSS.DOM.Margin("0.5rem 0")
                    )
                ),
                TakeOffOptionText.Def(
                    TakeOffText,
                    ACL.MUI.BasicStyles.TextOverflowMultiLine,
                    ACL.CSS.DOM.TextAlign("left"),
                    ACL.CSS.DOM.Width("5rem")
                ),
                TakeOffCartItem.Def(
                    ACL.MUI.BasicStyles.W30C,
                    ACL.CSS.DOM.TextAlign("left")
                ),
                TakeOffQuantity.Def(
                    TakeOffSlot,
                    ACL.NUI.Styles.CursorPointer,
                    ACL.CSS.DOM.FontSize("2.2rem"),
                    ACL.CSS.DOM.MarginTop("1rem"),
                    ACL.CSS.DOM.Margin("1rem 0.4rem 0 0.4rem"),
                    ACL.CSS.DOM.Width("5.5rem"),
                    ACL.CSS.DOM.Padding("1rem 0")
                ),
                TakeOffCodeInput.Def(
                    ACL.CSS.DOM.Width("15rem")
                ),
                TakeOffOkBtn.Def(
                    ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                    ACL.CSS.DOM.Color("white"),
                    ACL.CSS.DOM.Width("4rem"),
                    ACL.CSS.DOM.FontSize("1.5rem"),
                    ACL.CSS.DOM.MarginLeft("1rem"),
                    ACL.CSS.DOM.TextTransform("uppercase"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.BackgroundColor("rgb(73,105,121)"),
                    ACL.CSS.DOM.MarginTop("2.1rem")
                ),
                TakeOffTotalAmount.Def(
                    ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                    ACL.CSS.DOM.Color("rgb(73,105,121)"),
                    ACL.CSS.DOM.FontSize("2rem"),
                    ACL.CSS.DOM.FontWeight("600"),
                    ACL.CSS.DOM.BorderBottom("3px double"),
                    ACL.CSS.DOM.LineHeight("3rem"),
                    ACL.CSS.DOM.TextAlign("right"),
                    ACL.CSS.DOM.Width("9rem")
                ),
                TakeOffTotalAmountText.Def(
                    ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                    ACL.CSS.DOM.Color("rgb(73,105,121)"),
                    ACL.CSS.DOM.TextAlign("right"),
                    ACL.CSS.DOM.MarginTop("0.5rem")
                ),
                CameraOptionFormRow.Def(
                    ACL.CSS.DOM.MarginBottom("2rem")
                ),
                TakeOffBanner.Def(
                    TakeOffText,
                    ACL.CSS.DOM.Width("inherit"),
                    ACL.CSS.DOM.MarginLeft("-0.7rem"),
                    ACL.CSS.DOM.Color("rgb(73,105,121)"),
                    ACL.CSS.DOM.BackgroundColor("rgb(196,214,46)"),
                    ACL.CSS.DOM.FontSize("1rem"),
                    ACL.CSS.DOM.Position("absolute"),
                    ACL.CSS.DOM.Top("-1.5rem"),
                    ACL.CSS.DOM.Height("1.5rem")
                ),
                DeleteWrapper.Def(
                    ACL.CSS.DOM.AlignSelf("start")
                ),
                ButtonBackground.Def(
                    ACL.CSS.DOM.BackgroundColor("hsl(120, 54%, 21%)"),
                    ACL.CSS.DOM.BorderColor("hsl(120, 54%, 21%)"),
                    ACL.CSS.DOM.BackgroundColor(CurrentTheme.PrimaryColor),
                    ACL.CSS.DOM.BorderColor(CurrentTheme.PrimaryColor)
                ),
                UpgradeButton.Def(
                    ACL.CSS.DOM.MarginLeft("0.5em")
                ),
                CheckoutButton.Def(
                    ACL.CSS.DOM.BorderRadius("0.3rem"),
                    ACL.CSS.DOM.FontSize("1.3rem"),
                    ACL.CSS.DOM.FontWeight("bold"),
                    ACL.CSS.DOM.Color("white"),
                    ACL.CSS.DOM.Width("29rem"),
                    ACL.CSS.DOM.Margin("0.5rem"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.LineHeight("3rem"),
                    ACL.CSS.DOM.Def("&:hover",
                        ACL.CSS.DOM.Opacity("75%"),
                        ACL.CSS.DOM.Cursor("pointer")
                    ),
                    ACL.CSS.DOM.AndDef(TakeOffMarker,
                        ACL.CSS.DOM.BorderRadius("0"),
                        ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                        ACL.CSS.DOM.FontSize("2rem"),
                        ACL.CSS.DOM.FontWeight("700"),
                        ACL.CSS.DOM.LineHeight("4rem"),
                        ACL.CSS.DOM.Def("&:hover",
                            ACL.CSS.DOM.BackgroundColor("rgb(196,214,46)")
                        )
                    )
                ),
                ContactField.Def(
                    ACL.CSS.DOM.Width("29rem"),
                    ACL.CSS.DOM.Margin("0 0.5rem 0 0")
                ),
                ContinueShoppingButton.Def(
                    ACL.CSS.DOM.FontSize("1.3rem"),
                    ACL.CSS.DOM.FontWeight("bold"),
                    ACL.CSS.DOM.Width("29rem"),
                    ACL.CSS.DOM.Margin("0.5rem"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.LineHeight("3rem"),
                    ACL.CSS.DOM.Def("&:hover",
                        ACL.CSS.DOM.BackgroundColor("lightgray"),
                        ACL.CSS.DOM.BorderRadius("0.3rem"),
                        ACL.CSS.DOM.Opacity("75%"),
                        ACL.CSS.DOM.Cursor("pointer")
                    )
                ),
                Bronze.Def(
                    PackageRow, ACL.CSS.DOM.BackgroundColor(BronzeColor), ACL.CSS.DOM.BorderColor(BronzeColor)
                ),
                Silver.Def(
                    PackageRow, ACL.CSS.DOM.BackgroundColor(SilverColor), ACL.CSS.DOM.BorderColor(SilverColor)
                ),
                Gold.Def(
                    PackageRow, ACL.CSS.DOM.BackgroundColor(GoldColor), ACL.CSS.DOM.BorderColor(GoldColor)
                ),
                Platinum.Def(
                    PackageRow, ACL.CSS.DOM.BackgroundColor(PlatinumColor), ACL.CSS.DOM.BorderColor(PlatinumColor)
                ),
                PackageText.Def(Text,
                    ACL.CSS.DOM.Width("5em")
                ),
                PackageTitle.Def(Text,
                    ACL.CSS.DOM.FontWeight("bold")
                ),
                PackageDescription.Def(Text,
                    ACL.CSS.DOM.Width("10em")
                ),
                PackageRowContainer.Def(
                    ACL.MUI.BasicStyles.CardChild,
                    ACL.CSS.DOM.AlignItems("baseline"),
                    ACL.CSS.DOM.MinWidth("16em"),
                    ACL.CSS.DOM.PaddingBottom("1rem")
                ),
                PackageRowContainerSelectionFinished.Def(
                    ACL.CSS.DOM.MarginBottom("0.5rem"), ACL.CSS.DOM.AlignItems("baseline"), ACL.CSS.DOM.Width("16em")
                ),
                TicketSelectionContainer.Def(
                    ACL.CSS.DOM.Margin("0.5rem"),
                    Styles.FitContent,
                    ACL.NUI.Styles.MLAuto,
                    ACL.NUI.Styles.MRAuto
                ),
                PackageRow.Def(
                    ACL.MUI.BasicStyles.CardSubChild,
                    ACL.CSS.DOM.Margin("1em"),
                    ACL.CSS.DOM.Def("&:hover",
                        ACL.CSS.DOM.Cursor("pointer"),
                        ACL.CSS.DOM.Opacity("0.5")
                    )
                ),
                Headline.Def(
                    ACL.CSS.DOM.MarginTop("1rem"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.CSS.DOM.FontSize("1.4rem"),
                    ACL.CSS.DOM.AndDef(EvtaroMarker,
                        ACL.CSS.DOM.Color(EvtaroHeaderColor)
                    ),
                    ACL.CSS.DOM.AndDef(TakeOffMarker,
                        ACL.CSS.DOM.FontFamily("'Oswald', sans-serif"),
                        ACL.CSS.DOM.FontSize("2rem"),
                        ACL.CSS.DOM.Color("rgb(73,105,121)"),
                        ACL.CSS.DOM.FontWeight("400")
                    )
                ),
                BaseSelectionRow.Def(ACL.MUI.BasicStyles.CardSubChild, ACL.CSS.DOM.MarginLeft("1em")),
                Date.Def(Text, ACL.CSS.DOM.Width("7em")),
                SelectionContainer.Def(
                    ACL.MUI.BasicStyles.CardChild,
                    ACL.CSS.DOM.Width("fit-content"),
                    ACL.CSS.DOM.AlignItems("center"),
                    ACL.CSS.DOM.Margin("1em")
                ),
                CartItemRow.Def(ACL.CSS.DOM.Width("fit-content")),
                LocationDeleteButton.Def(DeleteButton, ACL.CSS.DOM.Margin("0")),
                OuterContainer.Def(
                    ACL.CSS.DOM.BackgroundColor(CurrentTheme.BackgroundColor),
                    ACL.CSS.DOM.Width("100%"),
                    ACL.CSS.DOM.Height("100%"),
                    ACL.CSS.DOM.Position("absolute"),
                    ACL.CSS.DOM.FontSize("1em"),
                    ACL.CSS.DOM.Overflow("auto")
                ),
                CartItemWrapper.Def(
                    ACL.CSS.DOM.Overflow("auto"),
                    ACL.CSS.DOM.Height("fit-content"),
                    ACL.CSS.DOM.MarginLeft("1rem")
                ),
                Text.Def(
                    ACL.CSS.DOM.TextAlign("left"),
                    ACL.CSS.DOM.Overflow("hidden"),
                    ACL.CSS.DOM.TextOverflow("ellipsis"),
                    ACL.CSS.DOM.Padding("0.5rem"),
                    ACL.CSS.DOM.AndDef(TakeOffMarker,
                        TakeOffText
                    )
                ),
                Time.Def(
                    Text,
                    ACL.CSS.DOM.Width("7rem"),
                    ACL.CSS.DOM.FontWeight("bold"),
                    ACL.CSS.DOM.PaddingRight("0")
                ),
                CartItemTitle.Def(
                    Text,
                    ACL.CSS.DOM.PaddingLeft("0"),
                    ACL.MUI.BasicStyles.W8C
                ),
                CourseCartItemTitle.Def(
                    Text,
                    ACL.MUI.BasicStyles.W20C
                ),
                CartItemName.Def(
                    ACL.CSS.DOM.MarginLeft("-0.5rem"),
                    ACL.MUI.BasicStyles.W13C
                ),
                CartItemDateTime.Def(Text, ACL.CSS.DOM.Width("fit-content")),
                CartItemAmount.Def(
                    Text,
                    ACL.CSS.DOM.Width("fit-content"),
                    ACL.CSS.DOM.TextAlign("right"),
                    ACL.CSS.DOM.MarginLeft("auto")
                ),
                PaymentCheckboxWrapper.Def(),
                SelectableLocationBase.Def(
                    ACL.CSS.DOM.Margin("1em 1em 0 1em"),
                    ACL.CSS.DOM.Width("fit-content"),
                    ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.Selected}",
                        ACL.CSS.DOM.Opacity("100%")
                    )
                ),
                SelectableLocationTextRow.Def(
                    ACL.MUI.BasicStyles.FlexWrap,
                    ACL.CSS.DOM.Width("30rem")
                ),
                SelectableLocationText.Def(
                    Text,
                    ACL.MUI.BasicStyles.CardChild,
                    SelectableLocationBase,
                    ACL.CSS.DOM.Cursor("pointer"),
                    ACL.CSS.DOM.Opacity("75%"),
                    ChildBase,
                    ACL.CSS.DOM.MinWidth("6.5rem"),
                    ACL.CSS.DOM.Width("fit-content"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.NUI.Styles.M0,
                    ACL.CSS.DOM.MarginLeft("1px"), ACL.NUI.Styles.MB2, ACL.NUI.Styles.PX0,
                    ACL.CSS.DOM.AndDef(SpacelandMarker),
                    ACL.CSS.DOM.AndDef(EvtaroMarker,
                        EvtaroChildBase, ACL.CSS.DOM.TextAlign("center"),
                        ACL.NUI.Styles.M0,
                        ACL.CSS.DOM.MarginLeft("1px"), ACL.NUI.Styles.MB2, ACL.NUI.Styles.PX1
                    ),
                    ACL.CSS.DOM.Def("&:hover",
                        ACL.CSS.DOM.Opacity("90%")
                    ),
                    ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.Selected}",
                        ACL.CSS.DOM.Opacity("100%")
                    )
                ),
                QuantityBase.Def(
                    ACL.CSS.DOM.Padding("1em"),
                    ACL.CSS.DOM.Margin("0.5em")
                ),
                QuantityAllSlots.Def(
                    Text,
                    ACL.MUI.BasicStyles.SelectableCardSubChild,
                    QuantityBase
                ),
                QuantitySingleSlot.Def(
                    QuantityTimeChildSingleSlot,
                    ACL.CSS.DOM.Width("3em"),
                    ACL.CSS.DOM.TextAlign("center")
                ),
                ChildBase.Def(
                    Text,
                    ACL.CSS.DOM.BackgroundColor(DefaultBackgroundColor),
                    ACL.CSS.DOM.BorderColor(DefaultBackgroundColor),
                    ACL.CSS.DOM.Color("white"),
                    ACL.CSS.DOM.FontWeight("bold"),
                    ACL.CSS.DOM.BorderRadius("0.2rem"),
                    ACL.CSS.DOM.Cursor("pointer")
                ),
                EvtaroChildBase.Def(
                    ChildBase,
                    ACL.CSS.DOM.BackgroundColor(EvtaroBackgroundChildColor),
                    ACL.CSS.DOM.BorderColor(EvtaroBackgroundChildColor)
                ),
                EvtaroQuantity.Def(
                    EvtaroChildBase,
                    QuantityBase
                ),
                QuantityTimeRowAllSlots.Def(
                    ACL.MUI.BasicStyles.CardChild,
                    ACL.MUI.BasicStyles.FlexWrap,
                    ACL.CSS.DOM.AlignItems("center"),
                    ACL.CSS.DOM.MarginLeft("1em"),
                    ACL.CSS.DOM.MarginRight("1em"),
                    ACL.CSS.DOM.AlignItems("baseline")
                ),
                QuantityTimeRowSingleSlot.Def(
                    ACL.MUI.BasicStyles.FlexWrap,
                    ACL.CSS.DOM.AlignItems("center"),
                    ACL.CSS.DOM.AlignItems("baseline"),
                    ACL.CSS.DOM.MaxWidth("30rem"),
                    ACL.CSS.DOM.MarginLeft("auto"),
                    ACL.CSS.DOM.MarginRight("auto")
                ),
                QuantityTimeChildSingleSlot.Def(
                    ACL.MUI.BasicStyles.CardChild,
                    ACL.CSS.DOM.FlexShrink("0"),
                    ACL.CSS.DOM.BackgroundColor("lightgray"),
                    ACL.CSS.DOM.BorderColor("lightgray"),
                    ACL.CSS.DOM.MarginRight("0.1rem"),
                    ACL.CSS.DOM.MarginBottom("0.1rem"),
                    ACL.CSS.DOM.Width("7.4rem"),
                    ACL.CSS.DOM.Cursor("pointer"),
                    ACL.CSS.DOM.Padding("0.5rem"),
                    ACL.CSS.DOM.TextAlign("center"),
                    ACL.NUI.Styles.TextBase,
                    ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.Selected,
                        ACL.CSS.DOM.BackgroundColor(CurrentTheme.PrimaryColor),
                        ACL.CSS.DOM.BorderColor(CurrentTheme.PrimaryColor),
                        ACL.CSS.DOM.Color("white")
                    ),
                    ACL.CSS.DOM.AndDef(":hover",
                        ACL.CSS.DOM.BackgroundColor(CurrentTheme.PrimaryColor),
                        ACL.CSS.DOM.BorderColor(CurrentTheme.PrimaryColor),
                        ACL.CSS.DOM.Color("white")
                    ),
                    ACL.CSS.DOM.AndDef(NoHover,
                        ACL.CSS.DOM.BackgroundColor("lightgray"),
                        ACL.CSS.DOM.BorderColor("lightgray"),
                        ACL.CSS.DOM.Color("black")
                    ),
                    ACL.CSS.DOM.AndDef(TakeOffMarker,
                        ACL.CSS.DOM.Border("0px solid transparent"),
                        ACL.CSS.DOM.BorderRadius("0"),
                        TakeOffSlot,
                        ACL.CSS.DOM.FontSize("24px"),
                        ACL.CSS.DOM.Width("7rem"),
                        ACL.CSS.DOM.Margin("0.5rem 0.5rem 0 0"),
                        ACL.CSS.DOM.Padding("0"),
                        ACL.CSS.DOM.LineHeight("3rem")
                    )
                ),
                TakeOffCalendar.Def(
                    ACL.CSS.DOM.Margin("0.75rem"),
                    ACL.CSS.DOM.MarginLeft("auto"),
                    ACL.CSS.DOM.MarginRight("auto"),
                    Styles.FitContent,
                    ACL.CSS.DOM.BackgroundColor("hsl(0, 0%, 95%)"),
                    ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarHead}",
                        ACL.CSS.DOM.FontSize("1.3rem"),
                        ACL.CSS.DOM.Display("flex"),
                        ACL.CSS.DOM.AlignItems("flex-start"),
                        ACL.CSS.DOM.JustifyContent("space-between"),
                        ACL.CSS.DOM.Padding("0.5rem"),
                        ACL.CSS.DOM.BackgroundColor("#f2f2f2"),
                        ACL.CSS.DOM.Color("white"),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarHeadText}",
                            ACL.CSS.DOM.BackgroundColor("#96a3ad"),
                            ACL.CSS.DOM.Margin("0.1rem"),
                            ACL.CSS.DOM.Width("21rem"),
                            ACL.CSS.DOM.TextAlign("center"),
                            ACL.CSS.DOM.Padding("1rem 0")
                        ),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarHeadIcon}",
                            ACL.CSS.DOM.Cursor("pointer"),
                            ACL.CSS.DOM.BackgroundColor("#496979"),
                            ACL.CSS.DOM.TextAlign("center"),
                            ACL.CSS.DOM.Width("3.75rem"),
                            ACL.CSS.DOM.Height("3.75rem"),
                            ACL.CSS.DOM.Padding("1rem 0"),
                            ACL.CSS.DOM.LineHeight("2rem"),
                            ACL.CSS.DOM.FontSize("2rem"),
                            ACL.CSS.DOM.Margin("0.1rem")
                            ,
                            ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.NotInteractable,
                                ACL.CSS.DOM.Cursor("default"),
                                ACL.CSS.DOM.Color("#a5a5a5")
                            )
                        )
                    ),
                    ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarBody}",
                        ACL.CSS.DOM.Padding("0.375rem 0.75rem"),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarWeekDayRow}",
                            ACL.CSS.DOM.Display("none")
                        ),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarFirstRow}",
                            ACL.CSS.DOM.Display("flex"),
                            ACL.CSS.DOM.JustifyContent("flex-end")
                        )
                    ),
                    ACL.CSS.DOM.Def($"& .{ACL.MUI.CalendarMarkerStyles.CalendarDay}",
                        TakeOffSlot,
                        ACL.CSS.DOM.Border("0px solid transparent"),
                        ACL.CSS.DOM.BackgroundColor("unset"),
                        ACL.CSS.DOM.Width("3.7rem"),
                        ACL.CSS.DOM.FontSize("1.5rem"),
                        ACL.CSS.DOM.Margin("0.4rem"),
                        ACL.CSS.DOM.Padding("0.5rem"),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.Clickable}",
                            ACL.CSS.DOM.Color("rgb(73,105,121)"),
                            ACL.CSS.DOM.BackgroundColor("rgb(230,232,235)"),
                            ACL.CSS.DOM.BorderBottomColor("rgb(206,212,218)"),
                            ACL.CSS.DOM.BorderBottomWidth("0.75rem"),
                            ACL.CSS.DOM.BorderBottomStyle("solid")
                            , ACL.CSS.DOM.Def("&:hover",
                                ACL.CSS.DOM.Opacity("85%"),
                                ACL.CSS.DOM.Cursor("pointer")
                            )
                        ),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.NotInteractable}",
                            ACL.CSS.DOM.Color("lightgray")
                        ),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.CalendarMarkerStyles.CalendarCurrentDay}",
                            ACL.CSS.DOM.TextDecoration("underline")
                        ),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.Selected}",
                            ACL.CSS.DOM.BackgroundColor("rgb(73,105,121)"),
                            ACL.CSS.DOM.Color("rgb(196,214,46)"),
                            ACL.CSS.DOM.BorderBottomColor("rgb(196,214,46)")
                        )
                    )
                ),
                EvtaroCalendar.Def(
                    ACL.CSS.DOM.Margin("0.75rem"),
                    ACL.CSS.DOM.MarginLeft("auto"),
                    ACL.CSS.DOM.MarginRight("auto"),
                    Styles.FitContent,
                    ACL.CSS.DOM.BackgroundColor("hsl(0, 0%, 95%)"),
                    ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarHead}",
                        ACL.CSS.DOM.FontSize("1.3rem"),
                        ACL.CSS.DOM.Display("flex"),
                        ACL.CSS.DOM.AlignItems("flex-start"),
                        ACL.CSS.DOM.JustifyContent("space-between"),
                        ACL.CSS.DOM.PaddingTop("1rem"),
                        ACL.CSS.DOM.BorderBottom("1px solid #ecf0f1"),
                        ACL.CSS.DOM.BackgroundColor(EvtaroBackgroundChildColor),
                        ACL.CSS.DOM.Color("white"),
                        ACL.CSS.DOM.BorderTopLeftRadius("0.3rem"),
                        ACL.CSS.DOM.BorderTopRightRadius("0.3rem"),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarHeadText}",
                            ACL.CSS.DOM.PaddingLeft("0.5rem"),
                            ACL.CSS.DOM.PaddingTop("1rem"),
                            ACL.CSS.DOM.LineHeight("1"),
                            ACL.CSS.DOM.Height("3rem")
                        ),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarHeadIcon}",
                            ACL.CSS.DOM.Cursor("pointer"),
                            ACL.CSS.DOM.Padding("0.375rem 0.75rem"),
                            ACL.CSS.DOM.Margin("0.5rem")
                            ,
                            ACL.CSS.DOM.AndDef(ACL.MUI.MarkerStyles.NotInteractable,
                                ACL.CSS.DOM.Cursor("default"),
                                ACL.CSS.DOM.Color("#a5a5a5")
                            )
                        )
                    ),
                    ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarBody}",
                        ACL.CSS.DOM.Padding("0.375rem 0.75rem"),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarWeekDayRow}",
                            ACL.CSS.DOM.BorderBottom("1px solid #32383e"),
                            ACL.CSS.DOM.MarginBottom("0.5rem")
                        ),
                        ACL.CSS.DOM.Def($"& > .{ACL.MUI.CalendarMarkerStyles.CalendarFirstRow}",
                            ACL.CSS.DOM.Display("flex"),
                            ACL.CSS.DOM.JustifyContent("flex-end")
                        )
                    ),
                    ACL.CSS.DOM.Def($"& .{ACL.MUI.CalendarMarkerStyles.CalendarDay}",
                        ACL.CSS.DOM.TextAlign("center"),
                        ACL.CSS.DOM.MarginBottom("0.5rem !important"),
                        ACL.CSS.DOM.Padding("0.2rem"),
                        ACL.CSS.DOM.Width("4rem"),
                        ACL.CSS.DOM.LineHeight("2rem"),
                        ACL.CSS.DOM.FontSize("1.1rem"),
                        ACL.CSS.DOM.BorderRadius("0.2rem"),
                        ACL.CSS.DOM.BorderStyle("solid"),
                        ACL.CSS.DOM.BorderColor("transparent"),
                        ACL.CSS.DOM.FontWeight("bold"),
                        ACL.CSS.DOM.Margin("0.1rem"),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.Clickable}",
                            ACL.CSS.DOM.Color("white"),
                            ACL.CSS.DOM.BackgroundColor("rgb(114 133 172)")
                            , ACL.CSS.DOM.Def("&:hover",
                                ACL.CSS.DOM.Opacity("50%"),
                                ACL.CSS.DOM.Cursor("pointer")
                            )
                        ),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.NotInteractable}",
                            ACL.CSS.DOM.Color("lightgray")
                        ),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.CalendarMarkerStyles.CalendarCurrentDay}",
                            ACL.CSS.DOM.Color(EvtaroBackgroundChildColor),
                            ACL.CSS.DOM.TextDecoration("underline")
                        ),
                        ACL.CSS.DOM.Def($"&.{ACL.MUI.MarkerStyles.Selected}",
                            ACL.CSS.DOM.BackgroundColor(EvtaroTextColor)
                        )
                    )
                )
            );
        }

        /// <summary>
        /// Tier colors for Bronze, Silver, Gold and Platinum. Each of those rules reuses PackageRow
        /// and sets the same value as both background and border color, so a tier row's border
        /// matches its fill. They are private and read only while Rules is built.
        /// </summary>
        private static string BronzeColor = "#cd7f32";
        private static string SilverColor = "#C0C0C0";
        private static string GoldColor = "#FFD700";
        private static string PlatinumColor = "#E5E4E2";
        /// <summary>
        /// Same color as EvtaroTextColor, written in the space-separated rgb() syntax; Headline and
        /// EntryText use it for text under EvtaroMarker.
        /// </summary>
        private static string EvtaroHeaderColor = "rgb(0 36 110)";
        /// <summary>
        /// Read once, as the background of the selected day in EvtaroCalendar.
        /// </summary>
        private static string EvtaroTextColor = "rgb(0, 36, 110)";
        /// <summary>
        /// Color for the Evtaro variants: SmallButton and EvtaroValidPackage under EvtaroMarker,
        /// EvtaroChildBase, and EvtaroCalendar's header background and current-day text. It is
        /// public and not readonly, so any assignment from other code changes what the next Rules
        /// read produces.
        /// </summary>
        public static string EvtaroBackgroundChildColor = "#ae1c28";
        /// <summary>
        /// Fill and border color of ChildBase, given as a CSS named color; EvtaroChildBase follows
        /// it with EvtaroBackgroundChildColor. It is public and writable like the Evtaro color and
        /// is read at each Rules call.
        /// </summary>
        public static string DefaultBackgroundColor = "darkgreen";
        /// <summary>
        /// Bold, Left and WithMargin get no Def of their own; they appear only as the key of AndDef
        /// blocks. Under Bold, TakeOffText's weight goes from 400 to 600. Under Left, its center
        /// alignment becomes left with a 0.5rem vertical margin. Under WithMargin, a Line gets 1rem
        /// above and below.
        /// </summary>
        public static ACL.UI.React.Style Bold;
        public static ACL.UI.React.Style Left;
        public static ACL.UI.React.Style WithMargin;
        /// <summary>
        /// The attribute hides the theme field from debugger displays. It is still an ordinary
        /// field, set by the constructor and read by Rules.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ACL.MUI.Theme CurrentTheme;
        public static ACL.UI.React.Style SolbenoMarker;
        /// <summary>
        /// Acts as a marker. AndDef(EvtaroMarker, ...) blocks in SmallButton, EvtaroValidPackage,
        /// EntryText, Headline and SelectableLocationText give those rules the Evtaro colors.
        /// SelfschedulingFrontendRender calls EvtaroMarker.AndDef directly instead.
        /// </summary>
        public static ACL.UI.React.Style EvtaroMarker;
        /// <summary>
        /// Marker for the TakeOff look. AndDef(TakeOffMarker, ...) blocks appear in Text, TosRow,
        /// EvtaroSelectionContainer, CheckoutButton, Headline, EvtaroValidPackage and
        /// QuantityTimeChildSingleSlot. Depending on the rule, they add the Oswald typeface, the
        /// rgb(73,105,121)/rgb(196,214,46) palette, TakeOffText itself or the theme PrimaryColor.
        /// Text carries such a block, so rules that reuse Text carry it too.
        /// </summary>
        public static ACL.UI.React.Style TakeOffMarker;
        public static ACL.UI.React.Style HurricaneMarker;
        public static ACL.UI.React.Style SpacelandMarker;
        public static ACL.UI.React.Style TallaLorMarker;
        public static ACL.UI.React.Style TelmerioMarker;
        public static ACL.UI.React.Style MarginTop1;
        /// <summary>
        /// Bold text from Styles.RedText, pushed to the far end of a flex row by its auto left
        /// margin and capped at 2rem wide. On hover it shows a light gray rounded background and a
        /// pointer cursor. LocationDeleteButton reuses it and follows with Margin("0"), and
        /// DeleteWrapper's align-self start keeps a wrapper at the top of its row.
        /// </summary>
        public static ACL.UI.React.Style DeleteButton;
        public static ACL.UI.React.Style CartItemRow;
        /// <summary>
        /// Full-size, absolutely positioned box in the theme's BackgroundColor. Overflow auto makes
        /// content taller or wider than the box scroll inside it. A font size of 1em keeps the
        /// inherited size.
        /// </summary>
        public static ACL.UI.React.Style OuterContainer;
        /// <summary>
        /// Sized to its content height and indented 1rem from the left, with overflow auto.
        /// </summary>
        public static ACL.UI.React.Style CartItemWrapper;
        public static ACL.UI.React.Style CartItemTitle;
        public static ACL.UI.React.Style CourseCartItemTitle;
        public static ACL.UI.React.Style CartItemName;
        public static ACL.UI.React.Style CartItemDateTime;
        /// <summary>
        /// Gray box with white text laid out as a centered column. The Selected marker switches its
        /// fill and border to the theme PrimaryColor. NotInteractable switches them to lightgray
        /// and sets the default cursor in place of the pointer.
        /// </summary>
        public static ACL.UI.React.Style CartItemOption;
        /// <summary>
        /// Text with right alignment and an auto left margin, so in a flex row the amount sits
        /// against the right edge whatever the widths of the cells before it.
        /// </summary>
        public static ACL.UI.React.Style CartItemAmount;
        /// <summary>
        /// Base for most text cells: left aligned, 0.5rem padding, overflow hidden with an ellipsis
        /// text-overflow. Time, Date, PackageText, CartItemTitle, SelfSchedulingOrderTitle and
        /// others reuse it and add a width. Its TakeOffMarker block pulls in TakeOffText.
        /// </summary>
        public static ACL.UI.React.Style Text;
        public static ACL.UI.React.Style CouponWrapper;
        public static ACL.UI.React.Style PaymentCheckboxWrapper;
        /// <summary>
        /// Red text from Styles.RedText held to 13rem, with the library's TextOverflowMultiLine
        /// style.
        /// </summary>
        public static ACL.UI.React.Style OrderItemIsVoucherErrorMessage;
        /// <summary>
        /// A 1em margin on top and both sides with none below, content width, and full opacity
        /// under Selected.
        /// </summary>
        public static ACL.UI.React.Style SelectableLocationBase;
        /// <summary>
        /// Builds a location chip from Text, CardChild, SelectableLocationBase and ChildBase, then
        /// sets an opacity ladder: 75% at rest, 90% on hover and 100% when Selected. Under
        /// EvtaroMarker it adds EvtaroChildBase and uses PX1 where the base uses PX0. It keeps at
        /// least 6.5rem wide so short names still give a clickable chip.
        /// </summary>
        public static ACL.UI.React.Style SelectableLocationText;
        /// <summary>
        /// Wrapping row, 30rem wide.
        /// </summary>
        public static ACL.UI.React.Style SelectableLocationTextRow;
        /// <summary>
        /// A 1em padding and 0.5em margin shared by QuantityAllSlots and EvtaroQuantity.
        /// </summary>
        public static ACL.UI.React.Style QuantityBase;
        public static ACL.UI.React.Style QuantityAllSlots;
        /// <summary>
        /// Reuses QuantityTimeChildSingleSlot and follows its 7.4rem width with 3em and centered
        /// text.
        /// </summary>
        public static ACL.UI.React.Style QuantitySingleSlot;
        public static ACL.UI.React.Style QuantityTimeRowAllSlots;
        /// <summary>
        /// Wrapping row capped at 30rem and centered by its auto side margins.
        /// </summary>
        public static ACL.UI.React.Style QuantityTimeRowSingleSlot;
        /// <summary>
        /// Light gray slot tile that does not shrink in its row. Selected and hover both switch it
        /// to the theme PrimaryColor with white text, and the NoHover block sets the gray,
        /// black-text look again. Under TakeOffMarker it drops the border and rounded corners and
        /// reuses TakeOffSlot at 24px, 7rem wide, with a 3rem line height and no padding.
        /// </summary>
        public static ACL.UI.React.Style QuantityTimeChildSingleSlot;
        public static ACL.UI.React.Style SelectionContainer;
        public static ACL.UI.React.Style LocationDeleteButton;
        public static ACL.UI.React.Style BaseSelectionRow;
        public static ACL.UI.React.Style Time;
        public static ACL.UI.React.Style Date;
        public static ACL.UI.React.Style CalendarWrapper;
        /// <summary>
        /// Centered 1.4rem heading with 1rem above. EvtaroMarker changes only its color to
        /// EvtaroHeaderColor. TakeOffMarker switches it to Oswald at 2rem in rgb(73,105,121) with
        /// weight 400.
        /// </summary>
        public static ACL.UI.React.Style Headline;
        /// <summary>
        /// Card sub-child with a 1em margin that drops to half opacity with a pointer cursor on
        /// hover; the four tier rules add their colors to it.
        /// </summary>
        public static ACL.UI.React.Style PackageRow;
        /// <summary>
        /// Baseline-aligned card at least 16em wide with 1rem padding below;
        /// PackageRowContainerSelectionFinished instead fixes the width at 16em with 0.5rem below.
        /// </summary>
        public static ACL.UI.React.Style PackageRowContainer;
        public static ACL.UI.React.Style PackageRowContainerSelectionFinished;
        public static ACL.UI.React.Style PackageText;
        public static ACL.UI.React.Style PackageTitle;
        public static ACL.UI.React.Style PackageDescription;
        /// <summary>
        /// Content-sized box with a 0.5rem margin, then MLAuto and MRAuto for horizontal centering.
        /// </summary>
        public static ACL.UI.React.Style TicketSelectionContainer;
        public static ACL.UI.React.Style UpgradeButton;
        public static ACL.UI.React.Style CheckoutButton;
        /// <summary>
        /// Same 29rem width, margin and 3rem line as CheckoutButton, without white text or a radius
        /// at rest. On hover it gets a light gray rounded background at 75% opacity.
        /// </summary>
        public static ACL.UI.React.Style ContinueShoppingButton;
        public static ACL.UI.React.Style ButtonBackground;
        public static ACL.UI.React.Style DeleteWrapper;
        public static ACL.UI.React.Style QuantityRowAllSlots;
        public static ACL.UI.React.Style SubHeadline;
        /// <summary>
        /// Gray 0.8rem text indented 2.2rem. Under TakeOffMarker it reuses TakeOffText and then
        /// sets 0.8rem again, because TakeOffText carries its own 1.5rem size.
        /// </summary>
        public static ACL.UI.React.Style TosRow;
        /// <summary>
        /// A 29rem width matching CheckoutButton and ContinueShoppingButton, with a 0.5rem right
        /// margin only.
        /// </summary>
        public static ACL.UI.React.Style ContactField;
        /// <summary>
        /// A 28rem light gray panel with centered content and 0.3rem corners. Margin("1rem") comes
        /// first and the auto left and right margins follow it, leaving 1rem above and below with
        /// the panel centered.
        /// </summary>
        public static ACL.UI.React.Style ThankYouContainer;
        /// <summary>
        /// Text at 1.2rem with white-space break-spaces, so line breaks and runs of spaces in the
        /// message are kept while long lines still wrap. NoSpaceInSlot and PaymentFailedText build
        /// on it.
        /// </summary>
        public static ACL.UI.React.Style ThankYouTextBig;
        public static ACL.UI.React.Style ThankYouTextSmall;
        /// <summary>
        /// Centered intro text with the same break-spaces handling; under EvtaroMarker it takes
        /// EvtaroHeaderColor.
        /// </summary>
        public static ACL.UI.React.Style EntryText;
        public static ACL.UI.React.Style ThankYouTextOk;
        public static ACL.UI.React.Style NoSpaceInSlot;
        public static ACL.UI.React.Style Bronze;
        public static ACL.UI.React.Style Silver;
        public static ACL.UI.React.Style Gold;
        public static ACL.UI.React.Style Platinum;
        /// <summary>
        /// Centered card capped at 31rem. Its background is the theme PrimaryColor with "12"
        /// appended. With a six-digit hex such as "#336699" the result is "#33669912", an
        /// eight-digit hex whose last pair is alpha 0x12, 18/255, about 7% opacity. A null
        /// PrimaryColor would leave just "12". MoneyVoucher reuses this rule.
        /// </summary>
        public static ACL.UI.React.Style ProductBase;
        /// <summary>
        /// Text plus a DefaultBackgroundColor fill and border, white bold text, 0.2rem corners and
        /// a pointer cursor.
        /// </summary>
        public static ACL.UI.React.Style ChildBase;
        /// <summary>
        /// ChildBase followed by EvtaroBackgroundChildColor as fill and border.
        /// </summary>
        public static ACL.UI.React.Style EvtaroChildBase;
        /// <summary>
        /// EvtaroChildBase colors combined with QuantityBase spacing.
        /// </summary>
        public static ACL.UI.React.Style EvtaroQuantity;
        /// <summary>
        /// Same outer box as TakeOffCalendar, with a header in EvtaroBackgroundChildColor, rounded
        /// top corners and a visible weekday row underlined in #32383e. Day cells are 4rem bold
        /// boxes. Clickable days are white on rgb(114 133 172) and fade to 50% on hover. The
        /// current day takes EvtaroBackgroundChildColor text with an underline, and the selected
        /// day an EvtaroTextColor background. Under CSS rules the "0.5rem !important" bottom margin
        /// outranks the later Margin("0.1rem"), so a day keeps 0.5rem below and 0.1rem elsewhere.
        /// </summary>
        public static ACL.UI.React.Style EvtaroCalendar;
        /// <summary>
        /// Base tile of the TakeOff palette: Oswald, rgb(73,105,121) text on rgb(230,232,235), with
        /// a solid 0.75rem bottom border in rgb(206,212,218). Selected swaps to rgb(196,214,46)
        /// text and border on a rgb(73,105,121) ground. It is reused by TakeOffCourseCartItem,
        /// TakeOffMoneyVoucher, TakeOffCartOption, TakeOffQuantity, the TakeOff branch of
        /// QuantityTimeChildSingleSlot and TakeOffCalendar's days.
        /// </summary>
        public static ACL.UI.React.Style TakeOffSlot;
        /// <summary>
        /// Slot 15rem wide at 1.2rem with a pointer cursor; its hover block applies the same colors
        /// as Selected.
        /// </summary>
        public static ACL.UI.React.Style TakeOffMoneyVoucher;
        /// <summary>
        /// Built on TakeOffMoneyVoucher but with the default cursor. Its block for ":hover,
        /// {Selected}" writes back the resting TakeOffSlot colors, so this entry keeps its
        /// unselected look when hovered or selected.
        /// </summary>
        public static ACL.UI.React.Style TakeOffCustomMoneyVoucher;
        public static ACL.UI.React.Style TakeOffCourseCartItem;
        /// <summary>
        /// Option tile 7rem wide with 0.75rem padding; with TakeOffCartOptionBig it becomes
        /// position relative and 9rem wide.
        /// </summary>
        public static ACL.UI.React.Style TakeOffCartOption;
        /// <summary>
        /// TakeOffCartOption widened to 24rem and made position relative. Under CSS an absolutely
        /// positioned descendant such as TakeOffBanner is placed against the nearest positioned
        /// ancestor, which this rule and the Big variant provide.
        /// </summary>
        public static ACL.UI.React.Style TakeOffCartOptionAllInc;
        /// <summary>
        /// Gets no Def of its own; it appears only as the AndDef key inside TakeOffCartOption.
        /// </summary>
        public static ACL.UI.React.Style TakeOffCartOptionBig;
        /// <summary>
        /// TakeOffText turned left aligned at 2rem, weight 600, with 0.5rem below.
        /// </summary>
        public static ACL.UI.React.Style TakeOffTicketCounter;
        /// <summary>
        /// Large slot tile 5.5rem wide at 2.2rem with a pointer cursor, 1rem vertical padding and
        /// no horizontal padding.
        /// </summary>
        public static ACL.UI.React.Style TakeOffQuantity;
        /// <summary>
        /// Calendar skin in the TakeOff palette. The header is a flex row with the month text
        /// (21rem, #96a3ad) between two 3.75rem square icons in #496979; a NotInteractable icon
        /// turns #a5a5a5 with the default cursor. The weekday row is hidden. The first row is a
        /// flex row justified to the end, so its cells pack to the right. "&amp; &gt;" rules match
        /// direct children, "&amp; ." any descendant.
        /// </summary>
        public static ACL.UI.React.Style TakeOffCalendar;
        /// <summary>
        /// Oswald 1.5rem text in rgb(73,105,121), centered, weight 400, with the Selected swap and
        /// the Bold and Left modifier blocks. Text, TosRow and EvtaroSelectionContainer pull it in
        /// under TakeOffMarker.
        /// </summary>
        public static ACL.UI.React.Style TakeOffText;
        /// <summary>
        /// TakeOffText narrowed to 5rem, left aligned, with the library's multi-line overflow
        /// style.
        /// </summary>
        public static ACL.UI.React.Style TakeOffOptionText;
        public static ACL.UI.React.Style TakeOffCartItem;
        /// <summary>
        /// Absolute strip 1.5rem high at top -1.5rem, so its bottom edge meets the top edge of its
        /// positioned parent. The -0.7rem left margin shifts it left, and width inherit takes the
        /// parent's width value. Text is 1rem in rgb(73,105,121) on rgb(196,214,46).
        /// </summary>
        public static ACL.UI.React.Style TakeOffBanner;
        public static ACL.UI.React.Style TakeOffCodeInput;
        /// <summary>
        /// Uppercase white Oswald label, 4rem wide at 1.5rem, on rgb(73,105,121), set 1rem from the
        /// preceding element and 2.1rem down from the top.
        /// </summary>
        public static ACL.UI.React.Style TakeOffOkBtn;
        /// <summary>
        /// Right-aligned 2rem total at weight 600, 9rem wide, on a 3rem line with a 3px double
        /// bottom border.
        /// </summary>
        public static ACL.UI.React.Style TakeOffTotalAmount;
        public static ACL.UI.React.Style TakeOffTotalAmountText;
        public static ACL.UI.React.Style CameraOptionFormRow;
        public static ACL.UI.React.Style MarginZero;
        public static ACL.UI.React.Style RecipientContainer;
        /// <summary>
        /// SmallButton fixed at 12.5em wide.
        /// </summary>
        public static ACL.UI.React.Style EvtaroUpgradeButton;
        /// <summary>
        /// SmallButton sized to its content, 0.5rem from the element before it, and at least 2rem
        /// high.
        /// </summary>
        public static ACL.UI.React.Style CouponButton;
        /// <summary>
        /// Button in the theme PrimaryColor with white centered text, 0.3rem corners and 75%
        /// opacity on hover. Under EvtaroMarker its background becomes EvtaroBackgroundChildColor.
        /// </summary>
        public static ACL.UI.React.Style SmallButton;
        public static ACL.UI.React.Style RecipientInput;
        /// <summary>
        /// RecipientInput's 0.5rem bottom margin plus a minimum height of 10rem.
        /// </summary>
        public static ACL.UI.React.Style VoucherMessage;
        public static ACL.UI.React.Style Recipient;
        /// <summary>
        /// ThankYouTextBig, centered in a 28rem box with 1rem margin and 0.5rem padding.
        /// </summary>
        public static ACL.UI.React.Style PaymentFailedText;
        /// <summary>
        /// white-space pre keeps spaces and line breaks but does not wrap, unlike the break-spaces
        /// of ThankYouTextBig; TosLink reuses it.
        /// </summary>
        public static ACL.UI.React.Style PreserveWhiteSpace;
        /// <summary>
        /// Underlined text with a pointer cursor that keeps its whitespace through
        /// PreserveWhiteSpace.
        /// </summary>
        public static ACL.UI.React.Style TosLink;
        /// <summary>
        /// A 1px solid black top border; the 1rem vertical margin applies only with WithMargin.
        /// </summary>
        public static ACL.UI.React.Style Line;
        /// <summary>
        /// A 30rem box with a 1rem margin; under TakeOffMarker it takes the TakeOffText look.
        /// </summary>
        public static ACL.UI.React.Style EvtaroSelectionContainer;
        public static ACL.UI.React.Style TosColumn;
        public static ACL.UI.React.Style EvtaroSelectionRow;
        /// <summary>
        /// A 10rem left-aligned label column; EvtaroPaymentSelectionMethods follows it with 3rem of
        /// left padding and 17rem width.
        /// </summary>
        public static ACL.UI.React.Style EvtaroPaymentSelectionText;
        public static ACL.UI.React.Style EvtaroPaymentSelectionMethods;
        public static ACL.UI.React.Style SelectionPlaceholder;
        /// <summary>
        /// Full-width card sub-child with centered items and 0.5rem padding. InvalidOrderItem
        /// reuses it with a #f2f2f2 fill and border, and InvalidOrderItemText is red Text sized to
        /// its content.
        /// </summary>
        public static ACL.UI.React.Style SelfSchedulingOrderItem;
        public static ACL.UI.React.Style InvalidOrderItem;
        public static ACL.UI.React.Style InvalidOrderItemText;
        public static ACL.UI.React.Style SelfSchedulingOrderDateTime;
        public static ACL.UI.React.Style SelfSchedulingOrderLocation;
        public static ACL.UI.React.Style SelfSchedulingOrderTitle;
        /// <summary>
        /// A 32rem column centered by auto side margins, with 0.5rem padding.
        /// </summary>
        public static ACL.UI.React.Style SelfSchedulingContainer;
        public static ACL.UI.React.Style SelfSchedulingAmountPayment;
        public static ACL.UI.React.Style ScheduleFormButtons;
        /// <summary>
        /// A 30rem centered panel on #bebebe with 0.3rem corners. Its 10% top margin is resolved
        /// against the containing block's width, so in a 1000px-wide container it is 100px.
        /// </summary>
        public static ACL.UI.React.Style ScheduleFormThankYouMessage;
        /// <summary>
        /// Aligns the items of a row on their text baseline.
        /// </summary>
        public static ACL.UI.React.Style PhotoVideoRow;
        /// <summary>
        /// Padding, centered white text and 0.25rem corners, with the default cursor on a
        /// NotInteractable element. EvtaroValidInvalidPackage adds a lightgray fill and border.
        /// </summary>
        public static ACL.UI.React.Style EvtaroPackageBase;
        /// <summary>
        /// EvtaroPackageBase on darkgreen with a pointer cursor at 75% opacity, and 100% when
        /// Selected. Under EvtaroMarker the fill and border become EvtaroBackgroundChildColor;
        /// under TakeOffMarker they become the theme PrimaryColor.
        /// </summary>
        public static ACL.UI.React.Style EvtaroValidPackage;
        public static ACL.UI.React.Style EvtaroValidInvalidPackage;
        /// <summary>
        /// Label offset 0.5rem from the left and fixed at 8rem wide.
        /// </summary>
        public static ACL.UI.React.Style OptionHeadline;
        public static ACL.UI.React.Style NameRow;
        /// <summary>
        /// Its only item is an EvtaroMarker.AndDef block carrying CardChild, 1rem padding and
        /// Margin("0 auto") for horizontal centering.
        /// </summary>
        public static ACL.UI.React.Style SelfschedulingFrontendRender;
        /// <summary>
        /// Gets no Def of its own; it is only the AndDef key in QuantityTimeChildSingleSlot, where
        /// its block sets lightgray fill and border with black text.
        /// </summary>
        public static ACL.UI.React.Style NoHover;
        /// <summary>
        /// ProductBase card stretched by WFull with baseline-aligned items, followed by a second
        /// box shadow. "#00000052" is an eight-digit hex: black with alpha 0x52, 82/255, about 32%
        /// opacity.
        /// </summary>
        public static ACL.UI.React.Style MoneyVoucher;
    }
}
