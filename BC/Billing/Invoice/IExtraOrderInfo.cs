namespace BC.Billing.Invoice;

/// <summary>What an order carries beyond its contact, e.g. the registered person it was made for.</summary>
public interface IExtraOrderInfo { }
