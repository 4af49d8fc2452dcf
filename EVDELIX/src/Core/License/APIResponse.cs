#region Using declarations
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
#endregion

namespace EVDELIX.Core.License
{
    /// <summary>
    /// This holds the result of an API request. The Text value always holds the direct API response string (including API messages in case of
    /// errors).
    /// </summary>
    class APIResponse
    {
        // Fields
        private APIRequest request;
        private string zs;
        private List<string> zt;
        private string zu;
        private APIResponseError zv;
        private object zw;

        // Properties
        /// <summary>
        /// The data version from the last API response.
        /// </summary>
        public string DataVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return zs;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                zs = value;
            }
        }


        /// <summary>
        /// The decoded values of the listed nodes in the response.
        /// </summary>
        public List<string> Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return zt;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                zt = value;
            }
        }


        /// <summary>
        /// Returns true if the Data contains at least one item.
        /// </summary>
        public bool HasData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Data.Count > 0;
            }
        }


        /// <summary>
        /// The API response string that was processed last.
        /// </summary>
        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return zu;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                zu = value;
            }
        }


        /// <summary>
        /// Holds the error description in case an API error or parsing error has happened.
        /// </summary>
        public APIResponseError Error
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return zv;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                zv = value;
            }
        }


        /// <summary>
        /// Returns true if a request error occurred and Error holds the error description.
        /// </summary>
        public bool HasError
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Error != null;
            }
        }


        /// <summary>
        /// The response can hold an object that was parsed from the API response string.
        /// </summary>
        public object ResponseObject
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return zw;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                zw = value;
            }
        }

        // Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public APIResponse(APIRequest request)
        {
            // With a null request no field is set, so Data stays null and Data, HasData, Clear and
            // Process need a response built from a non-null request.
            if (request == null)
            {
                return;
            }
            this.request = request;
            DataVersion = "";
            Data = new List<string>();
            Text = "";
            Error = null;
            ResponseObject = null;
        }

        // Methods
        /// <summary>
        /// Clears the response status and data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            Error = null;
            ResponseObject = null;
            DataVersion = "";
            Data.Clear();
        }
        /// <summary>
        /// Parses the listed nodes in the API response string to the Data list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Process(string response)
        {
            // Clearing first keeps an error, version or items from an earlier reply from mixing
            // with this one. Clear leaves Text alone, so it is overwritten on the next line.
            Clear();
            Text = response;
            if (request == null)
            {
                return;
            }
            // Without a Security object nothing can be decoded, so the reply is kept in Text and
            // left unparsed with no error recorded.
            if (request.Security == null)
            {
                return;
            }
            try
            {
                // The prefix test ignores case but Replace is case-sensitive, so the marker is
                // stripped from the message only when the server sends it in that exact casing.
                if (response.ToUpper().StartsWith(GetString(182982)))
                {
                    CreateResponseError(1, response.Replace(GetString(182982), ""), "", null);
                    return;
                }
                // Checking the prefix before LoadXml reports a non-XML reply as a level 1 error
                // with the raw reply as the API message, not as a level 2 parse exception.
                if (!response.StartsWith(GetString(182998)))
                {
                    CreateResponseError(1, GetString(183010), response, null);
                    return;
                }
                XmlDocument xmlDocument = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities named
                // in the reply.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(response);
                // If the node is absent the list index gives null, and the attribute read below
                // throws; the catch turns that into a level 2 error. A missing attribute ends the
                // same way.
                XmlNode xmlNode = xmlDocument.SelectNodes(GetString(183038))[0];
                string text = xmlNode.Attributes[GetString(183048)].Value;
                DataVersion = xmlNode.Attributes[GetString(183064)].Value;
                // An empty status is compared as it is, without decoding.
                if (text.Length > 0)
                {
                    text = request.Security.Decode(text);
                }
                // The version is already stored when the status check fails, so a refused reply
                // can still carry a DataVersion.
                if (text != GetString(183082))
                {
                    CreateResponseError(1, GetString(183122), response, null);
                    return;
                }
                XmlNodeList xmlNodeList = xmlDocument.SelectNodes(GetString(183146));
                // Items are decoded and added in document order. If one decode throws, the items
                // before it stay in Data alongside a level 2 error.
                foreach (XmlNode current in xmlNodeList)
                {
                    Data.Add(request.Security.Decode(current.InnerText));
                }
                xmlDocument = null;
            }
            catch (Exception ex)
            {
                // Level 2 marks exceptions while reading the reply; level 1 marks refusals and
                // wrong form found by the checks above.
                CreateResponseError(2, ex.Message, "", ex);
            }
        }
        /// <summary>
        /// Can create or update the Error field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateResponseError(int level = 1, string message = "", string apiMessage = "", Exception exception = null)
        {
            // Each call replaces any earlier Error, so only the last one is kept.
            Error = new APIResponseError(level, message, apiMessage, exception);
        }

        private static string GetString(int id)
        {
            return "";
        }

        // Nested Classes
        public class APIResponseError
        {
            // Fields
            private int zx;
            private string zy;
            private string zz;
            private Exception aaa;
            
            // Properties
            /// <summary>
            /// The error level number.
            /// </summary>
            public int Level
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return zx;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    zx = value;
                }
            }


            /// <summary>
            /// The error message that should be shown for endusers
            /// </summary>
            public string Message
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return zy;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    zy = value;
                }
            }


            /// <summary>
            /// An API message created by the server API if the error is coming from the API.
            /// </summary>
            public string APIMessage
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return zz;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    zz = value;
                }
            }


            /// <summary>
            /// The exception that caused the error.
            /// </summary>
            public Exception Exception
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return aaa;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    aaa = value;
                }
            }


            /// <summary>
            /// The full description of the different message fields.
            /// </summary>
            public string FullDescription
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // APIMessage must not be null; the constructor defaults it to an empty string.
                    // The separator is added only when an API message exists, so a message
                    // "Expired" with no API message yields just "Expired".
                    return Message + (APIMessage.Length > 0 ? GetString(245932) + APIMessage : "");
                }
            }

            // Constructors
            [MethodImpl(MethodImplOptions.NoInlining)]
            public APIResponseError(int level = 1, string message = "", string apiMessage = "", Exception exception = null)
            {
                Level = level;
                Message = message;
                APIMessage = apiMessage;
                Exception = exception;
            }
        }
    }
}
