/*
 * Plain data classes describing an invoice: its details, the company and buyer, and its article
 * lines. They hold values only, with no logic. String properties default to empty rather than
 * null.
 */
namespace si.renvilio.next.api_dll.models
{
    using System;

    public class Details
    {
        public string InvoiceNumber { get; set; } = string.Empty;

        public DateTime InvoiceDate { get; set; }

        public string CityOfIssue { get; set; } = string.Empty;
    }

    public class Company
    {
        public string Name { get; set; } = string.Empty;

        public string Address { get; set; } = string.Empty;

        public string City { get; set; } = string.Empty;

        public string TaxNumber { get; set; } = string.Empty;

        public bool Taxpayer { get; set; }
    }

    /// <summary>
    /// Buyer inherits every Company field without adding any.
    /// </summary>
    public class Buyer : Company
    {
    }

    public class Article
    {
        public int Quantity { get; set; }

        public string Unit { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Price, DiscountValue and Amount use decimal, while Discount is a double.
        /// </summary>
        public decimal Price { get; set; }

        public double Discount { get; set; }

        public decimal DiscountValue { get; set; }

        public decimal Amount { get; set; }
    }
}
