/*
 * Renders a person's work compensation for a month-based date range: the filter, one block per
 * worked day (newest first) and a total. Render looks up the person's work projection, and
 * RenderDays walks the days that pass the filter. For each day, RenderDay prices four work
 * categories with the payment entry in effect on that date. It hands the day's sum back through an
 * out parameter, which is added into the total. RenderWorkHeader and RenderWorkRow draw each
 * category's header and its count rows.
 */
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Person;
using MainApp.Manifest.Export;

namespace MainApp.Manifest.Controller.Backend.PersonView;

public class WorkCompensationView(AggregateID<Person> personID)
{
    public AggregateID<Person> PersonID { get; } = personID;

    /// <summary>
    /// Month range mode; IsInRange on this filter decides which days are listed.
    /// </summary>
    private readonly DateFilter DateFilter = new(DateFilter.RangeMode.Month);

    public VNode Render()
    {
        var work = Projection<BC.Manifest.Work.WorkProjection>.Instance[PersonID];

        // Added to only while RenderDays is enumerated, yet formatted when the last Row argument
        // is built, so the shown total covers just the days enumerated before that point.
        decimal total = default;

        return DOM.ScrollContainer(
            DateFilter.Render(),
            DOM.Fragment(RenderDays()),
            DOM.Row(
                DOM.H2(BC.Tr.Total, Styles.W10C),
                DOM.H2(total.ToCurrencyString())));

        IEnumerable<VNode> RenderDays()
        {
            // No projection entry for the person: show a single message in place of any days.
            if (work is null)
            {
                yield return DOM.Text("no work in selected time frame".T("Keine Arbeitszeit in ausgewählter Zeitspanne"));
                yield break;
            }

            foreach (var day in work.Days
                         .Where(d => DateFilter.IsInRange(d.Date))
                         .OrderByDescending(d => d.Date))
            {
                // Each day is priced with the payment entry the projection reports as effective on
                // that day's date.
                yield return RenderDay(
                    day, 
                    Projection<BC.Manifest.Work.WorkProjection>.Instance.GetEffectivePayment(PersonID, day.Date),
                    out var paymentAmount);
                total += paymentAmount;
            }
        }
    }

    private VNode RenderDay(BC.Manifest.Work.DayEntry dayWork, BC.Manifest.Work.WorkPaymentEntry payment, out decimal paymentAmount)
    {
        paymentAmount = default;
        // Null when there is no payment entry or no charge list, which yields no overweight names.
        // Sorting by descending threshold makes FirstOrDefault pick the highest threshold the
        // guest weight exceeds.
        var overweightFees = payment?.Info.Payment.TandemInstructor.OverweightCharges?
                .OfType<BC.Manifest.Work.ThresholdOverweightCharge>()
                .OrderByDescending(c => c.Threshold);

        // Without a payment entry a category is worth zero instead of failing.
        decimal GetPayment(IEnumerable<BC.Manifest.Work.WorkUnit> work) => 
            payment == null ? decimal.Zero : work.Sum(w => w.GetPayment(payment.Info.Payment));

        string? GetOverweightName(BC.Manifest.Work.TandemInstructorWork t) => overweightFees?.FirstOrDefault(f => t.GuestWeight > f.Threshold)?.Name;

        // With no prefix each label starts with a space. Camera types with a zero count produce no
        // row, because RenderWorkRow returns null for them.
        VNode? RenderCameraWork(IEnumerable<BC.Manifest.Work.ICameraWork> cameraWork, string? prefix = null) =>
            DOM.Fragment(
                RenderWorkRow($"{prefix} {BC.Tr.Photo}", cameraWork.Count(c => c.CameraWork.HasOnlyPhoto())),
                RenderWorkRow($"{prefix} {BC.Tr.Video}", cameraWork.Count(c => c.CameraWork.HasOnlyVideo())),
                RenderWorkRow($"{prefix} {BC.Tr.PhotoAndVideo}", cameraWork.Count(c => c.CameraWork.HasPhotoAndVideo())));

        // With thresholds 120 and 100, a 125 guest gets the 120 charge's name and a 110 guest gets
        // the 100 one. A 95 guest gets null and is dropped. Names are then grouped to count each
        // charge.
        var extras = dayWork.TandemWork
            .Select(GetOverweightName)
            .WhereNotNull()
            .GroupBy(n => n);

        decimal tmPayment = GetPayment(dayWork.TandemWork);
        decimal tvPayment = GetPayment(dayWork.TandemVideoWork);
        decimal affPayment = GetPayment(dayWork.AffWork);
        decimal courseTrainingPayment = GetPayment(dayWork.TandemInstructorTrainingWork);

        // Returned through the out parameter so Render can add it to the total.
        paymentAmount = tmPayment + tvPayment + affPayment + courseTrainingPayment;

        return DOM.Div(
            DOM.H2(dayWork.Date.ToShortDateString()),
            dayWork.TandemWorkCount == 0
                ? null
                : DOM.Fragment(
                    RenderWorkHeader(BC.Tr.Tandem, dayWork.TandemWorkCount, tmPayment),
                    DOM.Div(RenderWorkRow(BC.Tr.Tandem, dayWork.TandemWorkCount)),
                    DOM.Div(
                        DOM.Text(BC.Tr.Extras, Styles.HideIfNoSiblings),
                        RenderCameraWork(dayWork.TandemWork, "HC"),
                        DOM.Fragment(extras.Select(g => RenderWorkRow(g.Key, g.Count())))
                    )
                ),
            dayWork.TandemVideoWorkCount == 0
                ? null
                : DOM.Fragment(
                    RenderWorkHeader(BC.Tr.TandemVideo, dayWork.TandemVideoWorkCount, tvPayment),
                    DOM.Div(RenderCameraWork(dayWork.TandemVideoWork))
                ),
            dayWork.AffWorkCount == 0
                ? null
                : DOM.Fragment(
                    RenderWorkHeader(BC.Tr.AffInstructor, dayWork.AffWorkCount, affPayment),
                    DOM.Div(dayWork.AffWork
                        .GroupBy(a => a.AffLevel)
                        .OrderBy(g => g.Key)
                        .Select(g => RenderWorkRow(g.Key, g.Count())))),
            dayWork.TandemInstructorTrainingWorkCount == 0
                ? null
                : DOM.Fragment(
                    RenderWorkHeader(BC.Tr.Course, dayWork.TandemInstructorTrainingWorkCount, courseTrainingPayment),
                    DOM.Div(dayWork.TandemInstructorTrainingWork
                        .GroupBy(t => t.Level)
                        .OrderBy(g => g.Key)
                        .Select(g => RenderWorkRow(g.Key, g.Count()))))
        );
    }

    private VNode? RenderWorkHeader(string text, int count, decimal payment) =>
        DOM.Row(
            Styles.AlignItemsBaseline,
            DOM.H3(text, Styles.W15C),
            DOM.H4(count.ToString(), Styles.W5C),
            DOM.H4(payment.ToCurrencyString()));

    /// <summary>
    /// A zero count gives null, so empty rows are not drawn.
    /// </summary>
    private VNode? RenderWorkRow(string text, int count) =>
        count == 0 ? null : DOM.Row(
            DOM.Text(text, PvStyles.PaymentRowText),
            DOM.Text(count.ToString())
        );
}
