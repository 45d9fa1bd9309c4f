/*
 * Shows one person's or one team's orders as a scrollable list of cards, or a single order's form
 * once a card is clicked. Render filters the order projection and sends each order to either the
 * own-order or the someone-else's-order card builder. Both builders list items through
 * RenderOrderItem, which adds ticket details and modifier rows. Only the person's own orders add
 * to the total shown below the list. A card's click stores an OrderForm, and the form's close
 * callback clears it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ACL.ES;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;

using BC;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.OrderItems;
using BC.Person;
using BC.Team;
using ACL.Sys;

#nullable enable
namespace MainApp.Manifest.Controller.SharedViews.Order;

internal class OrderView
{
	/// <summary>
	/// While set, Render shows only this form instead of the list.
	/// </summary>
	private OrderForm? CurrentOrderForm;

	/// <summary>
	/// Each constructor sets only one of these two IDs, so the other keeps its default value.
	/// </summary>
	public AggregateID<Person> PersonID { get; }
	public AggregateID<Team> TeamID { get; }

	private Style orderStyle = BasicStyles.SelectableCardChild
		& Styles.PX4 & Styles.PY2  & Styles.ML8 & Styles.MaxW2Xl & Styles.WFull;

	public OrderView(AggregateID<Person> personID)
	{
		PersonID = personID;
	}

	public OrderView(AggregateID<Team> teamID)
	{
		TeamID = teamID;
	}

	/// <summary>
	/// The list is built first and the total row after it, since call arguments run left to right.
	/// ToArray makes the lambda run, so total is summed before the total row reads it.
	/// </summary>
	public VNode Render()
	{
		if (CurrentOrderForm != null)
			return DOM.Div(CurrentOrderForm.Render(() => CurrentOrderForm = null));

		// Stays null when no own order matches, which leaves the total heading without an amount.
		PriceInfo? total = null;
		// Keeps orders that have items and are not canceled, in reverse projection order.
		return DOM.ScrollContainer(null, DOM.Div(OrderStyles.OrdersContainer,
			DOM.Fragment(Projection<OrderProjection>.Instance.Where(o => o.OrderItemCount > 0 && !o.IsCanceled).Reverse().Select(e =>
			{
				// An order counts as the person's own only when its registered customer is
				// PersonID.
				if (e.Order.ExtraInfo is RegisteredPersonExtraOrderInfo extraInfo && extraInfo.Customer == PersonID)
				{
					total = total is null ? e.TotalAmount : total + e.TotalAmount;
					return RenderOwnOrder(e, () => CurrentOrderForm = new OrderForm(e));
				}
				return RenderSomeoneElsesOrder(e, () => CurrentOrderForm = new OrderForm(e));
			}).ToArray())
		), DOM.Row(Styles.MT4,
			DOM.H3(Tr.Total),
			DOM.H3(total?.GrossAmount.ToCurrencyString(), Styles.ML8)
		));
	}
	/// <summary>
	/// A missing price is shown as zero currency, not left blank.
	/// </summary>
	private static VNode RenderGross(PriceInfo? price, Style? style = null) => DOM.Text(price?.GrossAmount.ToCurrencyString() ?? 0.0m.ToCurrencyString(), style);

	private VNode RenderOwnOrder(OrderEntry entry, Action onclick)
	{
		var date = DateOnly.FromDateTime(entry.Submitted.Date).ToShortDateString();
		var time = TimeOnly.FromDateTime(entry.Submitted.DateTime).ToShortTimeString();

		return DOM.Div(orderStyle, onclick,
			DOM.Row(
				DOM.H4($"{date} {time}"),
				RenderGross(entry.TotalAmount, Styles.MLAuto & Styles.FontBold)
			),
			DOM.Fragment(entry.OrderItems.Select(RenderOrderItem)),
			DOM.Text(entry.Order.Remarks)
		);
	}

	/// <summary>
	/// Returns null, which drops the card, when none of the order's items is a ticket for this
	/// person or team.
	/// </summary>
	private VNode? RenderSomeoneElsesOrder(OrderEntry entry, Action onclick)
	{
		var items = entry.OrderItems.Where(i =>
			(i.OrderItem is PersonTicketOrderItem p && p.PersonID == PersonID) ||
			(i.OrderItem is TeamTicketOrderItem t && t.TeamID == TeamID)
		).ToArray();

		if (items.Length == 0) return null;

		var date = DateOnly.FromDateTime(entry.Submitted.Date).ToShortDateString();
		var customer = (entry.Order.ExtraInfo as RegisteredPersonExtraOrderInfo)?.Customer;
		// Empty when the order has no registered customer; a fallback text when the customer is
		// not in the projection.
		string personName = customer == null ? "" :
			Projection<BC.Manifest.Person.PersonProjection>.Instance[customer.Value]
				?.NickLastNameOrganization ?? "person not found";

		return DOM.Div(orderStyle, onclick,
			DOM.H4($"{date} {personName}"),
			DOM.Fragment(items.Select(RenderOrderItem)),
			DOM.Text(entry.Order.Remarks)
		);
	}

	/// <summary>
	/// The person name shows only for tickets of other people. The quantity row is left out when
	/// the quantity is exactly 1.
	/// </summary>
	private VNode RenderOrderItem(OrderItemEntry entry)
	{
		var orderItem = entry.OrderItem;
		var valueInfo = (entry.OrderItem as IValueOrderItem)?.ValueInfo;
		var quantityInfo = (orderItem as IQuantityOrderItem)?.QuantityInfo;

		var ticket = orderItem as TicketOrderItem;
		var person = orderItem as PersonTicketOrderItem;
		var team = orderItem as TeamTicketOrderItem;

		return DOM.Div(BasicStyles.CardSubChild & Styles.WFull,
			person != null && person.PersonID != PersonID
				? DOM.Text(Projection<BC.Manifest.Person.PersonProjection>.Instance[person.PersonID]
					?.NickLastNameOrganization ?? "person not found") : null,
			team != null ? DOM.Text(Projection<TeamProjection>.Instance[team.TeamID]?.NameAndSize ?? "team not found") : null,
			DOM.Row(
				DOM.Text(orderItem.Text),
				RenderGross(valueInfo?.Amount, Styles.MLAuto)
			),
			quantityInfo is null || quantityInfo.Quantity == 1m ? null : DOM.Row(
				DOM.Text($"{quantityInfo.Quantity}x", Styles.W40),
				RenderGross(quantityInfo.SingleItemAmount, Styles.W80 & Styles.TextRight)
			),
			DOM.Div(Styles.ML2, RenderTicketDetails(ticket)),
			RenderModifierDetails(valueInfo),
			DOM.Text(orderItem.Remarks)
		);
	}

	private static VNode TextRow(params VNode[] nodes) => DOM.Row(Styles.MultiTextRow, nodes);
	private static VNode Quantity(decimal quantity) => DOM.Text($"{quantity}x", Styles.W10 & Styles.TextRight);
	/// <summary>
	/// Uses the configured default altitude unit both to format the value and to name the unit.
	/// </summary>
	private static VNode Altitude(ACL.Units.Altitude altitude)
	{
		var unit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;
		return DOM.Text($"{altitude.ToString(unit)} {UnitTranslations.I(unit)}");
	}

	/// <summary>
	/// Arms are tried top to bottom, so for an item the first type it matches picks the row.
	/// Unmatched ticket types show the missing-translation text.
	/// </summary>
	private VNode? RenderTicketDetails(TicketOrderItem? item) => item switch
	{
		null => null,
		UnlimitedSportJumpsOrderItem j => TextRow($"{j.StartDate.ToShortDateString()} - {j.EndDate.ToShortDateString()}"),
		UnlimitedJumpsOrderItem j => TextRow($"{j.StartDate.ToShortDateString()} - {j.EndDate.ToShortDateString()}"),
		SportJumpOrderItem j => TextRow(Quantity(j.TicketQuantity), Altitude(j.Altitude), DOM.Text(j.Premium)),
		SpecialJumpOrderItem j => TextRow(Quantity(j.TicketQuantity), Altitude(j.Altitude), DOM.Text(j.JumpName), DOM.Text(j.Premium)),
		AffJumpOrderItem j => DOM.Div(j.Levels?.Select(l =>
			DOM.Row(Styles.GapX2,
				Quantity(l.Quantity),
				DOM.Text(l.LevelName, Styles.W80),
				DOM.Text(l.SinglePrice.GrossAmount.ToCurrencyString(), Styles.W20 & Styles.TextRight)
			)
		)),
		TandemInstructorTrainingOrderItem j => DOM.Div(j.Levels.Select(l => TextRow(Quantity(l.Quantity), DOM.Text(l.LevelName), DOM.Text(l.SinglePrice.GrossAmount.ToCurrencyString())))),
		PersonalTeamTicketOrderItem j => TextRow(Quantity(j.TicketQuantity), Altitude(j.Altitude), DOM.Text(j.Premium)),
		TeamTicketOrderItem j => TextRow(Quantity(j.TicketQuantity), Altitude(j.Altitude), DOM.Text($"{j.TeamSize} {BC.Tr.Persons}"), DOM.Text(j.Premium)),
		_ => DOM.Text(Log.MissingTranslation()),
	};

	/// <summary>
	/// Shows one row per modifier with how much it changed the gross amount.
	/// </summary>
	private VNode? RenderModifierDetails(IValueInfo? valueInfo)
	{
		if (valueInfo is not ModifyableValueInfo mod)
			return null;

		return DOM.Div(Render());
		IEnumerable<VNode> Render()
		{
			// Each modifier is applied to the result of the one before, not to the original
			// amount. If the original gross is 100 and the first modifier gives 90, its row shows
			// -10. If the next modifier then gives 95, its row shows 5.
			var total = mod.OriginalAmount;
			foreach (var m in mod.Modifiers)
			{
				var info = m.Alteration.UseAlteration(total);
				yield return DOM.Row(
					DOM.Text(m.Title, Styles.W80),
					DOM.Text((info.GrossAmount - total.GrossAmount).ToCurrencyString(), Styles.W40 & Styles.TextRight)
				);
				total = info;
			}
		}
	}
}
