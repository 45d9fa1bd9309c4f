/*
 * Builds the webshop's backend editor for special events, in which each event product is edited
 * through a webshop-specific product form. Every product form gets a callback listing selectable
 * products: the webshop event config's allowed products or, when that list is empty, catalog
 * products valid today filtered by event type. Order-item blueprint forms are created either from
 * an existing order item (editing) or from a chosen catalog product ID (adding), picked by
 * matching on the runtime type. Each blueprint form keeps the product ID and its catalog product,
 * and GetBlueprint turns its state into a new order item with quantity 1.
 */
namespace MainApp.Webshop.Controller.Backend;

public partial class SpecialEventController : BaseSpecialEventController
{
	/// <summary>
	/// Factory hook the base controller calls to get the form for an entry; it returns the webshop
	/// variant, so the overrides below take effect.
	/// </summary>
	protected override SpecialEventForm GetSpecialEventForm(BC.SpecialEvent.SpecialEventEntry entry)
		=> new SpecialEventForm(entry);

	protected partial class SpecialEventForm(BC.SpecialEvent.SpecialEventEntry entry) : BaseSpecialEventForm(entry)
	{
		/// <summary>
		/// Read from the config projection on every access, so a config change shows up without
		/// rebuilding the form.
		/// </summary>
		protected override IEnumerable<ACL.Sys.Languages> Languages => ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages;

		/// <summary>
		/// Used when adding an event product. The products callback is a lambda, so EventType.Value
		/// is read each time the list is requested rather than once at construction; changing the
		/// event type afterwards changes the offered products.
		/// </summary>
		protected override EventProductForm GetEmptyForm()
		{
			return new WebshopEventProductForm(new BC.SpecialEvent.EventProduct(null, default, 1, null, null, false), Language, () => this.GetProducts(EventType.Value));
		}
		/// <summary>
		/// Same as GetEmptyForm but wraps an existing event product, with the same deferred product
		/// lookup.
		/// </summary>
		protected override EventProductForm GetFromEventProduct(BC.SpecialEvent.EventProduct eventProduct)
		{
			return new WebshopEventProductForm(eventProduct, Language, () => this.GetProducts(EventType.Value));
		}
		/// <summary>
		/// Returns the product IDs a user may pick for the given event type.
		/// </summary>
		private IEnumerable<ES.AggregateID<BC.Billing.ProductCatalog.Product>> GetProducts(BC.SpecialEvent.EventType eventType)
		{
			var products = ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.EventConfig.AllowedProducts;
			// A non-empty allowed list wins outright and the event type is ignored; only an empty
			// array falls through to catalog filtering.
			if (products.Length > 0) return products;

			// Only products valid on today's date are considered.
			var articles = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance.GetAllValidProducts(ACL.Sys.Time.Today);
			// Jump accepts only JumpProductInfo; Tandem accepts the four sport, specialty, AFF and
			// tandem-instructor product classes. Any other event type throws, but only when the
			// allowed list is empty, because the early return skips this switch.
			Type[] productTypes = eventType switch
			{
				BC.SpecialEvent.EventType.Jump => [typeof(BC.Products.JumpProductInfo)],
				BC.SpecialEvent.EventType.Tandem => [typeof(BC.Products.SportJumpProduct), typeof(BC.Products.SpecialtyJumpProduct), typeof(BC.Products.AffJumpProduct), typeof(BC.Products.TandemInstructorTrainingJumpProduct)],
				_ => throw new NotImplementedException("product event type is not implemented yet"),
			};

			// Compares exact runtime types with Contains, so a subclass of a listed type is not
			// matched. The query is lazy, so the projection is enumerated by whoever consumes the
			// result.
			return articles.Where(p => productTypes.Contains(p.Product.GetType())).Select(p => p.ProductID);
		}

		private partial class WebshopEventProductForm(BC.SpecialEvent.EventProduct entry, ACL.MUI.Form.LanguagePicker language, Func<IEnumerable<ACL.ES.AggregateID<BC.Billing.ProductCatalog.Product>>> getProducts) : EventProductForm(entry, language, getProducts)
		{
			/// <summary>
			/// Arms are tried top to bottom, so the BaseSimpleOrderItem arm only receives simple
			/// items not matched above. An unlisted type throws NotImplementedException carrying
			/// its full type name.
			/// </summary>
			protected override OrderItemBlueprintForm GetFromBlueprint(BC.Billing.Order.OrderItem blueprint)
			{
				return blueprint switch
				{
					BC.OrderItems.TandemTicketOrderItem tandemTicket => new TandemOrderItemBlueprintForm(tandemTicket),
					BC.OrderItems.SportJumpOrderItem sportJump => new SportJumpOrderItemBlueprintForm(sportJump),
					BC.OrderItems.SpecialJumpOrderItem specialtyJump => new SpecialtyJumpOrderItemBlueprintForm(specialtyJump),
					BC.OrderItems.AffJumpOrderItem affJump => new AffJumpOrderItemBlueprintForm(affJump),
					BC.OrderItems.TandemInstructorTrainingOrderItem tandemInstructorTraining => new TandemInstructorTrainingJumpOrderItemBlueprintForm(tandemInstructorTraining),
					BC.OrderItems.BaseSimpleOrderItem noLocation => new BaseSimpleOrderItemBlueprintForm(noLocation),
					_ => throw new NotImplementedException(blueprint.GetType().FullName! + " blueprint form from blueprint")
				};
			}

			/// <summary>
			/// If the ID is not in the catalog, product?.Product is null, no type pattern matches
			/// null, and the discard arm throws with no type name in the message.
			/// </summary>
			protected override OrderItemBlueprintForm GetFromProduct(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID)
			{
				var product = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[productID];
				return product?.Product switch
				{
					BC.Products.JumpProductInfo tandemJump => new TandemOrderItemBlueprintForm(productID, tandemJump),
					BC.Products.SportJumpProduct sportJump => new SportJumpOrderItemBlueprintForm(productID, sportJump),
					BC.Products.SpecialtyJumpProduct specialtyJump => new SpecialtyJumpOrderItemBlueprintForm(productID, specialtyJump),
					BC.Products.AffJumpProduct affJump => new AffJumpOrderItemBlueprintForm(productID, affJump),
					BC.Products.TandemInstructorTrainingJumpProduct tandemInstructorJump => new TandemInstructorTrainingJumpOrderItemBlueprintForm(productID, tandemInstructorJump),
					BC.Products.BaseSimpleProductInfo noLocation => new BaseSimpleOrderItemBlueprintForm(productID, noLocation),
					_ => throw new NotImplementedException(product?.Product.GetType().FullName! + " blueprint form from product"),
				};
			}

			private partial class TandemOrderItemBlueprintForm : OrderItemBlueprintForm
			{
			}

			/// <summary>
			/// Editor for a sport jump order item: the product plus two edit fields holding the
			/// chosen altitude price and premium price.
			/// </summary>
			private class SportJumpOrderItemBlueprintForm : OrderItemBlueprintForm
			{
				private readonly ES.AggregateID<BC.Billing.ProductCatalog.Product> ProductID;
				private readonly BC.Products.SportJumpProduct Product;
				/// <summary>
				/// The initial value is supplied as a lambda, evaluated by EditField when it needs
				/// the value.
				/// </summary>
				private readonly ACL.MUI.Form.EditField<BC.Products.AltitudePrice> Altitude;
				private readonly ACL.MUI.Form.EditField<BC.Products.PremiumPrice> Premium;
				/// <summary>
				/// Used when adding from a product. It defaults to the first altitude and premium
				/// price; an empty price list makes the index throw once the initial value is read.
				/// </summary>
				public SportJumpOrderItemBlueprintForm(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Products.SportJumpProduct product)
				{
					this.ProductID = productID;
					this.Product = product;

					this.Altitude = new(
						() => this.Product.AltitudePrices[0]
						);
					this.Premium = new(
						() => this.Product.PremiumPrices[0]
						);
				}
				/// <summary>
				/// Used when editing. The product is reloaded from the catalog by the blueprint's
				/// ID, and the saved choice is reselected by value. For example, a saved altitude
				/// no longer offered falls back to AltitudePrices[0].
				/// </summary>
				public SportJumpOrderItemBlueprintForm(BC.OrderItems.SportJumpOrderItem blueprint)
				{
					this.ProductID = blueprint.ProductID;
					this.Product = GetProduct(this.ProductID);
					this.Altitude = new(
						() => this.Product.AltitudePrices.FirstOrDefault(a => a.Altitude == blueprint.Altitude, this.Product.AltitudePrices[0])
						);
					this.Premium = new(
						() => this.Product.PremiumPrices.FirstOrDefault(a => a.Premium == blueprint.Premium, this.Product.PremiumPrices[0])
						);
				}

				/// <summary>
				/// Throws if the ID is missing from the catalog or points to a product of another
				/// class.
				/// </summary>
				private BC.Products.SportJumpProduct GetProduct(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID)
				{
					var product = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[productID];
					return (product?.Product as BC.Products.SportJumpProduct) ?? throw new Exception("product is not a SportProduct");
				}
				/// <summary>
				/// Reuses the checkout's ticket-options block, so the backend shows the same
				/// altitude and premium pickers as checkout.
				/// </summary>
				public override ACL.UI.React.VNode Render()
				{
					return ACL.MUI.DOM.Div(Manifest.Controller.Backend.CheckoutController.BlockTicketOptions.Render(this.Product, this.Altitude, this.Premium));
				}

				/// <summary>
				/// Arguments are evaluated left to right, so the out variable quantity is set by
				/// PriceHelper.GetValue, called with a count of 1 and the selected prices, before
				/// it is passed as the next argument. The stored altitude and premium are taken
				/// from the same selected values.
				/// </summary>
				public override BC.OrderItems.SportJumpOrderItem GetBlueprint()
				{
					return new BC.OrderItems.SportJumpOrderItem(
						default,
						this.Product.ProductInfo.Title,
						this.ProductID,
						Manifest.PriceHelper.GetValue(1, this.Altitude.Value, this.Premium.Value, null, out BC.Billing.Order.IntegerQuantityInfo quantity),
						quantity,
						this.Altitude.Value.Altitude,
						this.Premium.Value.Premium,
						default,
						1
						);
				}
			}
			/// <summary>
			/// Same structure as the sport jump form, for specialty jump products.
			/// </summary>
			private class SpecialtyJumpOrderItemBlueprintForm : OrderItemBlueprintForm
			{
				private readonly ES.AggregateID<BC.Billing.ProductCatalog.Product> ProductID;
				private readonly BC.Products.SpecialtyJumpProduct Product;
				private readonly ACL.MUI.Form.EditField<BC.Products.AltitudePrice> Altitude;
				private readonly ACL.MUI.Form.EditField<BC.Products.PremiumPrice> Premium;
				public SpecialtyJumpOrderItemBlueprintForm(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Products.SpecialtyJumpProduct product)
				{
					this.ProductID = productID;
					this.Product = product;

					this.Altitude = new(
						() => this.Product.AltitudePrices[0]
						);
					this.Premium = new(
						() => this.Product.PremiumPrices[0]
						);
				}
				/// <summary>
				/// Editing path: restores altitude and premium by value from the blueprint, falling
				/// back to the first entry of each list.
				/// </summary>
				public SpecialtyJumpOrderItemBlueprintForm(BC.OrderItems.SpecialJumpOrderItem blueprint)
				{
					this.ProductID = blueprint.ProductID;
					this.Product = GetProduct(this.ProductID);
					this.Altitude = new(
						() => this.Product.AltitudePrices.FirstOrDefault(a => a.Altitude == blueprint.Altitude, this.Product.AltitudePrices[0])
						);
					this.Premium = new(
						() => this.Product.PremiumPrices.FirstOrDefault(a => a.Premium == blueprint.Premium, this.Product.PremiumPrices[0])
						);
				}

				private BC.Products.SpecialtyJumpProduct GetProduct(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID)
				{
					var product = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[productID];
					return (product?.Product as BC.Products.SpecialtyJumpProduct) ?? throw new Exception("product is not a SpecialtyJumpProduct");
				}
				public override ACL.UI.React.VNode Render()
				{
					return ACL.MUI.DOM.Div(Manifest.Controller.Backend.CheckoutController.BlockTicketOptions.Render(this.Product, this.Altitude, this.Premium));
				}

				/// <summary>
				/// Differs from the sport blueprint only by also passing the product's
				/// SpecialtyJump value.
				/// </summary>
				public override BC.OrderItems.SpecialJumpOrderItem GetBlueprint()
				{
					return new BC.OrderItems.SpecialJumpOrderItem(
						default,
						this.Product.ProductInfo.Title,
						this.ProductID,
						Manifest.PriceHelper.GetValue(1, this.Altitude.Value, this.Premium.Value, null, out BC.Billing.Order.IntegerQuantityInfo quantity),
						quantity,
						this.Product.SpecialtyJump,
						this.Altitude.Value.Altitude,
						this.Premium.Value.Premium,
						default,
						1
						);
				}
			}
			/// <summary>
			/// AFF editor with no edit fields; the blueprint is derived entirely from the product.
			/// </summary>
			private class AffJumpOrderItemBlueprintForm : OrderItemBlueprintForm
			{
				private readonly ES.AggregateID<BC.Billing.ProductCatalog.Product> ProductID;
				private readonly BC.Products.AffJumpProduct Product;
				public AffJumpOrderItemBlueprintForm(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Products.AffJumpProduct product)
				{
					this.ProductID = productID;
					this.Product = product;
				}
				public AffJumpOrderItemBlueprintForm(BC.OrderItems.AffJumpOrderItem blueprint)
				{
					this.ProductID = blueprint.ProductID;
					this.Product = GetProduct(this.ProductID);
				}

				/// <summary>
				/// Throws if the ID is missing from the catalog or is not an AffJumpProduct.
				/// </summary>
				private BC.Products.AffJumpProduct GetProduct(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID)
				{
					var product = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[productID];
					return (product?.Product as BC.Products.AffJumpProduct) ?? throw new Exception("product is not an AffJumpProduct");
				}
				public override ACL.UI.React.VNode Render()
				{
					return null!;
				}

				public override BC.OrderItems.AffJumpOrderItem GetBlueprint()
				{
					// GetLevels builds the training levels and their combined total from the
					// product; ApplyQuantity(1) turns that total into the item price and yields
					// the quantity argument.
					var levels = BC.OrderItems.TrainingLevelOrderItemPart.GetLevels(this.Product, default, null, null, out var total);
					return new BC.OrderItems.AffJumpOrderItem(
						default,
						this.Product.ProductInfo.Title,
						this.ProductID,
						total.ApplyQuantity(1, out var quantity),
						0,
						quantity,
						levels,
						default
						);
				}
			}
			/// <summary>
			/// Tandem instructor training editor, built like the AFF form with no edit fields.
			/// </summary>
			private class TandemInstructorTrainingJumpOrderItemBlueprintForm : OrderItemBlueprintForm
			{
				private readonly ES.AggregateID<BC.Billing.ProductCatalog.Product> ProductID;
				private readonly BC.Products.TandemInstructorTrainingJumpProduct Product;
				public TandemInstructorTrainingJumpOrderItemBlueprintForm(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Products.TandemInstructorTrainingJumpProduct product)
				{
					this.ProductID = productID;
					this.Product = product;
				}
				public TandemInstructorTrainingJumpOrderItemBlueprintForm(BC.OrderItems.TandemInstructorTrainingOrderItem blueprint)
				{
					this.ProductID = blueprint.ProductID;
					this.Product = GetProduct(this.ProductID);
				}

				private BC.Products.TandemInstructorTrainingJumpProduct GetProduct(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID)
				{
					var product = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[productID];
					return (product?.Product as BC.Products.TandemInstructorTrainingJumpProduct) ?? throw new Exception("product is not a CourseJump");
				}
				public override ACL.UI.React.VNode Render()
				{
					return null!;
				}

				public override BC.OrderItems.TandemInstructorTrainingOrderItem GetBlueprint()
				{
					// Same level and total computation as the AFF form, applied to this product
					// class.
					var levels = BC.OrderItems.TrainingLevelOrderItemPart.GetLevels(this.Product, default, null, null, out var total);
					return new BC.OrderItems.TandemInstructorTrainingOrderItem(
						default,
						this.Product.ProductInfo.Title,
						this.ProductID,
						total.ApplyQuantity(1, out var quantity),
						0,
						quantity,
						levels,
						default
						);
				}
			}

			/// <summary>
			/// Editor for simple products, which have no options; GetBlueprint chooses the order
			/// item class from the product's subtype.
			/// </summary>
			private class BaseSimpleOrderItemBlueprintForm : OrderItemBlueprintForm
			{
				private readonly ES.AggregateID<BC.Billing.ProductCatalog.Product> ProductID;
				private readonly BC.Products.BaseSimpleProductInfo Product;
				public BaseSimpleOrderItemBlueprintForm(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Products.BaseSimpleProductInfo product)
				{
					this.ProductID = productID;
					this.Product = product;
				}
				public BaseSimpleOrderItemBlueprintForm(BC.OrderItems.BaseSimpleOrderItem blueprint)
				{
					this.ProductID = blueprint.ProductID;
					this.Product = GetProduct(this.ProductID);
				}

				/// <summary>
				/// Throws if the ID is missing or the product does not derive from
				/// BaseSimpleProductInfo.
				/// </summary>
				private BC.Products.BaseSimpleProductInfo GetProduct(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID)
				{
					var product = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[productID];
					return (product?.Product as BC.Products.BaseSimpleProductInfo) ?? throw new Exception("product is not a simple product");
				}
				public override ACL.UI.React.VNode Render()
				{
					return null!;
				}

				public override BC.Billing.Order.OrderItem GetBlueprint()
				{
					// The price is the product's current price at the moment the blueprint is
					// built, with quantity 1 applied. It is computed before the switch, so it runs
					// even when the subtype is unknown.
					var price = new BC.Billing.Order.ValueInfo(this.Product.Price.GetCurrentPrice(), false).ApplyQuantity(1, out BC.Billing.Order.IntegerQuantityInfo quantity);
					// SimpleProductInfo yields a SimpleOrderItem carrying the quantity;
					// SimpleCodeProductInfo yields a SimpleCodeOrderItem with the default code and
					// no quantity argument; any other subtype throws through ThrowHelper.
					return this.Product switch
					{
						BC.Products.SimpleProductInfo => new BC.OrderItems.SimpleOrderItem(
							default,
							this.Product.ProductInfo.Title,
							this.ProductID,
							new BC.Billing.Order.CharacteristicsInfo(null),
							price,
							quantity
							),
						BC.Products.SimpleCodeProductInfo => new BC.OrderItems.SimpleCodeOrderItem(
							default,
							this.Product.ProductInfo.Title,
							this.ProductID,
							new BC.Billing.Order.CharacteristicsInfo(null),
							price,
							BC.Billing.Order.CodeInfo.Default
							),
						_ => throw ThrowHelper.UnknownSimpleProductInfo(this.Product)
					};
				}
			}
		}
	}
}
