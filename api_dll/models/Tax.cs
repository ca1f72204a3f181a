/*
 * One tax line: the rate as a double, and the base value and tax amount as decimals.
 */
using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.models
{
    public class Tax
    {
        public double VAT { get; set; }
        public decimal Value { get; set; }
        public decimal TaxAmount { get; set; }
    }
}
