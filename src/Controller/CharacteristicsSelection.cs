/*
 * Builds a form that lists a product's characteristics, each with a dropdown of surcharges, and
 * turns the user's picks back into a CharacteristicsInfo. The outer form holds one
 * CharacteristicForm per characteristic. Rows come either straight from catalog characteristics,
 * where a pick is required, or from an earlier selection, whose characteristic is looked up again
 * in the current catalog entry for the product. Render draws the rows in order, and GetInfo
 * gathers from each row its new pick or, failing that, its earlier selection.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;

namespace MainApp.Controller
{
    internal class CharacteristicsSelection : Form
    {
        private readonly FormList<CharacteristicForm> Characteristics;

        public CharacteristicsSelection(ProductCharacteristicsInfo characteristicsInfo) : base(false)
        {
            // Rows created from catalog characteristics use the constructor that makes a surcharge
            // pick mandatory.
            Characteristics = new(() => characteristicsInfo.Characteristics?.Select(c => new CharacteristicForm(c)));

            RegisterForms(Characteristics);
        }

        public CharacteristicsSelection(AggregateID<Product> productID, CharacteristicsInfo characteristicsInfo) : base(false)
        {
            // Rows rebuilt from a saved selection keep it as their fallback value and do not force
            // a new pick.
            Characteristics = new(() => characteristicsInfo.Characteristics?.Select(c => new CharacteristicForm(productID, c)));

            RegisterForms(Characteristics);
        }

        public VNode Render() => DOM.Col(Characteristics.Select(c => c.Render()));

        public CharacteristicsInfo GetInfo()
        {
            Characteristic[]? characteristics = Characteristics.Select(c => c.GetInfo()).WhereNotNull().ToArray();

            // If no row yields a value, the result carries a null array rather than an empty one;
            // the cast selects the array constructor for that null. Example: two rows with no pick
            // and no earlier selection give length 0, so the result holds null.
            return characteristics.Length == 0 ? new((Characteristic[]?)null) : new CharacteristicsInfo(characteristics);
        }

        internal class CharacteristicForm : Form
        {
            /// <summary>
            /// Null when the product is missing from the catalog, is not an
            /// ICharacteristicsProduct, or no longer has a characteristic with this ID.
            /// </summary>
            private readonly ProductCharacteristic? Characteristic;
            /// <summary>
            /// Set only when the row is rebuilt from a saved selection; it is returned by GetInfo
            /// until the user picks something new.
            /// </summary>
            private readonly Characteristic? OriginalSelection;
            private readonly EditField<ProductCharacteristicSurcharge?> SelectedSurcharge;

            public CharacteristicForm(ProductCharacteristic characteristic) : this(true)
            {
                Characteristic = characteristic;
            }

            public CharacteristicForm(AggregateID<Product> productID, Characteristic characteristic) : this(false)
            {
                Characteristic = GetProductCharacteristic(productID, characteristic.ID);
                OriginalSelection= characteristic;
            }

            public CharacteristicForm(AggregateID<Product> productID, Guid characteristicID) : this(false)
            {
                Characteristic = GetProductCharacteristic(productID, characteristicID);
            }

            private CharacteristicForm(bool forceSelection) : base(false)
            {
                // The validator reads Characteristic when it runs, not now, because the public
                // constructors assign Characteristic only after this chained constructor finishes.
                // When a pick is forced, a null value yields an error naming the characteristic,
                // or a generic label if the title is missing.
                SelectedSurcharge = new(() => null, null, forceSelection ? surcharge => surcharge == null ? new(true, T.Select2(Characteristic?.Title.ToString() ?? Tr.Characteristic)) : ErroneousState.False : null);
            }

            private ProductCharacteristic? GetProductCharacteristic(AggregateID<Product> productID, Guid characteristicID)
            {
                // Takes the first catalog characteristic whose ID matches; any lookup miss gives
                // null instead of throwing.
                return Projections.ProductCatalog[productID]?.Product is ICharacteristicsProduct characteristicsProduct ? characteristicsProduct.CharacteristicsInfo.Characteristics?.FirstOrDefault(c => c.ID == characteristicID) : null;
            }

            public VNode Render()
            {
                // Falls back to the saved title so a row whose characteristic has left the catalog
                // still shows a label.
                string? characteristicTitle = Characteristic != null ? Characteristic.Title : OriginalSelection?.Title;

                // The label is the current pick's title, else the saved surcharge title, else a
                // select prompt. An unresolved characteristic offers an empty option list, and
                // choosing an option writes it to SelectedSurcharge.
                VNode[] nodes = [
                    DOM.Text(characteristicTitle),
                    DropdownPickerComponent<ProductCharacteristicSurcharge>.Use(SelectedSurcharge.Value == null ? OriginalSelection?.SurchargeTitle ?? T.Select2(characteristicTitle).ToString() : SelectedSurcharge.Value.Title,Characteristic?.Surcharges ?? [],c => DOM.Text(c.Title),c => SelectedSurcharge.Value = c)
                ];

                return DOM.Row(Styles.ItemsBaseline & Styles.GapX4, nodes);
            }

            public Characteristic? GetInfo()
            {
                if (SelectedSurcharge.Value != null)
                {
                    // Options come only from Characteristic.Surcharges, so a pick cannot exist
                    // without a resolved characteristic.
                    if (Characteristic == null)
                        throw new Exception("Characteristic should never be null if SelectedSurcharge is not null");

                    // The price is read with GetCurrentPrice when GetInfo runs, not when the
                    // option was picked.
                    return new(Characteristic.ID, Characteristic.Title, SelectedSurcharge.Value.Title, SelectedSurcharge.Value.Surcharge.GetCurrentPrice());
                }

                // With no new pick, this is the saved selection, or null for a fresh catalog row.
                return OriginalSelection;
            }
        }
    }
}
