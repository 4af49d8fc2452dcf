/*
 * Holds the token, ticket, command and data parameters of an APIRequest. Each setter records the
 * raw value in Originals and stores a form encoded by the request's Security object when both
 * exist, or the value unchanged otherwise. The getters return the stored form, and HTTPParameters
 * joins those into a query fragment.
 */
using System.Collections.Generic;
using System.Text;
using EVDELIX.Common;
using NinjaTrader.NinjaScript;

namespace EVDELIX.Core.License
{
    internal class APIParameters
    {
        private object token;

        private object ticket;

        public OriginalValues Originals { get; private set; }

        public string Token
        {
            get
            {
                return (string)token;
            }
            set
            {
                Originals.Token = value;
                // Token and Ticket pass true as the second Encode argument, while Command and Data
                // use the one-argument form.
                token = request != null && ((APIRequest)request).Security != null ? ((APIRequest)request).Security.Encode(value, true) : value;
                // This second, one-argument encoding is used only by the debug check below, which
                // decodes it and compares the result with the raw value.
                string old = (string)((APIRequest)request).Security.Encode(value);

                // Logs only the token's length, not its text, plus whether the round trip matched.
                if (Features.Instance.License.IsEnabled)
                    Logger.Instance.DebugAndPrint("[APIParameters] New Token value", "Length : " + (value ?? "").Length + ".   Encoding round trip : '" + Equals(((APIRequest)request).Security.Decode(old), value) + "'", Common.Features.FeatureDetail.License, PrintTo.OutputTab1, false);
            }
        }

        public string Ticket
        {
            get
            {
                return (string)ticket;
            }
            set
            {
                Originals.Ticket = value;
                ticket = request != null && ((APIRequest)request).Security != null ? ((APIRequest)request).Security.Encode(value, true) : value;
            }
        }

        private object command;

        public string Command
        {
            get
            {
                return (string)command;
            }
            set
            {
                Originals.Command = value;
                command = request != null && ((APIRequest)request).Security != null ? ((APIRequest)request).Security.Encode(value) : value;
            }
        }

        private object data;

        public string Data
        {
            get
            {
                return (string)data;
            }
            set
            {
                Originals.Data = value;
                data = request != null && ((APIRequest)request).Security != null ? ((APIRequest)request).Security.Encode(value) : value;
            }
        }

        public string HTTPParameters
        {
            get
            {
                string ret = "";

                // Token, ticket and command are added only when non-empty, but data is always
                // appended. With only Command "x" set, the result is "&command=" plus x's encoded
                // form plus "&data=" plus Data's stored form.
                ret += Token.Length > 0 ? "&token=" + Token + "" : "";
                ret += Ticket.Length > 0 ? "&ticket=" + Ticket + "" : "";
                ret += Command.Length > 0 ? "&command=" + Command + "" : "";
                ret += "&data=" + Data;

                if (ret.Length <= 0)
                    return "";
                
                return ret;
            }
        }
        private Dictionary<string, string> values;
        private object request;
        /// <summary>
        /// The request is kept so each setter can reach its Security encoder. The fields start as
        /// empty strings so HTTPParameters can read their Length before any setter runs.
        /// </summary>
        public APIParameters(APIRequest request)
        {
            Originals = new OriginalValues();

            token = "";
            ticket = "";
            command = "";
            data = "";

            values = new Dictionary<string, string>();

            this.request = request;
        }

        /// <summary>
        /// Originals is not reset here, so it keeps the last raw values after clearing.
        /// </summary>
        public void Clear()
        {
            data = "";
            command = "";
            ticket = "";
            token = "";
            values.Clear();
        }

        /// <summary>
        /// Holds the unencoded values as last passed to the setters.
        /// </summary>
        public class OriginalValues
        {
            public string Token { get; set; }

            public string Ticket { get; set; }

            public string Command { get; set; }

            public string Data { get; set; }
        }
    }
}
