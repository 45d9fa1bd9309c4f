/*
 * Edits a tandem ticket blueprint for a special event's product. The form holds the product and a
 * chosen altitude, offers the product's altitudes in a dropdown, and builds a
 * TandemTicketOrderItem at that altitude's current price. It is created either from a product ID
 * and product info, starting at the first altitude, or from an existing blueprint, whose product
 * it looks up and whose altitude it restores.
 */
namespace MainApp.Webshop.Controller.Backend;

// The tandem part of the special event's product forms:
// the tandem product's altitude is picked; the blueprint is a tandem ticket at that altitude's price.
public partial class SpecialEventController
{
	protected partial class SpecialEventForm
	{
		private partial class WebshopEventProductForm
		{
			private partial class TandemOrderItemBlueprintForm
			{
				private readonly ES.AggregateID<BC.Billing.ProductCatalog.Product> ProductID;
				private readonly BC.Products.JumpProductInfo Product;
				private readonly ACL.MUI.Form.EditField<BC.Products.AltitudePrice> Altitude;

				public TandemOrderItemBlueprintForm(ES.AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Products.JumpProductInfo product)
				{
					this.ProductID = productID;
					this.Product = product;
					// Starts at the product's first altitude, so the product needs at least one
					// altitude.
					this.Altitude = new(() => this.Product.Altitudes[0]);
				}

				public TandemOrderItemBlueprintForm(BC.OrderItems.TandemTicketOrderItem blueprint)
				{
					this.ProductID = blueprint.ProductID;
					// Throws unless the catalog holds this product as a JumpProductInfo.
					this.Product = ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[this.ProductID]?.Product as BC.Products.JumpProductInfo
						?? throw new Exception("product is not a tandem product");
					// Falls back to the first altitude when the blueprint's altitude is no longer
					// offered.
					this.Altitude = new(() => this.Product.Altitudes.FirstOrDefault(a => a.Altitude == blueprint.TandemInfo.Altitude, this.Product.Altitudes[0]));
				}

				public override ACL.UI.React.VNode Render()
					=> ACL.MUI.Components.DropdownPickerComponent<BC.Products.AltitudePrice>.Use(this.Altitude.Value.Altitude.ToString(), this.Product.Altitudes,
						a => ACL.MUI.DOM.Text(a.Altitude.ToString()), a => this.Altitude.Value = a);

				/// <summary>
				/// The price is the chosen altitude's current price; the camera package and the
				/// code take their defaults.
				/// </summary>
				public override BC.OrderItems.TandemTicketOrderItem GetBlueprint()
					=> new BC.OrderItems.TandemTicketOrderItem(
						default,
						this.Product.ProductInfo.Title,
						this.ProductID,
						new BC.Billing.Order.ValueInfo(this.Altitude.Value.Price.GetCurrentPrice()),
						BC.Billing.Order.CodeInfo.Default,
						default,
						default,
						this.Product.DepositAmount,
						new BC.OrderItems.TandemInfo(BC.OrderItems.CameraPackageInfo.Default, this.Altitude.Value.Altitude, this.Product.TandemLevel),
						default,
						default);
			}
		}
	}
}
