/*
 * Builds the backend screen for listing and editing webshop clients by handing a generic edit-list
 * component a set of callbacks. The constructor builds these callbacks once into Args, and Render
 * passes Args to the component on each call. Counts and rows come from the shared client
 * projection when the component asks for them. The nested form binds edit fields to one client
 * entry, and Apply turns its edits into an open or change command batched with an enable or
 * disable command.
 */
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop.Client;
using static BC.Webshop.Client.ClientProjection;
using BC.Webshop.Client.Command;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.Backend
{
    class ClientController
    {
        readonly EditListComponent<ClientEntry, UIClient, AggregateID<Client>>.Args Args;

        public VNode Render() => EditListComponent<ClientEntry, UIClient, AggregateID<Client>>.Use(Args);

        public ClientController()
        {
            // The projection instance is looked up inside each lambda, so every call sees its
            // current state rather than a snapshot from construction.
            Func<int> count = () => Projection<ClientProjection>.Instance.Count;

            Func<IEnumerable<ClientEntry>> records = () => Projection<ClientProjection>.Instance.AllClients;

            Func<EditListComponent<ClientEntry, UIClient, AggregateID<Client>>.RenderArgs, VNode> renderForm = (args => args.Form?.Render());

            // Search terms are the values of every localized entry of both name and description,
            // so a match in any language finds the client.
            Func<ClientEntry, string[]> search = c => c.ClientInfo.Name.Concat(c.ClientInfo.Description).Select(l => l.Value).ToArray();

            Func<UIClient, ICommand> createApply = form => form.Apply();

            EditListComponent<ClientEntry, UIClient, AggregateID<Client>>.DisableParams disableParams = new(form => !form.Entry.IsEnabled, form => new DisableClient(form.ClientID), form => new EnableClient(form.ClientID));

            // A null entry counts as not closed; closing passes the user's reason into
            // CloseClient.
            EditListComponent<ClientEntry, UIClient, AggregateID<Client>>.DeleteParams deleteParams = new(client => client?.IsClosed ?? false, (c, reason) => new CloseClient(c.ClientID, reason), form => new ReopenClient(form.Entry.ClientID));

            EditListComponent<ClientEntry, UIClient, AggregateID<Client>>.CreateParams createParams = new(() => new UIClient(), false);

            Func<ClientEntry, UIClient> editForm = c => new UIClient(c);

            Args = new(count, records, renderForm, search, createApply, disableParams, deleteParams, createParams, editForm, [
                new TableComponent<ClientEntry>.TextColumn(T.Title, c => c.ClientInfo.Name.ToString(), 30),
                new TableComponent<ClientEntry>.CheckboxColumn(T.Enabled, c => c.IsEnabled, 10)
            ])
            {
                IsClosable = true
            };
        }

        class UIClient : Form<ClientEntry>
        {
            public AggregateID<Client> ClientID => Entry.ClientID;

            /// <summary>
            /// The entry gets a default client ID, which Apply uses to tell a new client from an
            /// existing one.
            /// </summary>
            public UIClient() : this(new(default, default!)) { }

            private readonly LanguagePicker Language = new(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
            public EditField<Languages> EditLanguage { get; }
            public LocalizableStringEditField Name { get; }
            public LocalizableStringEditField Description { get; }
            public BoolEditField IsEnabled { get; }

            public UIClient(ClientEntry item) : base(item, false, false)
            {
                EditLanguage = new(() => Languages.de);

                Name = new(() => Entry.ClientInfo.Name, Language);
                Description = new LocalizableStringEditField(() => Entry.ClientInfo.Description, Language);

                IsEnabled = new(() => Entry.IsEnabled);
            }

            public VNode Render()
            => DOM.Div(BasicStyles.Section,
                DOM.LanguageSelection(EditLanguage),
                Name.Render(T.Name),
                Description.RenderTextArea(T.Description),
                IsEnabled.Render(T.Enabled));

            public ICommand Apply()
            {
                // Apply throws when validation errors remain, joining all error texts into one
                // message.
                if (NumberOfErrors > 0) throw new Exception(string.Join(", ", Errors));

                var clientID = ClientID;

                // With no edits, Apply returns null instead of a command.
                if (NumberOfChanges > 0)
                {
                    var info = new ClientInfo(Name.Value, Description.Value);

                    // For a new client the ID is created inline, so DisableClient targets that
                    // same ID; if enabled, the second command is null. An existing client always
                    // gets EnableClient or DisableClient matching the checkbox.
                    if (clientID == default!) return new BatchCommand(new OpenClient(clientID = AggregateID<Client>.Create(), info), IsEnabled.Value ? null : new DisableClient(clientID));
                    else return new BatchCommand(new ChangeClient(clientID, info), IsEnabled.Value ? new EnableClient(clientID) : new DisableClient(clientID));
                }
                else return null!;
            }
        }
    }
}
