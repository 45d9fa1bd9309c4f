/*
 * Builds the backend configuration screen as tabs, one per settings form, and each form reads its
 * current settings through a getter on ConfigProjection. The tab array is built lazily on first
 * Render. Each tab's last callback points RenderButtons at that form's buttons. Apply on a
 * ConfigForm sends a SetConfig command, and projection events reset forms that had no pending
 * edits when a config change is stored.
 */
namespace MainApp.Manifest.Controller.Backend.ConfigView;
using ACL;
using ACL.MUI;
using static ACL.MUI.DOM;
using static ACL.MUI.Components.TabComponent;
using static ACL.MUI.Tools;
using BC;
using BC.Config;
using BC.Config.Command;
using BC.Manifest.Config;
using ACL.UI.React;
using ACL.NUI;
using ACL.ES;
using ACL.MQ;
using System.Linq;
using System;
using ACL.Sys;
using Tr = BC.Tr;
using ACL.MUI.Form;

internal class ConfigController
{
	readonly ManifestForm Manifest;
	readonly CustomJumpTypesForm CustomJumpTypes;
	readonly LoadViewerForm LoadViewer;
	readonly PermitForm PermitConfig;
	readonly LicensesAndPermitsForm LicensesAndPermits;
	readonly ProgramFunctionsForm ProgramFunctions;
	readonly PaymentForm Payment;
	readonly TicketConfigForm Ticket;
	readonly RigForm Rig;
	/// <summary>
	/// Built on the first read of Value, which happens in Render, so GetTabs runs once per
	/// controller.
	/// </summary>
	readonly Lazy<TabItem[]> TabItems;
	/// <summary>
	/// Stays null until a tab callback from MakeTabItem runs, so RenderButtons returns null until
	/// then.
	/// </summary>
	Func<VNode> CurrentButtons = null;
	public ConfigController()
	{
		Manifest = new(() => Projection<ConfigProjection>.Instance.ManifestConfig);
		CustomJumpTypes = new(() => Projection<ConfigProjection>.Instance.CustomJumpTypesConfig);
		LoadViewer = new(() => Projection<ConfigProjection>.Instance.LoadViewerConfig);
		ProgramFunctions = new(() => Projection<ConfigProjection>.Instance.ProgramConfig);
		PermitConfig = new(() => Projection<ConfigProjection>.Instance.PermitConfig);
		LicensesAndPermits = new(() => Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig);
		Payment = new(() => Projection<ConfigProjection>.Instance.PaymentConfig);
		Ticket = new(() => Projection<ConfigProjection>.Instance.TicketConfig);
		Rig = new(() => Projection<ConfigProjection>.Instance.RigConfig);
		TabItems = new(GetTabs);
	}
	TabItem[] GetTabs()
	{

		return Yield(MakeTabItem(Tr.Manifest, Manifest, true))
			.Append(MakeTabItem(Tr.CustomJumps, CustomJumpTypes))
			.Append(MakeTabItem(Tr.LoadView, LoadViewer))
			.Append(MakeTabItem(Tr.ProgramFunctions, ProgramFunctions))
			.Append(MakeTabItem(Tr.AutoPermits, PermitConfig))
			.Append(MakeTabItem(Tr.LicensesAndPermits, LicensesAndPermits))
			.Append(MakeTabItem(ACL.MUI.T.Payment, Payment))
			.Append(MakeTabItem(Tr.Tickets, Ticket))
			.Append(MakeTabItem(Tr.Rigs, Rig))
			.ToArray();
	}
	/// <summary>
	/// The count callback yields the form's ChangeCount, which is null while the form is unchanged,
	/// and the last callback switches CurrentButtons to this form's button renderer.
	/// </summary>
	TabItem MakeTabItem<T>(string caption, ConfigForm<T> form, bool isDefault = false) where T : IConfigInfo => new(caption, form.Render, null, () => form.ChangeCount, isDefault, () => CurrentButtons = form.RenderButtons);
	public VNode Render() => Use(this, TabItems.Value);
	public VNode RenderButtons() => CurrentButtons?.Invoke();
	public static VNode RenderTrashIcon(Action trashAction) => IconButton(IconButtonType.Delete, trashAction);
}

abstract class ConfigForm<TInfo> : Form where TInfo : IConfigInfo
{
	protected readonly Func<TInfo> GetConfig;
	protected string Error;
	public ConfigForm(Func<TInfo> getConfig) : base(false)
	{
		GetConfig = getConfig;
		Projection<ConfigProjection>.Instance.ConfigModificationInProgress += OnConfigModificationInProgress;
		// Obtained once here and called from the ConfigModified handler below to redraw after a
		// reset.
		var refreshAction = UIContext.GetThreadSafeAction(UIContext.Refresh);
		Projection<ConfigProjection>.Instance.ConfigModified += () =>
		{
			// Only forms that were unchanged when the modification began are reset, so edits the
			// user has not yet applied are kept.
			if(ResetOnConfigModification)
			{
				Reset();
				refreshAction();
			}
		};
	}

	bool ResetOnConfigModification; // A form without pending changes is reset as soon as the new config is stored
	public int? ChangeCount => HasChanged ? NumberOfChanges : null;
	/// <summary>
	/// Buttons appear only with pending changes, and the text shows field errors joined by commas,
	/// or otherwise the message stored by a failed Apply.
	/// </summary>
	public VNode RenderButtons() => !HasChanged ? null : Row(
		Button(ACL.MUI.T.Apply, ButtonType.Primary, Apply, !HasErrors),
		Button(ACL.MUI.T.Cancel, ButtonType.Warning, Reset, true),
		Text(HasErrors ? string.Join(", ", Errors) : Error, BasicStyles.DangerText)
		);
	public abstract VNode Render();

	CommandAction Apply()
	{
		if(HasErrors)
			return null;
		var info = GetNewConfig();
		// If the command fails, its exception message goes into Error, which RenderButtons shows;
		// Reset is passed as the third argument.
		return new(new SetConfig(info), e => Error = e.Message, Reset);
	}

	protected abstract TInfo GetNewConfig();

	void OnConfigModificationInProgress()
	{
		// Captured before the new config is stored; the ConfigModified handler in the constructor
		// reads this flag.
		ResetOnConfigModification = !HasChanged;
	}
}
