using BC.Products;

namespace MainApp.Webshop.Controller.CustomFrontends.Sysavia;

/// <summary>The Sysavia tandem, voucher and money-voucher shop: the booking that <see cref="SpacelandBooking"/> (its former name) implements.</summary>
class SysaviaBooking(VoucherType ticketType, BaseBooking.ShopType shopType) : SpacelandBooking(ticketType, shopType);
