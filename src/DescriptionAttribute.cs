/*
 * Property attribute holding an English and a German description. For Source or Condition usage it
 * appends a usage hint with a sample markup snippet that names the property.
 */
using System;
using ACL.Sys;

namespace MainApp;

[AttributeUsage(AttributeTargets.Property)]
internal class DescriptionAttribute : Attribute
{
	internal enum UsageType
	{
		Source,
		Condition
	}

	public InternationalString Description { get; }

	public bool IsSourceBinding { get; }

	public DescriptionAttribute(string en, string de)
	{
		Description = InternationalString.T(en, de);
	}

	public DescriptionAttribute(string en, string de, string propName, UsageType type)
	{
		// Any other enum value falls back to the plain translated text.
		switch (type)
		{
			case UsageType.Source:
				Description = InternationalString.T($"{en} - should only be used as source. <div src=\"{propName}\">...</div>",
					$"{de} - sollte nur als Quelle verwendet werden. <div source=\"{propName}\">...</div>");
				break;
			case UsageType.Condition:
				Description = InternationalString.T($"\"True\" {en} \"False\" - should only be used as a condition. <div if=\"{propName}\">...</div>",
					$"\"Wahr\" {de} \"Falsch\" - sollte nur als Bedingung verwendet werden. <div if=\"{propName}\">...</div>");
				break;
			default:
				Description = InternationalString.T(en, de);
				break;
		}

		// Only Source usage marks a source binding; Condition usage and the two-argument
		// constructor leave it false.
		IsSourceBinding = type == UsageType.Source;
	}
}
