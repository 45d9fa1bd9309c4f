/*
 * Builds a two-panel screen for merging one person into another. Each panel is a searchable, paged
 * list of person cards where a click selects or deselects a person. Each panel hides the person
 * chosen in the other panel, so the same person cannot be on both sides. The merge button is
 * enabled only once both sides have a selection. It sends MergePerson with the target's ID first
 * and the merged person's ID second, then clears both selections.
 */
using ACL.ES;
using ACL.MQ;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.Person;
using BC.Person.Command;
using static ACL.MUI.DOM;
using static ACL.NUI.Styles;
using ACL.MUI;
using BC;

namespace MainApp.Manifest.Controller.Backend;

class PersonMergeController
{
    PersonSelection PersonToMerge;
    PersonSelection MergeTarget;

    public PersonMergeController()
    {
        PersonToMerge = new();
        MergeTarget = new();
        // The panels are linked both ways so that each one can leave out the other's current pick
        // when it lists candidates.
        PersonToMerge.SetOtherValue(MergeTarget);
        MergeTarget.SetOtherValue(PersonToMerge);
    }

    public VNode Render()
    {
        return Row(ItemsCenter & PT4 & PL4 & H5 & Grow & MY2,
                PersonToMerge.Render(InternationalString.T("Merge this Person", "Diese Person in")!),
                IconButton("fas fa-exchange-alt", SwapPersons),
                MergeTarget.Render(InternationalString.T("into this person", "diese Person fusionieren")!),
                Button(InternationalString.T("Merge", "Fusionieren")!, ButtonType.Contained,
                    () => new CommandAction(new MergePerson(MergeTarget.Person!.PersonID, PersonToMerge.Person!.PersonID), null, Reset),
                    MergeTarget.Person is not null && PersonToMerge.Person is not null)
            ).WithCustomStyle($$"""max-height: 40rem""");
    }

    void Reset()
    {
        PersonToMerge.Reset();
        MergeTarget.Reset();
    }

    /// <summary>
    /// Swapping the panel objects moves each selection and search to the other side. The OtherValue
    /// links stay correct because each panel still points at the other.
    /// </summary>
    void SwapPersons()
    {
        (PersonToMerge, MergeTarget) = (MergeTarget, PersonToMerge);
    }

    class PersonSelection
    {
        /// <summary>
        /// This is the page size for Show more and Show less: the list starts at 10 cards and grows
        /// or shrinks by 10.
        /// </summary>
        const int Step = 10;
        int DisplayedAmount = Step;
        public PersonProjection.PersonEntry? Person { get; private set; }
        SearchQuery Query = SearchQuery.Empty;
        public PersonSelection? OtherValue;
        public void SetOtherValue(PersonSelection ps) => OtherValue = ps;

        public VNode Render(string headLine)
        {
            // Filters by the current search query and drops the person selected in the other
            // panel. The Take below limits the cards shown to DisplayedAmount.
            var persons = Projection<PersonProjection>.Instance.Where(p => p.Matches(Query)).Except(OtherValue?.Person.Yield() ?? []).ToArray(DisplayedAmount, out var hasNext);
            return ScrollContainer(
                Row(ItemsBaseline & PX2 & GapX2 & MB2,
                    Text(headLine, TextLg & FontBold),
                    SearchInput(Web.Search!, Query.Query, s => Query = s)
                ),
                Col(
                    P2 & GapY2 & BgSlate100,
                    Fragment(persons.Take(DisplayedAmount).Select(RenderPersonCard))
                ),
                Row(
                    ItemsBaseline,
                    DisplayedAmount <= Step ? null : Button(Tr.ShowLess!, ButtonType.Outlined, () => DisplayedAmount = Math.Max(DisplayedAmount - Step, Step), true),
                    hasNext ? Button(Tr.ShowMore!, ButtonType.Outlined, () => DisplayedAmount += Step, true) : null
                )
            ).AndStyle(BasicStyles.CardChild & P2 & MY2 & MX2 & HFull & WFit);
        }

        VNode RenderPersonCard(PersonProjection.PersonEntry person)
        {
            // The selected card gets a blue border. Clicking it again sets Person back to null, so
            // the click toggles the selection.
            var style = (Person == person ? BorderBlue300 : null);
            var divStyle = BasicStyles.SelectableCardChild & M0 & P1 & WFull & Shadow & style;
            return Col(divStyle, () => Person = Person == person ? null : person,
                Row(GapX2, Text(person.Info.FirstName),
                    Text(person.Info.LastName),
                    person.Info.DateOfBirth == default
                        ? null
                        : Text(person.Info.DateOfBirth.ToShortDateString(), MLAuto)),
                Row(GapX2, Text(person.EmailAddress), Text(person.PhoneNumber, MLAuto))
            );
        }

        public void Reset() => Person = null;
    }


}
