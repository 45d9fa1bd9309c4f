// Stand-in for the payment provider's client library (namespace Payment: a Hobex-style engine for card, PayPal and voucher payments).
// No provider can be reached here, so StartPayment sends the browser to a pay page of this stand-in (under HandlerPrefix) that shows
// the amount and leads back to the shop; coming back reports the transaction as failed (no money was collected). Nothing here reports a payment as paid:
// only a test may, through its own call of Engine.ReportState.
using System.Net;
using ACL.Net;

namespace Payment;

public enum PaymentMethod { ExternalService, HobexMobile, HobexPayPal, HobexWeb, Voucher }

/// <summary>What the shop asks the provider to collect.</summary>
public class PaymentInfo
{
	public decimal Amount { get; set; }
	public string? FirstName { get; set; }
	public string? LastName { get; set; }
	public string? Street { get; set; }
	public string? City { get; set; }
	public string? Country { get; set; }
	public string? State { get; set; }
	public string? ZipCode { get; set; }
	public string? Description { get; set; }
	public PaymentMethod PaymentMethod { get; set; }
}

/// <summary>The state of a transaction as the provider reports it; <see cref="ID"/> is the IDPayment that StartPayment handed out.</summary>
public class TransactionInfo
{
	public enum States { Info, Failed, Cancelled, Paid }

	public required string ID { get; init; }
	public required string TransactionID { get; init; }
	public States State { get; init; }
	public bool Paid => State == States.Paid;
	public DateTimeOffset Timestamp { get; init; }
	public string? CardNumberLastDigits { get; init; }
	public string? CardHolder { get; init; }
	public string? CardCompany { get; init; }
	public string? CardExpiry { get; init; }
}

public static class Engine
{
	record Transaction(string ID, string TransactionID, PaymentInfo Info, string ReturnUrl)
	{
		public TransactionInfo.States? Reported { get; set; }
	}

	static readonly Dictionary<string, Transaction> Transactions = new();
	static Action<TransactionInfo>? Callback;
	static bool Simulation;
	static int Counter;

	public static string HandlerPrefix => "payment";

	/// <summary>The callback gets every state the provider reports; <paramref name="simulate"/> only changes the pay page's heading here.</summary>
	public static void Init(Action<TransactionInfo> callback, bool simulate)
	{
		Callback = callback;
		Simulation = simulate;
	}

	/// <summary>Hands out an IDPayment, asks <paramref name="returnUrl"/> for the shop's page to come back to, and sends the browser to the pay page.</summary>
	public static void StartPayment(PaymentInfo info, string staticRootUrl, Func<string, string> returnUrl, Action<string> gotoUrl, Action<string>? failed)
	{
		if (Callback == null || info.Amount <= 0)
		{
			(failed ?? (message => throw new InvalidOperationException(message)))(Callback == null ? "payment engine not initialized" : "nothing to pay");
			return;
		}
		var id = Guid.NewGuid().ToString("N");
		var transaction = new Transaction(id, $"T{DateTime.UtcNow:yyyyMMdd}-{Interlocked.Increment(ref Counter)}", info, returnUrl(id));
		lock (Transactions) Transactions[id] = transaction;
		gotoUrl($"{staticRootUrl.TrimEnd('/')}/{HandlerPrefix}/pay/{id}");
	}

	/// <summary>The test's entry point: reports <paramref name="state"/> for the transaction <paramref name="id"/> (an IDPayment) as the provider would.
	/// The stand-in itself only ever reports <see cref="TransactionInfo.States.Failed"/>.</summary>
	public static void ReportState(string id, TransactionInfo.States state)
	{
		Transaction transaction;
		lock (Transactions)
			transaction = Transactions.TryGetValue(id, out var t) ? t : throw new ArgumentException("unknown transaction " + id, nameof(id));
		transaction.Reported = state;
		Callback?.Invoke(new TransactionInfo { ID = transaction.ID, TransactionID = transaction.TransactionID, State = state, Timestamp = DateTimeOffset.Now });
	}

	/// <summary>Serves <c>pay/{id}</c> (the pay page) and <c>back/{id}</c> (fails the transaction unless already reported, then leads back to the shop).</summary>
	public static bool Handler(HttpHandlerArgs args)
	{
		var parts = args.SubPath.Split('/');
		Transaction? transaction = null;
		if (parts.Length == 2) lock (Transactions) Transactions.TryGetValue(parts[1], out transaction);
		if (transaction == null)
		{
			args.Response = new HttpResponse("unknown transaction") { StatusCode = 404 };
			return true;
		}
		switch (parts[0])
		{
			case "pay":
				var info = transaction.Info;
				args.Response = Page(Simulation ? "Payment simulation" : "Payment (local stand-in, no provider connected)",
					$"""
					<p>{Html(info.Description)}</p>
					<p>{Html($"{info.FirstName} {info.LastName}")}</p>
					<p style="font-size:2em">{info.Amount:0.00}</p>
					<p>No money is collected here: going back reports this payment as failed.</p>
					<a href="../back/{transaction.ID}"><button>Back to the shop</button></a>
					""");
				return true;
			case "back":
				if (transaction.Reported == null) ReportState(transaction.ID, TransactionInfo.States.Failed);
				args.Response = Page("Payment failed", $"""
					<p><a href="{Html(transaction.ReturnUrl)}">Back to the shop</a></p>
					<script>location.replace({System.Text.Json.JsonSerializer.Serialize(transaction.ReturnUrl)})</script>
					""");
				return true;
			default:
				args.Response = new HttpResponse("not found") { StatusCode = 404 };
				return true;
		}
	}

	static string Html(string? text) => WebUtility.HtmlEncode(text ?? "");

	static HttpResponse Page(string title, string body) => new($"""
		<!DOCTYPE html>
		<html><head><meta charset="utf-8"><title>{Html(title)}</title></head>
		<body style="font-family:sans-serif;max-width:40em;margin:2em auto"><h1>{Html(title)}</h1>
		{body}
		</body></html>
		""", "text/html; charset=utf-8");
}
