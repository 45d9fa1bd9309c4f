/*
 * Renders one text node holding the controller's name; the session argument is ignored.
 */
namespace MainApp.Webshop.Controller {
	internal class BookingPlacementController {
		public BookingPlacementController(Session session) {
		}

		public ACL.UI.React.VNode? Render() => ACL.MUI.DOM.Text("BookingPlacementController");
	}
}
