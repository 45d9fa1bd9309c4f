using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using BC.Billing.ProductCatalog;
using BC.Person;
using BC.Products;
using BC.SpecialEvent;
using MainApp.Webshop.Controller.CustomFrontends.Sysavia;
using System.Linq;

namespace MainApp.Manifest.Controller.Backend;

/// <summary>The constructors of the checkout's ticket cart items: each keeps its product (and the person the ticket is for).</summary>
internal partial class CheckoutController
{
   // The checkout panel names its styles one after the other (Div.W100.CardChild(...)); a call of Div(...), Row(...), Col(...)
   // still finds the DOM's, as these are no methods.
   private static StyledNode Div => new(null);
   /// <summary>
   /// Row and Col start from their base style; Div starts from none.
   /// </summary>
   private static StyledNode Row => new(BasicStyles.Row);
   private static StyledNode Col => new(BasicStyles.Col);

   /// <summary>A div with the styles named so far; the last name, called, gives the node with its content.</summary>
   private sealed record StyledNode(Style? Style)
   {
      /// <summary>
      /// The first name just takes the style; later names are combined with &amp;. For example,
      /// Row.W100.PT4 gives Row &amp; W100 &amp; PT4.
      /// </summary>
      private StyledNode And(Style style) => new(Style == null ? style : Style & style);
      /// <summary>
      /// The combined style goes first in the content array, ahead of the caller's content.
      /// </summary>
      private VNode Node(Style style, object?[] content) => new("div", [And(style).Style, .. content]);

      public StyledNode W100 => And(BasicStyles.W100);
      public StyledNode H2C  => And(BasicStyles.H2C);

      public VNode CardChild(params object?[] content)          => Node(BasicStyles.CardChild, content);
      public VNode CardSubChild(params object?[] content)       => Node(BasicStyles.CardSubChild, content);
      public VNode Section(params object?[] content)            => Node(BasicStyles.Section, content);
      public VNode AlignItemsBaseline(params object?[] content) => Node(BasicStyles.AlignItemsBaseline, content);
      public VNode PT4(params object?[] content)                => Node(ACL.NUI.Styles.PT4, content);
      public VNode W1_3(params object?[] content)               => Node(ACL.NUI.Styles.W1_3, content);
      public VNode ItemsCenter(params object?[] content)        => Node(ACL.NUI.Styles.ItemsCenter, content);
   }

   private partial class SportJumpCartItem
   {
      public SportJumpCartItem(AggregateID<Person> personID, AggregateID<Product> productID, SportJumpProduct product) : base(personID, productID, product)
         => this.product = product;
   }

   private partial class ObserverCartItem
   {
      public ObserverCartItem(AggregateID<Person> personID, AggregateID<Product> productID, ObserverProduct product) : base(personID, productID, product)
      {
         this.product = product;
         // The observer's premium defaults to the first premium price. PremiumPrices needs at
         // least one entry, or First() throws when that default is read.
         Premium      = new EditField<PremiumPrice>(() => product.PremiumPrices.First());
      }
   }

   private partial class SpecialtyJumpCartItem
   {
      public SpecialtyJumpCartItem(AggregateID<Person> personID, AggregateID<Product> productID, SpecialtyJumpProduct product) : base(personID, productID, product)
         => this.product = product;
   }

   private partial class PersonalTeamTicketCartItem
   {
      public PersonalTeamTicketCartItem(AggregateID<Person> personID, AggregateID<Product> productID, PersonalTeamTicketProduct product) : base(personID, productID, product)
         => this.product = product;
   }

   private partial class AffJumpCartItem
   {
      public AffJumpCartItem(AggregateID<Person> personID, AggregateID<Product> productID, AffJumpProduct product) : base(personID, productID, product)
         => this.product = product;
   }

   private partial class TandemInstructorTrainingCartItem
   {
      public TandemInstructorTrainingCartItem(AggregateID<Person> personID, AggregateID<Product> productID, TandemInstructorTrainingJumpProduct product)
         : base(personID, productID, product)
         => this.product = product;
   }

   /// <summary>The event's own booking form (the event's products) for the selected person; the items come from its products.</summary>
   private partial class SpecialEventCartItem
   {
      /// <summary>
      /// The cart item has no product of its own (default id); its order items come from the
      /// frontend.
      /// </summary>
      public SpecialEventCartItem(AggregateID<Person> personID, AggregateID<SpecialEvent> specialEventID) : base(default)
      {
         this.personID = personID;
         // The lambda reads the field at call time, so the frontend always sees this item's
         // person. The field must be set before this line.
         Frontend      = new SysaviaSpecialEventFrontend(specialEventID, () => this.personID);
      }
   }
}
