using ACL.Sys;
using BC.Config;

namespace BC.Webshop.Config
{
	/// <summary>The comments on orders: whether they may go to the customer, under which title, in which colours.</summary>
	public record CommentConfig(bool AllowedSendingNotesToCustomer, LocalizableString Title, string PrivateCommentColor, string CustomerCommentColor) : IConfigInfo
	{
		public static CommentConfig Default { get; } = new(false, LocalizableString.T("Note on your order", "Hinweis zu Ihrer Bestellung"), "#fff3c4", "#d4f5dd");
	}
}
