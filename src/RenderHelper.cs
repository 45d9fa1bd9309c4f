/*
 * Static helpers that build virtual DOM nodes for recurring display pieces: a colored date-range
 * badge with a matching legend, a signed modification price, a tax-rate dropdown bound to an edit
 * field, and a two-row person search result. The helpers share no state and read only their
 * arguments, the current day and the tax-rate projection.
 */
namespace MainApp;

using BC;
using BC.Billing;
using BC.Billing.Modification;
using BC.Billing.TaxRate;
using BC.Manifest.Person;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;
using ACL.Sys;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.MUI.Components;
using ACL.NUI;
using ACL.ES;

public static class RenderHelper
{
    public static VNode RenderTimeScope(DateOnly start, DateOnly end, Style style = null)
    {
        var today = Time.Today;

        Style bg;
        // A range that ended before today is red and one starting after today is blue; anything
        // else, including ranges that start or end today, is green. These colors must match those
        // in RenderTimeScopeLegend.
        if (end < today) bg = Styles.BgRed500;
        else if (start > today) bg = Styles.BgBlue500;
        else bg = Styles.BgGreen500;

        return DOM.Text(start.ToShortDateString() + " - " + end.ToShortDateString(), 
            Styles.PX2 & Styles.PY1 & Styles.RoundedFull &
            Styles.TextWhite & Styles.W52 & Styles.TextCenter & bg & style);
    }

    public static VNode RenderModificationPrice(ModificationEntry entry)
    {
        var val = entry.Info.Alteration.AlterationValue;
        // Non-absolute alterations are multiplied by 100 before being shown with a percent sign,
        // so 0.15 displays as 15.00%, while absolute values are formatted as currency.
        var displayValue = entry.Info.Alteration is AbsoluteAlteration ? val : val * 100m;
        // Fees keep their sign and are shown in red; any other modification info is negated and
        // shown in green, so an absolute value of 5 becomes -5.
        var sign = entry.Info is FeeModificationInfo ? 1 : -1;
        var txt = entry.Info.Alteration is AbsoluteAlteration ? (displayValue * sign).ToCurrencyString() : $"{(displayValue * sign):N2}%";

        var style = entry.Info is FeeModificationInfo ? Styles.TextRed600 : Styles.TextGreen600;

        return DOM.Text(txt, Styles.W24 & Styles.ML2 & Styles.TextRight & style & Styles.FontBold);
    }

    public static VNode RenderTimeScopeLegend()
    {
        // Pairs a colored pill with its label, using the same three colors RenderTimeScope
        // assigns.
        VNode BuildLegendElement(Style color, string text)
        {
            return DOM.Row(Styles.ItemsCenter & Styles.GapX2,
                DOM.Div(color & Styles.RoundedFull & Styles.H4 & Styles.W6),
                DOM.Text(text));
        }

        return DOM.Row(Styles.GapX4 & Styles.P2,
            BuildLegendElement(Styles.BgGreen500, InternationalString.T("Currently active", "Aktiv")),
            BuildLegendElement(Styles.BgBlue500, InternationalString.T("Not yet active", "Noch nicht aktiv")),
            BuildLegendElement(Styles.BgRed500, InternationalString.T("Expired", "Abgelaufen")));
    }

    public static VNode RenderTaxRatePicker(EditField<AggregateID<TaxRate>> taxRate)
    {
        // Returns null for a missing rate so callers can fall back with ??; the P2 format shows a
        // rate of 0.19 as 19.00%.
        static string GetTaxRateText(TaxRateInfo? info)
        {
            return info is not null ? $"{info.Value.Name} ({info.Value.TaxRate:P2})" : null;
        }

        //fetch current value for header
        var curRate = Projection<TaxRateProjection>.Instance[taxRate.Value]?.TaxRateInfo;
        // If the selected ID has no projection entry, the header shows the no-tax label with a
        // rate of 0.
        var curRateTxt = GetTaxRateText(curRate) ?? GetTaxRateText(new TaxRateInfo(Tr.NoTax, [], 0));

        //dropdown will be build from all active rates + option for no-tax, but exclude currently selected
        var options = Projection<TaxRateProjection>.Instance.EnabledEntries.Prepend(
            new TaxRateProjection.TaxRateEntry(default(AggregateID<TaxRate>), new TaxRateInfo(Tr.NoTax, [], 0))
        ).Where(w => w.TaxRateID != taxRate.Value);

        // Picking an entry writes its ID into the edit field, and the no-tax option writes the
        // default ID. Because that option carries the default ID, it is filtered out of the list
        // whenever the field already holds the default ID.
        return DropdownPickerComponent<TaxRateProjection.TaxRateEntry>.Use(curRateTxt, options,
            entry => DOM.Text(GetTaxRateText(entry.TaxRateInfo)),
            entry => taxRate.Value = entry.TaxRateID);
    }

    public static VNode RenderPersonSearchCard(PersonProjection.PersonEntry e)
    {
        bool hasNick = e.HasNick;

        // With a nickname, the nickname is bold and LastNameForNick follows; otherwise the first
        // name is plain and the last name is bold. A date of birth equal to default is not shown.
        return DOM.Div(Styles.DropdownSearchResult,
            DOM.Row(Styles.ItemsBaseline & Styles.GapX2,
                DOM.Text(hasNick ? e.Info.Nickname : e.Info.FirstName, hasNick ? Styles.FontBold : null),
                DOM.Text(hasNick ? e.LastNameForNick : e.Info.LastName, hasNick ? null : Styles.FontBold),
                DOM.Text(e.Info.Organization)
                ),
            DOM.Row(Styles.ItemsBaseline & Styles.GapX2 & Styles.TextSm & Styles.TextGray500,
                e.Info.DateOfBirth != default ? DOM.Text(e.Info.DateOfBirth.ToShortDateString()) : null,
                DOM.Text(e.EmailAddress)));
    }
}
