/*
 * A cursor over a JSON-like string that parses it on demand. Pos is the position every method
 * reads and advances; callers inspect the character at Pos with IsObject, IsArray or IsSimpleValue
 * and then call the matching Read or Skip method. ReadObject and ReadArray recurse to build trees
 * of Dictionary<string, object> and object[], with every scalar kept as a string or null. The
 * syntax is lenient: '=' may separate a name from its value, names after a comma may be unquoted,
 * and strings decode some HTML entities. No method skips whitespace; each compares the character
 * at Pos directly.
 */
namespace Json
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class JsonReader
    {
        /// <summary>
        /// The UTC epoch, the base for GetDateFromUnix and UnixNow.
        /// </summary>
        static DateTime unixTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #region Properties

        public int Pos { get; set; }
        public JsonReader(string json)
        {
            Json = json;
        }

        public string Json { get; private set; }

        #endregion

        /// <summary>
        /// Advances one character and reports whether Pos has now reached the end exactly, e.g.
        /// length 5 and Pos 4 gives Pos 5 and true.
        /// </summary>
        public bool IncPosition()
        {
            return Json.Length == (Pos += 1);
        }

        #region Complex values reader
        public bool StartReadObject()
        {
            return TryReadChar('{');
        }

        public bool StartReadArray()
        {
            return TryReadChar('[');
        }

        public bool EndReadObject()
        {
            return TryReadChar('}');
        }

        public bool EndReadArray()
        {
            return TryReadChar(']');
        }

        #endregion

        #region Simple values reader

        /// <summary>
        /// A quoted name runs to the next quote, and a backslash makes the following character
        /// literal with no escape decoding, so \n yields n. An unquoted name takes letters and
        /// digits only and can be empty. Running off the end becomes EndOfJsonExeption.
        /// </summary>
        public string ReadName()
        {
            try
            {
                var quotesExists = TryReadChar('"');

                string nameValue = "";
                while ((quotesExists && Json[Pos] != '"') || (Char.IsLetterOrDigit(Json[Pos]) && !quotesExists))
                {
                    if (Json[Pos] == '\\') Pos++;
                    nameValue += Json[Pos++];
                }

                TryReadChar('"');

                return nameValue;
            }
            catch (IndexOutOfRangeException)
            {
                throw new EndOfJsonExeption();
            }
        }

        public string ReadValue()
        {
            try
            {
                // Consumes an optional ':' or '=' so this can be called straight after ReadName.
                ReadNameValueSeparator();

                string strResult = "";
                if (TryReadChar('"'))
                {
                    strResult += ReadStringValue();
                }
                else
                {
                    // The null literal returns null and moves past its four characters.
                    if (NextTextIs("null"))
                    {
                        Pos += 4;
                        return null;
                    }
                    // Unquoted text is taken raw, spaces included, up to a comma or closing
                    // bracket, which is left unread; e.g. 12} returns "12" with Pos on '}'.
                    while (Json[Pos] != ',' && Json[Pos] != '}' && Json[Pos] != ']')
                    {
                        if (Json[Pos] == '\\') Pos++;
                        strResult += Json[Pos++];
                    }
                }
                return strResult;
            }
            catch (IndexOutOfRangeException)
            {
                throw new EndOfJsonExeption();
            }
        }

        private string ReadStringValue()
        {
            string strResult = "";
            while (Json[Pos] != '"')
            {
                switch (Json[Pos])
                {
                    case '&':
                        Pos++;
                        if (NextTextIs("quot;"))
                        {
                            Pos += ("quot;".Length);
                            strResult += "\"";
                        }
                        else
                            strResult += '&';
                        break;
                    case '<':
                        Pos++;
                        if (NextTextIs("br>"))
                        {
                            Pos += ("br>".Length);
                            strResult += Environment.NewLine;
                        }
                        else
                            strResult += '<';
                        break;
                    case '\\':
                        Pos++;
                        var escaped = Json[Pos++];
                        if (escaped == 'u')
                        {
                            strResult += (char)Convert.ToInt32(Json.Substring(Pos, 4), 16);
                            Pos += 4;
                        }
                        else
                        {
                            var named = "bfnrt".IndexOf(escaped);
                            strResult += named >= 0 ? "\b\f\n\r\t"[named] : escaped;
                        }
                        break;
                    default:
                        strResult += Json[Pos++];
                        break;
                }
            }
            Pos++;
            return strResult;
        }

        private bool NextTextIs(string nextText)
        {
            // The length check comes first, so the comparison never indexes past the end of Json.
            return Pos + nextText.Length <= Json.Length && !nextText.Where((t, i) => Json[Pos + i] != t).Any();
        }

        public int ReadInt32Value()
        {
            // ReadValue strips quotes, so "42" and 42 both parse. A null literal gives a null
            // string, which Parse does not accept.
            return Int32.Parse(ReadValue());
        }
        public long ReadInt64Value()
        {
            return Int64.Parse(ReadValue());
        }
        /// <summary>
        /// Text that DateTime.TryParse accepts in the current culture is used as is; anything else
        /// is read as seconds since the epoch, e.g. 86400 is one day after it.
        /// </summary>
        public DateTime ReadDateTimeValue()
        {
            DateTime date;
            var str = ReadValue();
            if (DateTime.TryParse(str, out date))
                return date;

            return GetDateFromUnix(str);
        }

        #endregion

        #region Dictionary and array reader

        /// <summary>
        /// At a quote, the name is read directly; otherwise a comma must come first. A null result
        /// ends ReadObject's member loop, so the first name of an object must be quoted.
        /// </summary>
        public string ReadNextName()
        {
            if (Json[Pos] != '"' && !ReadParameterSeparator())
                return null;
            return ReadName();
        }

        public bool ReadNameValueSeparator()
        {
            // Returns false without moving when neither separator is at Pos.
            return TryReadChar(':') || TryReadChar('=');
        }

        public bool ReadParameterSeparator()
        {
            return TryReadChar(',');
        }

        #endregion

        #region User functions
        /// <summary>
        /// At the end of the text this throws EndOfJsonExeption instead of returning false; Pos
        /// moves only on a match.
        /// </summary>
        public bool TryReadChar(char c)
        {

            if (Pos >= Json.Length)
                throw new EndOfJsonExeption();
            if (Json[Pos] != c)
                return false;
            Pos++;
            return true;
        }

        /// <summary>
        /// These checks index Json directly and throw IndexOutOfRangeException when Pos is at the
        /// end.
        /// </summary>
        public bool IsArray()
        {
            return Json[Pos] == '[';
        }

        public bool IsEndOfArray()
        {
            return Json[Pos] == ']';
        }

        public bool IsObject()
        {
            return Json[Pos] == '{';
        }

        public bool IsEndOfObject()
        {
            return Json[Pos] == '}';
        }

        /// <summary>
        /// Matches a value starting with a quote, a minus sign, a digit or the text null.
        /// </summary>
        public bool IsSimpleValue()
        {
            return Json[Pos] == '"' || Json[Pos] == '-' || Char.IsDigit(Json[Pos]) || NextTextIs("null");
        }


        /// <summary>
        /// Moves past a whole array, including nested ones, without building values. After each
        /// item, a character other than ',' or ']' throws InvalidCharExeption. Does nothing unless
        /// Pos is at '['.
        /// </summary>
        public void SkipArray()
        {
            if (!IsArray())
                return;

            Pos++;
            while (Json[Pos] != ']')
            {
                if (IsArray()) SkipArray();
                if (IsObject()) SkipObject();
                if (IsSimpleValue()) ReadValue();

                if (Json[Pos] == ',')
                    Pos++;
                else if (Json[Pos] != ']')
                    throw new InvalidCharExeption(']', Json[Pos]);
            }
            Pos++;
        }

        /// <summary>
        /// Discards the name, separator and value of each member, recursing into nested containers;
        /// does nothing unless Pos is at '{'.
        /// </summary>
        public void SkipObject()
        {
            if (!IsObject())
                return;
            Pos++;
            while (Json[Pos] != '}')
            {
                ReadName();
                ReadNameValueSeparator();
                if (IsArray()) SkipArray();
                if (IsObject()) SkipObject();
                if (IsSimpleValue()) ReadValue();

                if (Json[Pos] == ',')
                    Pos++;
            }
            Pos++;
        }

        /// <summary>
        /// Leaves Pos unchanged when the current character starts none of the recognised values.
        /// </summary>
        public void SkipAnyValue()
        {
            if (IsArray()) SkipArray();
            else if (IsObject()) SkipObject();
            else if (IsSimpleValue()) ReadValue();
        }
        #endregion

        /// <summary>
        /// Reads members into defaultValue, or a new dictionary, and returns that same instance. A
        /// nested object is read into the dictionary already stored under its name. E.g. defaults
        /// {"a":{"x":"1"}} read with {"a":{"y":"2"}} leave a holding x and y. Values of other kinds
        /// are replaced, and a repeated name keeps its last value. {} returns the dictionary
        /// unchanged.
        /// </summary>
        public Dictionary<string, object> ReadObject(Dictionary<string, object> defaultValue = null)
        {
            if (!IsObject()) throw new Exception("Invalid json. Object expected");
            if (defaultValue == null)
                defaultValue = new Dictionary<string, object>();
            Pos++;
            string name;
            while ((name = ReadNextName()) != null)
            {
                object value;
                // Leaves value null when the name is new, so the recursive call below creates a
                // fresh dictionary.
                defaultValue.TryGetValue(name, out value);

                ReadNameValueSeparator();

                if (IsObject())
                    value = ReadObject(value as Dictionary<string, object>);
                else if (IsArray())
                    value = ReadArray();
                else
                    value = ReadValue();

                defaultValue[name] = value;
            }

            if (!IsEndOfObject()) throw new Exception("Invalid end of object");

            Pos++;
            return defaultValue;
        }
        /// <summary>
        /// Items may be separated by commas or simply follow one another, and [] gives an empty
        /// array. Nested objects become new dictionaries, not merged ones. An item that starts no
        /// recognised value throws.
        /// </summary>
        public object[] ReadArray()
        {
            if (!IsArray()) throw new Exception("Invalid json. Array expected");

            Pos++;
            var list = new List<object>();
            while (!IsEndOfArray())
            {
                if (IsObject())
                    list.Add(ReadObject());
                else if (IsArray())
                    list.Add(ReadArray());
                else if (IsSimpleValue())
                    list.Add(ReadValue());
                else
                    throw new Exception("Invalid json. Array item expected");

                ReadParameterSeparator();
            }

            if (!IsEndOfArray()) throw new Exception("Invalid end of array");

            Pos++;
            return list.ToArray();
        }


        public static DateTime GetDateFromUnix(string dateStr)
        {
            // Seconds may be fractional; parsing uses the current culture and the result has UTC
            // kind.
            return unixTime.AddSeconds(double.Parse(dateStr));
        }

        public static long UnixNow
        {
            // The cast truncates to whole seconds.
            get { return (long)((DateTime.UtcNow - unixTime).TotalSeconds); }
        }

        static DateTime _endOfTimeDate;
        public static DateTime EndOfTimeDate
        {
            get
            {
                return _endOfTimeDate;
            }
        }

        static JsonReader()
        {
            // One year before DateTime.MaxValue, so its year is 9998; GetUnknownDate returns it
            // for input it cannot parse.
            _endOfTimeDate = DateTime.MaxValue.AddYears(-1);
        }

        /// <summary>
        /// Convert date string to datetime ignoring year if is isn't present
        /// return EndOfTimeDate if date is invalid
        /// </summary>
        public static DateTime GetUnknownDate(string str)
        {
            try
            {
                // A value with exactly one dot, such as day.month, gets the EndOfTimeDate year
                // appended before parsing.
                if (str.Split('.').Length == 2)
                    str = str + "." + EndOfTimeDate.Year;
                return DateTime.Parse(str);
            }
            catch
            {
                return _endOfTimeDate;
            }
        }
    }
}
