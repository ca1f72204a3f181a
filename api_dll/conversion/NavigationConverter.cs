using si.renvilio.next.api_dll.models;
using System;
using System.Linq;
using System.Xml.Linq;
using NavigationElement = si.renvilio.next.api_dll.models.NavigationElement;
using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.conversion
{
    public static class NavigationConverter
    {
        public static NavigationElement HierarchyFromBiroLang(string value)
        {
            // Re-encodes the windows-1250 text to UTF-8 before parsing.
            var convertedValue = TypeConverter.ReencodeString(value, "windows-1250", "utf-8");
            NavigationElement parent = new NavigationElement();
            // The root element itself is never converted. The returned element is an empty
            // container whose children are the root's children.
            var document = XDocument.Parse(convertedValue);

            BuildNavigationHierarchy(parent, document.Root);

            return parent;
        }

        public static NavigationItemDescriptionElement ItemDescriptionFromBiroLang(string value)
        {
            var element = new NavigationItemDescriptionElement();
            // The value needs at least two parts. For example, "Kumulativa|ABC" yields Type
            // "Cumulative" and Key "ABC", while any unrecognized prefix yields "Special".
            var splitValue = value.Split("|");

            switch (splitValue[0])
            {
                case "Kumulativa":
                    element.Type = "Cumulative";
                    break;
                case "Šifrant":
                    element.Type = "CodeList";
                    break;
                default:
                    element.Type = "Special";
                    break;
            }

            element.Key = splitValue[1];
            return element;
        }

        private static void BuildNavigationHierarchy(NavigationElement navigationElement, XElement node, int depth = 0)
        {
            foreach (XElement child in node.Elements())
            {
                // Every element needs at least two attributes and must start with a text node. If
                // there are fewer attributes, the list index throws, and if the first node is not
                // text, the cast throws. The first attribute becomes Id, the second becomes
                // IDName, and the trimmed text becomes Label.
                NavigationElement childNode = new NavigationElement { Id = child.FirstAttribute.Value, IDName = child.Attributes().ToList()[1].Value, Label = ((XText)child.FirstNode).Value.Trim() };
                navigationElement.AddChild(childNode);
                BuildNavigationHierarchy(childNode, child, depth + 1);
            }
        }
    }
}
