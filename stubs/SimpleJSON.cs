// Stand-in for SimpleJSON, which no registry here serves: JSON.Parse and JSONNode with the members
// the project calls, the parsing handed to System.Text.Json. A missing key gives a node that compares
// equal to null and reads as "", 0 and false.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON {
    public static class JSON {
        public static JSONNode Parse(string json) {
            return new JSONNode(JsonDocument.Parse(json).RootElement);
        }
    }

    public class JSONNode {
        readonly JsonElement element;

        internal JSONNode(JsonElement element) {
            this.element = element;
        }

        bool IsMissing => element.ValueKind == JsonValueKind.Undefined || element.ValueKind == JsonValueKind.Null;

        public JSONNode this[string key] {
            get {
                JsonElement value;
                return new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out value) ? value : default(JsonElement));
            }
        }

        public string Value {
            get {
                switch (element.ValueKind) {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False: return element.GetRawText();
                    default: return "";
                }
            }
        }

        public int AsInt {
            get {
                double value;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)value : 0;
            }
        }

        /// <summary>
        /// Only "true" or "false" (in any case) gives a result here; any other text gives false.
        /// SimpleJSON's AsBool returns true for any non-empty value that is not a boolean, such as
        /// "1".
        /// </summary>
        public bool AsBool {
            get {
                bool value;
                return bool.TryParse(Value, out value) && value;
            }
        }

        public static bool operator ==(JSONNode a, object b) {
            if (b == null) {
                return ReferenceEquals(a, null) || a.IsMissing;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) {
            return !(a == b);
        }

        public override bool Equals(object obj) {
            return this == obj;
        }

        public override int GetHashCode() {
            return element.GetHashCode();
        }
    }
}
