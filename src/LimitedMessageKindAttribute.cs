using System;
using BC.Message.Template;

namespace MainApp;

/// <summary>
/// Enables the assignment of messageKind restrictions to properties by using this attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
internal class LimitedMessageKindAttribute : Attribute
{
	/// <summary>
	/// With no arguments MessageKinds is an empty array; an explicit null stays null.
	/// </summary>
	public LimitedMessageKindAttribute(params MessageKind[] messageKinds)
		=> MessageKinds = messageKinds;

	public MessageKind[] MessageKinds { get; }
}
