/*
 * Keeps the person chosen in a searchable dropdown over PersonProjection. The selection callback
 * stores the entry in Person, the display callback shows its NickLastNameOrganization text or
 * nothing, and result rows come from ManifestController.RenderPerson.
 */
using ACL.ES;
using BC.Manifest.Person;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Styles;
using ManifestView = MainApp.Manifest.Controller.Backend.ManifestView;
using static ACL.MUI.DOM;
using MainApp.Components;
using ACL.MUI.Components;
using ACL.UI.React;

namespace MainApp.Manifest.Export;

internal class PersonFilter
{
    /// <summary>
    /// Stays null until a selection is made.
    /// </summary>
    public PersonProjection.PersonEntry? Person { get; private set; }

    public VNode Render()
    {
        return Div(
            DropdownSearchComponent<PersonProjection.PersonEntry?>.Use(
                BC.Tr.SelectPerson,
                Projection<PersonProjection>.Instance,
                e => Person = e,
                () => Person is null ? null : Text(Person.NickLastNameOrganization),
                e => Div(
                    DropdownSearchResult,
                    ManifestView.ManifestController.RenderPerson(e))));
    }
}
