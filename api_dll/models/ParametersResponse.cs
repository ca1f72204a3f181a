/*
 * A Response that returns parameter elements arranged in ParametersGroup items.
 */
using System.Collections.Generic;

using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.models
{
    public class ParametersResponse : Response
    {
        public List<ParametersGroup> Parameters { get; set; }
    }
}
