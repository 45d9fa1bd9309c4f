/*
 * Edit form for a simple code product, built on the shared configured-languages product form. The
 * constructor builds price and characteristics sub-forms from the entry and registers them.
 * Rendering puts the website product identity field ahead of them. GetCurrentProduct assembles a
 * new SimpleCodeProductInfo from the common product info, the characteristics, the identity value
 * and the new price.
 */
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Webshop;
using MainApp.Billing.Controller;
using WebshopTranslation = BC.Webshop.Translation;

namespace MainApp.Controller.ProductView.Webshop;

internal class SimpleCodeProductForm : ConfiguredLanguagesProductForm<SimpleCodeProductInfo>
{
    protected override string TypeTranslation => WebshopTranslation.SimpleCodeProduct;

    private readonly BaseProductController.PriceForm Price;
    private readonly BaseProductController.ProductCharacteristicsInfoForm ProductCharacteristics;

    /// <summary>
    /// Creation path: chains with a default product ID and a fresh, empty SimpleCodeProductInfo.
    /// </summary>
    public SimpleCodeProductForm(AggregateID<ProductCatalog> productCatalogID) 
        : this(default, productCatalogID, new SimpleCodeProductInfo()) { }

    public SimpleCodeProductForm(AggregateID<Product> productID, 
        AggregateID<ProductCatalog> productCatalogID, SimpleCodeProductInfo entry) 
        : base(productID, productCatalogID, entry)
    {
        // Reads Entry, which is available here because the base constructor has already run.
        Price = new(Entry.Price);
        ProductCharacteristics = new(Entry.CharacteristicsInfo, Language);
        RegisterForms(Price,ProductCharacteristics);
    }

    protected override VNode RenderSpecificFields() 
        => DOM.Div(ProductIdentity.Render(WebshopTranslation.WebsiteProductIdentity), Price.Render(),
                       ProductCharacteristics.Render());

    protected override SimpleCodeProductInfo GetCurrentProduct() 
        => new(GetProductInfo(), ProductCharacteristics.GetInfo(), ProductIdentity.Value, Price.GetNewPrice());
   
}
