using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A news notice for the players, shown page by page.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class NotificationData
    {
        public NotificationData()
        {
            pages = new List<Page>();
        }

        [Member(0)]
        [BsonElement("pages")]
        public List<Page> pages { get; set; }

        /// <summary>
        /// One page: an image, and a title and text by language key.
        /// </summary>
        [BsonIgnoreExtraElements]
        public class Page
        {
            public Page()
            {
                title = new Dictionary<string, string>();
                text = new Dictionary<string, string>();
            }

            [Member(0)]
            [BsonElement("imageLink")]
            public string imageLink { get; set; }

            [Member(1)]
            [BsonElement("title")]
            public Dictionary<string, string> title { get; set; }

            [Member(2)]
            [BsonElement("text")]
            public Dictionary<string, string> text { get; set; }
        }
    }
}
