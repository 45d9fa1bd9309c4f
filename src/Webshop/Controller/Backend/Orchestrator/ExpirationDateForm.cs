/*
 * Wraps a single date field whose value starts from a default supplied by a callback.
 * UpdateDefaultExpiration moves the value to a new default only while it still equals the previous
 * default, so a date the user changed is kept.
 */
using BC.Webshop;
using static ACL.MUI.Form.FormBuilder;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class ExpirationDateForm : MUI.Form.Form
{
    
    private readonly Func<DateOnly> GetDefaultExpiration;
    private DateOnly LastDefaultExpiration;
    private readonly MUI.Form.DateEditField ExpirationDate;
    public ExpirationDateForm(Func<DateOnly> getDefaultExpiration) : base(false)
    {
        GetDefaultExpiration = getDefaultExpiration;
        // The first default is stored so that a later update can tell whether the field was
        // changed.
        LastDefaultExpiration = GetDefaultExpiration();
        ExpirationDate =
            new MUI.Form.DateEditField(GetDefaultExpiration, null);
    }

    public VNode? Render() => ExpirationDate.Render(Translation.Expiry);

    public DateOnly GetExpiry() => ExpirationDate.Value;
    
    /// <summary>
    ///     Sets the expiration to the current default expiration date if it still holds the previous default.
    /// </summary>
    public void UpdateDefaultExpiration()
    {
        var date = GetDefaultExpiration.Invoke();
        // Example: if the last default was day D and the field still holds D, it moves to the new
        // default; if the user picked E, it stays E. The stored default is updated in both cases.
        if(ExpirationDate.Value == LastDefaultExpiration) ExpirationDate.Value = date;
        LastDefaultExpiration = date;
    }

    
}
