// Stand-in for Unity's WWWForm (UnityEngine engine stand-in): fields encoded as application/x-www-form-urlencoded.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public byte[] data
        {
            get
            {
                var body = new StringBuilder();
                foreach (var pair in _fields)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }

                    body.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
                }

                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
