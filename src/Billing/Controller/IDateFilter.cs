using System;
using ACL.UI.React;

namespace MainApp.Billing.Controller
{
	/// <summary>A date range that a list is filtered by, with its own inputs; a bound that is <c>default</c> is open.</summary>
	public interface IDateFilter
	{
		DateOnly From { get; }
		DateOnly To { get; }
		VNode Render();
		bool IsInRange(DateOnly date);
	}
}
