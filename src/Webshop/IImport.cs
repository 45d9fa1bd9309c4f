namespace MainApp.Webshop;

/// <summary>What an import of an outside shop's order item knows beyond the item itself (marker of the WooCommerce import infos).</summary>
internal interface IImport;
