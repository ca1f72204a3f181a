/*
 * Invoice totals: net without VAT, VAT amount and amount with VAT, all decimals.
 */
namespace si.renvilio.next.api_dll.models
{
    public class Total
    {
        public decimal NetAmountWithoutVAT { get; set; }
        public decimal VATAmount { get; set; }
        public decimal AmountWithVAT { get; set; }
    }
}
