namespace si.renvilio.next.api_dll.models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Contains request logic for Navigation request.
    /// </summary>
    public class NavigationRequest : Request
    {
        private string _client = string.Empty;

        /// <summary>
        /// Static, so all requests share one table. It maps the external name to a path identifier,
        /// e.g. "Web" becomes "WWW".
        /// </summary>
        private static readonly Dictionary<string, string> _clients = new Dictionary<string, string>
        {
            ["Android"] = "Android",
            ["Web"] = "WWW"
        };

        /// <summary>
        /// Gets or sets client path identifier for Interface.
        /// </summary>
        [Required]
        public string Client
        {
            get => _client;
            set
            {
                // An unknown name leaves Client empty, which [Required] then rejects. A null value
                // throws in ContainsKey.
                if (_clients.ContainsKey(value))
                {
                    _client = _clients[value];
                }
            }
        }
    }

    /// <summary>
    /// Contains response logic for Navigation request.
    /// </summary>
    public class NavigationResponse : Response
    {
        /// <summary>
        /// Root of the navigation tree; nested items hang under Children.
        /// </summary>
        public NavigationElement Navigation { get; set; }
    }

    /// <summary>
    /// Contains request logic for NavigationItemDescription request.
    /// </summary>
    public class NavigationItemDescriptionRequest : Request
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Contains response logic for NavigationItemDescription request.
    /// </summary>
    public class NavigationItemDescriptionResponse : Response
    {
        public NavigationItemDescriptionElement Element { get; set; }
    }

    /// <summary>
    /// Contains auxiliary classes for Navigation request.
    /// </summary>
    public class NavigationElement
    {
        public string Id { get; set; }

        public string IDName { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Starts as an empty list so AddChild works at once. Assigning null would make AddChild
        /// throw.
        /// </summary>
        public List<NavigationElement> Children { get; set; } = new List<NavigationElement>();

        public void AddChild(NavigationElement child)
        {
            Children.Add(child);
        }
    }

    /// <summary>
    /// Contains auxiliary classes for NavigationItemDescription request.
    /// </summary>
    public class NavigationItemDescriptionElement
    {
        public string Type { get; set; }

        public string Key { get; set; }
    }
}
