using ACL.ES;
using ACL.MUI.Form;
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
      public SpecialEventCartItem(AggregateID<Person> personID, AggregateID<SpecialEvent> specialEventID) : base(default)
      {
         this.personID = personID;
         Frontend      = new SysaviaSpecialEventFrontend(specialEventID, () => this.personID);
      }
   }
}
