using System.Collections.Generic;

namespace Zenriren.Basic
{
    public class HttpPost
    {
        /// <summary>
        /// The fields of a form post.
        /// </summary>
        public class Data
        {
            readonly Dictionary<string, object> fields = new Dictionary<string, object>();

            public void Set(string key, object value)
            {
                fields[key] = value;
            }
        }
    }
}
