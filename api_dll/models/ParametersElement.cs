/*
 * Describes one form input and turns raw string settings into typed properties through its Set
 * methods. SetType must run before SetValue and SetHasButton, since both read Type. Several
 * setters each read one fixed position of a flag string, and SetMinValue and SetMaxValue read the
 * space-separated numbers that follow it. An unknown type code throws, while an unknown alignment
 * letter is ignored.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.models
{
    public class ParametersElement
    {
        #region Fields
        /// <summary>
        /// Keys are the raw type codes; only these eight are accepted by SetType.
        /// </summary>
        private readonly Dictionary<string, string> _types = new Dictionary<string, string>()
        {
            { "0", "Input" },
            { "2", "DoubleInput" },
            { "3", "IntegerInput" },
            { "4", "DatePicker" },
            { "5", "CheckBox" },
            { "6", "Select" },
            { "8", "RadioButton" },
            { "30", "HourPicker" }
        };

        /// <summary>
        /// Chosen by the third character of the flag string in SetTextAlignment.
        /// </summary>
        private readonly Dictionary<string, string> _textAlignments = new Dictionary<string, string>()
        {
            { "L", "left" },
            { "C", "center" },
            { "R", "right" }
        };
        #endregion

        #region Properties
        [Required]
        public string Code { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        [Required]
        public string Type { get; set; } = string.Empty;
        /// <summary>
        /// Validation accepts an empty Value but not a null one.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public string Value { get; set; } = string.Empty;
        public List<string> DataSet { get; private set; } = new List<string>();
        public bool HasEvent { get; private set; } = false;
        public bool ReadOnly { get; private set; } = false;
        public bool HasButton { get; private set; } = false;
        public string CodeListKeyCode { get; private set; } = string.Empty;
        public string CodeListKeyColumn { get; private set; } = string.Empty;
        public string CodeListValueColumn { get; private set; } = string.Empty;
        public string TextAlignment { get; private set; } = "left";
        public bool FixFont { get; private set; } = false;
        public int MinValue { get; private set; }
        /// <summary>
        /// Together with MinValue at 0, the defaults give the range 0 to int.MaxValue when no
        /// limits are supplied.
        /// </summary>
        public int MaxValue { get; private set; } = int.MaxValue;
        #endregion

        #region Setters
        /// <summary>
        /// Null or empty keeps the current Type; any other code missing from _types throws
        /// KeyNotFoundException naming the code.
        /// </summary>
        public void SetType(string value)
        {
            // ---- POMEN NEXTA -----           ---- LAYOUT ----
            // 0: PoljeInputTab                  10: Label
            // 2: PoljeDoubleInputTab            20: Slika
            // 3: PoljeLongInputTab              30: RadioButton
            // 4: CBPoljeTab                     40: CheckBox
            // 5: CheckItem                      44: FlipCard
            // 6: EditPoljeTab                   50: Video
            // 8: RadioPoljeTab                  54: FlipCard
            // 12: DoubleQuerriedPoljeTab
            // 13: LongQuerriedPoljeTab
            // 14: ListQuerriedPoljeTab
            // 16: StrQuerriedPoljeTab
            // 88: PoljeTableEditTab
            // ---- POMEN SLUŽB ----
            // 30: HourPickerTab
            // 31: PoljeQRInputTab
            if (value != null && _types.ContainsKey(value)) Type = _types[value];
            else if (!string.IsNullOrEmpty(value)) throw new KeyNotFoundException(string.Format("Neustrezen tip elementa: {0}", value));
        }

        /// <summary>
        /// The value must not be null. Conversion depends on Type, so Type has to be set first:
        /// check box and radio values become "true" only for "1", dates are rewritten from
        /// dd.MM.yyyy to yyyy-MM-dd, and hour values get minutes.
        /// </summary>
        public void SetValue(string value)
        {
            Value = value.Replace(System.Environment.NewLine, string.Empty);
            if (!string.IsNullOrEmpty(Value))
            {
                switch (Type)
                {
                    case "RadioButton":
                    case "CheckBox":
                        // Any value other than "1", such as "0" or "-1", becomes "false".
                        Value = Value == "1" ? "true" : "false";
                        break;
                    case "DatePicker":
                        // Format dateTime field before making a request
                        Value = TypeConverter.ReformatDateTime(Value, "dd.MM.yyyy", "yyyy-MM-dd");
                        break;
                    case "TimePicker":
                        // Set time value 23:59
                        if (Value == "24:00") Value = "23:59";
                        break;
                    // Any hour other than "24" gets ":00" appended, so "8" becomes "8:00".
                    case "HourPicker":
                        // Set time value 23:59
                        if (Value == "24") Value = "23:59";
                        else Value += ":00";
                        break;
                }
            }
        }
        /// <summary>
        /// Splits on tabs and keeps every piece except the last. "a\tb\t" adds a and b, "a\tb" adds
        /// only a, and a string without tabs adds nothing. Entries are appended, so calling it
        /// twice accumulates.
        /// </summary>
        public void SetDataSet(string value)
        {
            string[] nextPickerDataSet = value.Split('\t');
            for (int i = 0; i < nextPickerDataSet.Length - 1; i++)
                DataSet.Add(nextPickerDataSet[i]);
        }
        /// <summary>
        /// Only the exact string "-1" sets HasEvent; anything else clears it.
        /// </summary>
        public void SetHasEvent(string value)
        {
            HasEvent = value == "-1";
        }
        public void SetReadOnly(string value)
        {
            // Each flag setter reads one position of the flag string; for "TFCF1 99", position 0
            // "T" makes ReadOnly true. A string that is too short leaves the default.
            if (value.Length >= 1) ReadOnly = (value.Substring(0, 1) == "T");
        }
        /// <summary>
        /// Position 1 must be "T", and a DatePicker never gets a button whatever the flag says.
        /// </summary>
        public void SetHasButton(string value)
        {
            // DateTimePicker has no dropdown list of dates
            if (value.Length >= 2) HasButton = (value.Substring(1, 1) == "T" && Type != "DatePicker");
        }
        public void SetCodeListKeyCode(string value)
        {
            if (!string.IsNullOrEmpty(value)) CodeListKeyCode = value;
        }
        public void SetCodeListKeyColumn(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] items = value.Split(',');
                // Expects exactly two comma-separated names, so "ID,NAME" gives key column ID; any
                // other count clears the property.
                CodeListKeyColumn = items.Length == 2 ? items[0] : string.Empty;
            }
        }
        public void SetCodeListValueColumn(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] items = value.Split(',');
                // Uses the same split as the key column, so "ID,NAME" gives NAME.
                CodeListValueColumn = items.Length == 2 ? items[1] : string.Empty;
            }
        }
        public void SetTextAlignment(string value)
        {
            // Position 2 picks the alignment: in "TFCF1 99" the C gives center; letters other than
            // L, C and R are ignored.
            if (value.Length >= 3)
            {
                string item = value.Substring(2, 1);
                if (_textAlignments.ContainsKey(item)) TextAlignment = _textAlignments[item];
            }
        }
        public void SetFixFont(string value)
        {
            // A "T" at position 3 selects the fixed font; any other character clears it.
            if (value.Length >= 4) FixFont = (value.Substring(3, 1) == "T");
        }
        public void SetMinValue(string value)
        {
            if (value.Length >= 5)
            {
                // Everything from position 4 on is split on spaces and the first token is the
                // minimum. "TFCF1 99" gives 1, "TFCF5" gives 5 for both limits, and "TFCF 99"
                // leaves MinValue at 0 because the first token is empty.
                string[] values = value.Substring(4, value.Length - 4).Split(' ');
                string item = values[0];
                if (!string.IsNullOrEmpty(item))
                    MinValue = TypeConverter.StringToInteger(item);
            }
        }
        public void SetMaxValue(string value)
        {
            if (value.Length >= 5)
            {
                string[] values = value.Substring(4, value.Length - 4).Split(' ');
                // The last token is the maximum, so "TFCF1 99" gives 99, while a trailing space
                // leaves MaxValue unchanged.
                string item = values[values.Length - 1];
                if (!string.IsNullOrEmpty(item))
                    MaxValue = TypeConverter.StringToInteger(item);
            }
        }
        #endregion
    }
}
