/*
 * Edits the list of automatic permits, where each entry picks a permit type, an expiration
 * definition and which licenses are required. Entries are built from GetConfig().AutoPermits and
 * can be added or removed in Render. GetNewConfig collects them back and stores null instead of an
 * empty array.
 */
using BC;
using BC.License;
using BC.Manifest;
using MainApp.Manifest;
using BC.Permit;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.Units;
using ACL.UI.React;
using BC.Manifest.Config;

namespace MainApp.Manifest.Controller.Backend.ConfigView
{
	internal class PermitForm : ConfigForm<PermitConfigInfo>
	{
		private readonly FormList<AutoPermitEntryForm> AutoPermitEntryForms;

		public PermitForm(Func<PermitConfigInfo> getConfig) : base(getConfig)
		{
			// AutoPermits may be null, in which case the lambda yields null rather than an empty
			// sequence.
			AutoPermitEntryForms = new FormList<AutoPermitEntryForm>(() => GetConfig().AutoPermits?.Select(a => new AutoPermitEntryForm(a)));
			RegisterForms(AutoPermitEntryForms);
		}

		public override VNode Render()
		{
			return DOM.Div(BasicStyles.WidthFitContent,
				DOM.Fragment(AutoPermitEntryForms.Select(f => f.Render(DOM.Button(T.Remove, DOM.ButtonType.Delete, () => AutoPermitEntryForms.Remove(f))))),
			 	DOM.Button(Tr.AddAnotherAutoPermit, DOM.ButtonType.Create, () => AutoPermitEntryForms.Add(new())));
		}

		protected override PermitConfigInfo GetNewConfig() =>
			new(AutoPermitEntryForms.Count > 0 ? AutoPermitEntryForms.Select(f => f.GetInfo()).ToArray() : null);

		private class AutoPermitEntryForm : Form
		{
			/// <summary>
			/// A new entry starts with type None, which the Type validator rejects until a real
			/// type is chosen, a permanent expiration, and no required licenses.
			/// </summary>
			public AutoPermitEntryForm() : this(new(PermitType.None, AutoPermitExpirationDefinition.Permanent, Array.Empty<LicenseType>())) { }

			public AutoPermitEntryForm(AutoPermit entry) : base(false)
			{
				Type = new(() => entry.Type, null, t => t == PermitType.None ? new(true, InternationalString.T("Permit type cannot be 'none'.", "Berechtigung nicht selektiert.")) : ErroneousState.False);
				ExpirationDefinition = new(() => entry.ExpirationDefinition);
				// One checkbox for each license type except LicenseIcon and None, checked when the
				// entry already requires that license.
				RequiredLicenses = new(() => Enum.GetValues<LicenseType>().Except(new[] { LicenseType.LicenseIcon, LicenseType.None }).Select(l => new LicenseForm(l, new(() => entry.RequiredLicenses.Contains(l)))));

				RegisterForms(RequiredLicenses);
			}

			/// <summary>
			/// WithKey(this) keys each row by its form instance, so the rendered rows stay tied to
			/// their own forms when an entry in the middle is removed.
			/// </summary>
			public VNode Render(VNode removeBtn) => DOM.Div(BasicStyles.ChildContainer,
				DOM.Row(BasicStyles.AlignItemsCenter, DOM.H4($"{Tr.PermitToCreate}:"), DOM.EnumPicker(Type, t => TranslationExtensions.PermitTypeTranslation.T(t), Tools.Yield(PermitType.None)), DOM.EnumPicker(ExpirationDefinition, t => TranslationExtensions.AutoPermitExpirationDefinitionTranslation.T(t)), removeBtn),
				DOM.Fragment(RequiredLicenses.Select(l => l.Required.Render(TranslationExtensions.LicenseTypeTranslation.T(l.Type, null))))
			).WithKey(this);

			/// <summary>
			/// Only checked licenses are stored, in the order that Enum.GetValues returns them.
			/// </summary>
			public AutoPermit GetInfo() => new(Type.Value, ExpirationDefinition.Value, RequiredLicenses.Where(f => f.Required.Value).Select(f => f.Type).ToArray());

			private readonly EditField<PermitType> Type;
			private readonly EditField<AutoPermitExpirationDefinition> ExpirationDefinition;
			private readonly FormList<LicenseForm> RequiredLicenses;

			private class LicenseForm : Form
			{
				public LicenseForm(LicenseType type, BoolEditField required) : base(false)
				{
					Type = type;
					Required = required;
				}

				public LicenseType Type { get; }
				public BoolEditField Required { get; }
			}
		}
	}
}
