/*
 * Defines the JSON shapes exchanged with Renvilio through the executor. ExecutorRequest carries
 * the caller's DllInfo, the Method to run, a language and named content values. ExecutorResponse
 * carries the outcome and a dynamically typed result, and its ToJson and FromJson give its wire
 * form. AdoRS holds a recordset as rows of string column values.
 */
using System.Collections.Generic;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common_proxy_standard.models;

namespace si.renvilio.next.executor.models
{
    public class Method
    {
        public string Type { get; set; }

        public string Subtype { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A request that the executor hands to Renvilio.
    /// </summary>
    public class ExecutorRequest
    {
        public DllInfo Info { get; set; }

        public Method Method { get; set; }

        public string Language { get; set; }

        public Dictionary<string, object> Content { get; set; }
    }

    /// <summary>
    /// Renvilio's answer to an ExecutorRequest.
    /// </summary>
    public class ExecutorResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Result is dynamic because its shape depends on the method. After FromJson it holds
        /// Json.NET token objects.
        /// </summary>
        public dynamic Result { get; set; }

        public string ErrorMessage { get; set; }

        public string ToJson()
        {
            return Serializer.ToJson(this);
        }

        public static ExecutorResponse FromJson(string json)
        {
            return Serializer.FromJson<ExecutorResponse>(json);
        }
    }

    /// <summary>
    /// An ADO recordset as Renvilio sends it.
    /// </summary>
    public class AdoRS
    {
        /// <summary>
        /// Rows, and each row's Columns, start as empty lists when the object is created.
        /// </summary>
        public List<AdoRSRow> Rows { get; set; } = new List<AdoRSRow>();
    }

    public class AdoRSRow
    {
        public List<AdoRSColumn> Columns { get; set; } = new List<AdoRSColumn>();
    }

    public class AdoRSColumn
    {
        public string Value { get; set; }
    }
}
