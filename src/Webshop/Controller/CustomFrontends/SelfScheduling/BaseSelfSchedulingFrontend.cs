/*
 * Backs the self-scheduling voucher-code forms: the constructor fills the code field from the
 * "code" startup argument, and Render chooses between a thank-you panel, a view supplied by a
 * subclass, or the default layout of title, code input, error text and apply button. Subclasses
 * provide the texts, the Show flag and the apply button. They switch views through SetErrorMessage
 * and ShowThankYouMessage.
 */
using ACL.ES;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using MainApp.Controller;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;
public abstract class BaseSelfSchedulingFrontend : Form
{
    protected readonly EditField<string> VoucherCode;
    protected string Error = null;
    protected readonly BoolEditField ShowThankYouMessage;
    protected readonly Style MarkerStyle;

    public BaseSelfSchedulingFrontend() : base(false)
    {
        var code = BaseBooking.GetArg("code");
        VoucherCode = new EditField<string>(() => null, (s) => s, null);
        VoucherCode.Value = code;
        // Any edit to the code clears the current error, so a message set through SetErrorMessage
        // lasts only until the user types again.
        VoucherCode.ValueChanged += (_, _) => Error = null;
        ShowThankYouMessage = new BoolEditField(() => false, null);

        MarkerStyle = ScheduleForm.GetMarkerStyle();
    }

    protected abstract LocalizableString TitleText { get; }
    protected abstract InternationalString ApplyButtonText { get; }
    protected abstract bool Show { get; }
    protected abstract LocalizableString ThankYouMessage { get; }
    protected abstract InternationalString ErrorMessageMissingCode { get; }
    protected abstract InternationalString CodeInputLabel { get; }

    /// <summary>
    /// A non-null result replaces the whole default layout in Render, but the thank-you panel still
    /// takes precedence over it.
    /// </summary>
    protected virtual VNode AdditionalRender() => null;
    protected abstract VNode ApplyButton();

    protected void SetErrorMessage(bool setErrorMessage)
    {
        if (setErrorMessage)
            Error = ErrorMessageMissingCode;
        else
            Error = null;
    }

    public VNode Render()
    {
        // This check comes before Show, so the thank-you panel appears even when Show is false.
        if (ShowThankYouMessage.Value)
            return RenderThankYou();

        return Show ?
               AdditionalRender() ?? DOM.Div(CartStyles.SelfschedulingFrontendRender & MarkerStyle,
                   DOM.H3(TitleText, CartStyles.EntryText & MarkerStyle),
                   DOM.Row(
                       VoucherCode.Render(CodeInputLabel).WithNotify(),
                       DOM.Text(Error, Styles.RedText)
                        ),
                   ApplyButton().WithStyle(CartStyles.ButtonBackground & MarkerStyle)
               ) : null;
    }

    private VNode RenderThankYou()
    {
        return DOM.Col(CartStyles.ThankYouContainer,
        DOM.Text(ThankYouMessage, CartStyles.ThankYouTextBig),
        DOM.Button("Ok", ButtonType.Cool, Reset).WithStyle(CartStyles.ButtonBackground & MarkerStyle)
            );
    }

    internal void RunApp()
    {
    }
}
