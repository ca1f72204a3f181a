/*
 * One payment line: a type name and a decimal amount, which Invoice prints on the left and right
 * of the receipt.
 */
using System;

using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.models
{
    public class PaymentMethod
    {
        public string Type { get; set; } = string.Empty;
        public decimal Amount { get; set; }
    }
}
