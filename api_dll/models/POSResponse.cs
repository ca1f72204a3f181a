/*
 * Extends Response with optional payloads: an element list, error text, table data, info text,
 * id/label pairs and an invoice.
 */
using System;
using System.Collections.Generic;

using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.models
{
  public class POSResponse : Response
  {
    public List<POSElement> Get { get; set; }
    public String ErrorMessage { get; set; }
    public Data Data { get; set; }
    public String Info { get; set; }
    public List<POSPair> PairList { get; set; }
    public POSInvoice Invoice { get; set; }
  }
}
