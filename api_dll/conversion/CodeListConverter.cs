/*
 * Static pass-through that hands code-list parameter serialization to ParametersConverter and data
 * parsing to DataConverter. Parsing returns groups, while serialization takes a flat element list.
 */
using si.renvilio.next.api_dll.models;
using System.Collections.Generic;

namespace si.renvilio.next.api_dll.conversion
{
    public static class CodeListConverter
    {
        public static string ElementsToBiroLang(List<ParametersElement> elements)
        {
            return ParametersConverter.ToBiroLang(elements);
        }

        /// <summary>
        /// The result is grouped, so it does not have the same shape as the
        /// List&lt;ParametersElement&gt; that ElementsToBiroLang accepts.
        /// </summary>
        public static List<ParametersGroup> ElementsFromBiroLang(string value)
        {
            return ParametersConverter.FromBiroLang(value);
        }

        public static Data DataFromBiroLang(string value)
        {
            return DataConverter.FromBiroLang(value);
        }
    }
}
