/*
 * Builds the backend form for calendar-invite settings: each edit field is seeded from the config
 * that getConfig returns, Render shows the fields, and GetNewConfig reads them back into a new
 * ICalConfigInfo. The email section holds one checkbox row per MessageKind value, and only the
 * checked kinds are saved. While the invite switch is off, Render shows only that switch, but
 * GetNewConfig still reads every field.
 */
using System;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Message.Template;
using BC.Webshop;
using BC.Webshop.Config;
using static ACL.MUI.DOM;
using Translation = BC.Webshop.Translation;

namespace MainApp.Webshop.Controller.Backend.Config;

internal class ICalConfigForm : ConfigForm<ICalConfigInfo>
{
    private readonly LanguagePicker Language;
    private readonly BoolEditField SendICalInvite;
    private readonly LocalizableStringEditField Title;
    private readonly LocalizableStringEditField Description;
    private readonly LocalizableStringEditField Location;
    private readonly TimeSpanEditField AppointmentDuration;
    private readonly FormList<MessageKindForm> Emails;

    public ICalConfigForm(Func<ICalConfigInfo> getConfig) : base(getConfig)
    {
        // The language choices come from the general config projection, and this same picker
        // instance is passed to the title, description and location fields.
        Language = new LanguagePicker(ACL.ES.Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
        SendICalInvite = new BoolEditField(() => getConfig().SendICalInvite);
        Title = new LocalizableStringEditField(() => getConfig().Title,
            Language,
            ErroneousState.NoWhiteSpaceString);
        Description = new LocalizableStringEditField(() => getConfig().Description,
            Language,
            ErroneousState.NoWhiteSpaceString);
        Location = new LocalizableStringEditField(() => getConfig().Location,
            Language,
            ErroneousState.NoWhiteSpaceString);
        AppointmentDuration = new TimeSpanEditField(() => getConfig().AppointmentDuration,
            ErroneousState.NotZeroOrNegativeTimeSpan);

        // Creates one row per MessageKind value, in enum order. A kind starts checked only if the
        // stored EMails contains it, and a null EMails leaves every row unchecked.
        Emails = new FormList<MessageKindForm>(() => Enum.GetValues<MessageKind>()
            .Select(e => new MessageKindForm(e, getConfig().EMails?.Contains(e) ?? false)));

        // Only the nested email list is passed to RegisterForms; the single fields are not.
        RegisterForms(Emails);
    }

    public override VNode Render()
    {
        if (!SendICalInvite.Value)
        {
            return SendICalInvite.Render(Translation.SendICalInvite);
        }
        
        return Div(SendICalInvite.Render(Translation.SendICalInvite),
                   Language.Render(),
                   Title.Render(Translation.Title),
                   Description.Render(Translation.Description),
                   Location.Render(Translation.Location),
                   AppointmentDuration.Render(Translation.Duration, timeDisplayMode: TimeDisplayModes.ExactDuration),
                   Fragment(Emails.Select(e => e.Render())));
    }

    /// <summary>
    /// The email array keeps enum order and holds only the checked kinds. With nothing checked it
    /// is empty, not null.
    /// </summary>
    protected override ICalConfigInfo GetNewConfig() => new(
        SendICalInvite.Value,
        Title.Value,
        Location.Value,
        Description.Value,
        AppointmentDuration.Value,
        Emails.Where(e => e.IsSelected.Value).Select(s => s.MessageKind).ToArray());

    /// <summary>
    /// One checkbox row that pairs a MessageKind with its selected flag, shown with the kind's enum
    /// name as its label.
    /// </summary>
    private class MessageKindForm : Form
    {
        public BoolEditField IsSelected { get; }
        
        public MessageKind MessageKind { get; }

        public MessageKindForm(MessageKind messageKind, bool selected) : base(false)
        {
            IsSelected = new BoolEditField(() => selected);
            MessageKind = messageKind;
        }
        
        public VNode Render()
        {
            return Row(Styles.ItemsBaseline & Styles.GapX2,
                IsSelected.Render(),
                Text(MessageKind.ToString()));
        }
    }
}
