using System;
using ACL.UI.React;

namespace MainApp.Billing.Controller;

/// <summary>A day range picked on a report or list screen (both DateFilter copies implement it); default From/To = open end.</summary>
public interface IDateFilter
{
	DateOnly From { get; }
	DateOnly To { get; }
	bool IsInRange(DateOnly date);
	VNode Render();
}
