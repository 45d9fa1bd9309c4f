/*
 * Builds the tree of placeholder entries offered to email and SMS templates for one message kind.
 * GetPropertyNames starts with a hand-made Is entry. Its children cover every order-item condition
 * and every payment method except Undefined. Fixed scheduling-link, payment-link and image
 * snippets follow. Last, the local BuildProperties walks the public properties of IMessageWrapper
 * by reflection and adds each root entry to the same result list. Each Property keeps links to its
 * parent and children, so callers can tell from the parent chain whether an entry lies under an
 * array.
 */
using ACL.Sys;
using BC.Billing.Payment;
using BC.Message.Template;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MainApp;

public static class EmailSmsArgumentHelper
{
    public static IEnumerable<Property> GetPropertyNames(MessageKind messageKind)
    {
        var result = new List<Property>();

        // The Is entry is created before its children because each child takes it as parent; the
        // children are attached only after both enum lists are built.
        var isMethod = new Property("Is",
                                    ACL.Sys.InternationalString.T("Checks if the Order or the current PrintableItem has a certain item type in it or if the payment is of a certain type",
                                                                  "Überprüft, ob die Bestellung oder das aktuelle PrintableItem einen bestimmten Bestellposten beinhaltet oder ob die Zahlungsmethode einem bestimmten Wert entspricht"),
                                    null,
                                    alternateCopyText: "<div if=\"${Is()}\"></div>");

        result.Add(isMethod);

        var orderTypeChildren = Enum.GetValues<OrderItemTypeCondition>()
                                .Select(x => new Property(OrderItemTypeTranslations.T(x), null, isMethod,
                                     alternateCopyText: $"<div if=\"Is({x})\"></div>"))
                                    .ToList();

        // Payment-method children go after the order-item ones in the same list, and each label is
        // composed by PaymentTypeTranslation.
        orderTypeChildren
            .AddRange(Enum.GetValues<PaymentMethod>()
            .Except(new[] { PaymentMethod.Undefined })
            .Select(x => new Property(PaymentTypeTranslation(x), null, isMethod,
                                      alternateCopyText: $"<div if=\"Is({x})\"></div>")));

        isMethod.Children = orderTypeChildren;

        result.Add(new Property("SchedulingLink",
                                ACL.Sys.InternationalString.T("Scheduling link", "Terminänderungslink"),
                                null,
                                alternateCopyText: $"<a href=\"${{GetSchedulingLink()}}\">Link</a>"));

        result.Add(new Property("PaymentLink",
                                ACL.Sys.InternationalString.T("Payment link", "Zahlungslink"),
                                null,
                                alternateCopyText: $"<a href=\"${{GetPaymentLink()}}\">Link</a>"));

        result.Add(new Property("Image",
                        ACL.Sys.InternationalString.T("Image", "Bild"),
                        null,
                        alternateCopyText: $"<img src=\"${{GetAttachmentUrl(logo)}}\" alt=\"\"/>"));



        // The array that BuildProperties returns is ignored here because BuildProperties adds each
        // root entry to result itself.
        foreach (var info in typeof(IMessageWrapper).GetProperties())
        {
            BuildProperties(info, null);
        }

        return result;

        InternationalString PaymentTypeTranslation(PaymentMethod paymentMethod)
        {

            InternationalString method = PaymentHandlingTypeTranslations.T(paymentMethod);
            // A method translated as X becomes "X payment" in English and "Xzahlung" in German.
            return InternationalString.T($"{method} payment",$"{method}zahlung");

        }

        IEnumerable<Property> BuildProperties(PropertyInfo info, Property parent)
        {

            var limitedToAttribute = info.GetCustomAttribute<LimitedMessageKindAttribute>();
            // A property limited to other message kinds is dropped together with its whole
            // subtree; a property without the attribute is kept for every kind.
            if (limitedToAttribute != null &&
                !limitedToAttribute.MessageKinds.Contains(messageKind))
                return [];


            var descriptionAttribute = info.GetCustomAttribute<DescriptionAttribute>();

            // For an array property, the element type drives the copy text and the recursion, so a
            // T[] lists the members of T.
            var propType = info.PropertyType.GetElementType() ?? info.PropertyType;

            // A bool gets an if attribute and a source-binding description replaces it; other
            // types get no copy text. This check runs before Nullable is unwrapped.
            var copyText = propType == typeof(bool) ? "if=\"" + info.Name + "\"" : null;
            if (descriptionAttribute?.IsSourceBinding == true)
                copyText = "source=\"" + info.Name + "\"";

            var property = new Property(info.Name, descriptionAttribute?.Description, parent, copyText);
            // Only roots go into result directly; nested entries reach the tree through their
            // parent's Children.
            if (parent == null)
                result.Add(property);

            if (propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(Nullable<>)) // Nullable
                propType = propType.GetGenericArguments()[0];

            // Strings, dates and times are leaves; any other type, including a type unwrapped from
            // Nullable, is descended into.
            if (new[] { typeof(string), typeof(DateOnly), typeof(TimeOnly)}.Contains(propType))
                return new[] { property };

            // IsArray is taken from the declared type, not the element type, so it marks the entry
            // whose descendants report IsArrayChild.
            property.IsArray = info.PropertyType.IsArray;

            var items = new List<Property>();
            foreach (var subInfo in propType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                items.AddRange(BuildProperties(subInfo, property));
            }

            property.Children = items;

            return new[] { property };
        }
    }

    public class Property
    {
        public Property(string name, string description, Property parent, string alternateCopyText = null)
        {
            this.Parent = parent;
            this.Children = [];

            this.Name = name;
            this.Description = description;
            this.AlternateCopyText = alternateCopyText;
        }

        public Property Parent { get; set; }
        public IEnumerable<Property> Children { get; set; }

        public string Name { get; }
        public string Description { get; }
        public string AlternateCopyText { get; }

        public bool IsArray { get; set; }

        /// <summary>
        /// True when any ancestor is an array, not this entry itself.
        /// </summary>
        public bool IsArrayChild => GetParentChain().Any(p => p.IsArray);

        /// <summary>
        /// Lazily yields the ancestors, from the direct parent up to the root.
        /// </summary>
        public IEnumerable<Property> GetParentChain()
        {
            var current = Parent;
            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }
    }
}
