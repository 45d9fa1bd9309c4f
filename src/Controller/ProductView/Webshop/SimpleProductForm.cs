/*
 * Edit form for a simple product, structured like the simple code product form. The constructor
 * creates price and characteristics sub-forms from the entry and registers them. Rendering shows
 * the website product identity field first. GetCurrentProduct builds a new SimpleProductInfo from
 * the common info, characteristics, identity and new price.
 */
using ACL.ES;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Webshop;
using MainApp.Billing.Controller;
using WebshopTranslation = BC.Webshop.Translation;

namespace MainApp.Controller.ProductView.Webshop;

internal class SimpleProductForm : ConfiguredLanguagesProductForm<SimpleProductInfo>
{
    protected override string TypeTranslation => WebshopTranslation.SimpleProduct;

    private readonly BaseProductController.PriceForm Price;
    private readonly BaseProductController.ProductCharacteristicsInfoForm ProductCharacteristics;

    /// <summary>
    /// Creation path: chains with a default product ID and an empty SimpleProductInfo.
    /// </summary>
    public SimpleProductForm(AggregateID<ProductCatalog> productCatalogID) 
        : this(default, productCatalogID, new SimpleProductInfo()) { }

    public SimpleProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID,
                             SimpleProductInfo entry) : base(productID, productCatalogID, entry)
    {
        // Sub-forms are built from Entry after base(...) has run, then registered together.
        Price = new(Entry.Price);
        ProductCharacteristics = new(Entry.CharacteristicsInfo, Language);
        RegisterForms(Price, ProductCharacteristics);
    }

    protected override VNode RenderSpecificFields()
        => DOM.Div(ProductIdentity.Render(WebshopTranslation.WebsiteProductIdentity), Price.Render(),
                       ProductCharacteristics.Render());

    protected override SimpleProductInfo GetCurrentProduct()
        => new(GetProductInfo(), ProductCharacteristics.GetInfo(), ProductIdentity.Value, Price.GetNewPrice());   
}
