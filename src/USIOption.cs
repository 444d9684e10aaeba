/*
 * Parses one USI "option" line into a typed description used to build the options dialog. The
 * string constructor first sets OptionType to None and only assigns a real type after every check
 * for that type passes, so any malformed line leaves None. Fields not relevant to the parsed type
 * stay at their defaults. SendValue keeps the default in text form. The copy constructor copies
 * only Name and SendValue.
 */
using System;
using System.Collections.Generic;

namespace Shogidokoro {
    public class USIOption {
        public USIOptionType OptionType { get; set; }
        public string Name { get; set; }
        public bool IsOn { get; set; }
        public List<string> ComboStrList { get; set; }
        public string BoxStr { get; set; }
        public long Val { get; set; }
        public long Min { get; set; }
        public long Max { get; set; }
        public string SendValue { get; set; }

        public USIOption() {}

        public USIOption(USIOption option) {
            Name = option.Name;
            SendValue = option.SendValue;
        }

        public USIOption(string optionStr) {
            this.OptionType = USIOptionType.None;
            // Runs of spaces collapse. The first token is expected to be "option" but is not
            // checked.
            string[] array = optionStr.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            if (array.Length < 5) {
                return;
            }
            // The expected layout is "option name N type T ...". The name must be a single token
            // because only array[2] is taken.
            if (!array[1].Equals("name") || !array[3].Equals("type")) {
                return;
            }
            this.Name = array[2];
            if (array[4].Equals("button")) {
                this.OptionType = USIOptionType.Button;
            }
            else if (array[4].Equals("check")) {
                // A check option must end its header with exactly "default true" or "default
                // false"; any other word rejects it.
                if (array.Length < 7 || !array[5].Equals("default")) {
                    return;
                }
                if (array[6].Equals("true")) {
                    this.IsOn = true;
                    this.SendValue = "true";
                }
                else if (array[6].Equals("false")) {
                    this.IsOn = false;
                    this.SendValue = "false";
                }
                else {
                    return;
                }
                this.OptionType = USIOptionType.Check;
            }
            else if (array[4].Equals("combo")) {
                // A combo needs at least one "var" pair, which makes 9 tokens. For example,
                // "option name Style type combo default Normal var Solid var Normal" gives the
                // list [Solid, Normal] with the default found, so it parses as Combo.
                if (array.Length < 9 || !array[5].Equals("default")) {
                    return;
                }
                this.BoxStr = array[6];
                this.SendValue = this.BoxStr;
                this.ComboStrList = new List<string>();
                bool flag2 = false;
                // Tokens are read in pairs from index 7. A lone trailing token is ignored, and any
                // pair whose first word is not "var" rejects the line.
                for (int i = 7; i < array.Length - 1; i += 2) {
                    if (!array[i].Equals("var")) {
                        return;
                    }
                    this.ComboStrList.Add(array[i + 1]);
                    if (!flag2 && array[i + 1].Equals(array[6])) {
                        flag2 = true;
                    }
                }
                // The default must appear among the vars.
                if (!flag2) {
                    return;
                }
                this.OptionType = USIOptionType.Combo;
            }
            else if (array[4].Equals("spin")) {
                // A spin needs 11 tokens: default, min and max, each followed by its value.
                if (array.Length < 11 || !array[5].Equals("default")) {
                    return;
                }
                long num;
                if (!long.TryParse(array[6], out num)) {
                    return;
                }
                this.Val = num;
                this.SendValue = this.Val.ToString();
                // min and max are accepted in either order. If neither order matches, Min and Max
                // stay 0, and only a default of 0 then passes the range check.
                if (array[7].Equals("min") && array[9].Equals("max")) {
                    long num2;
                    if (!long.TryParse(array[8], out num2)) {
                        return;
                    }
                    long num3;
                    if (!long.TryParse(array[10], out num3)) {
                        return;
                    }
                    this.Min = num2;
                    this.Max = num3;
                }
                else if (array[7].Equals("max") && array[9].Equals("min")) {
                    long num4;
                    if (!long.TryParse(array[8], out num4)) {
                        return;
                    }
                    long num5;
                    if (!long.TryParse(array[10], out num5)) {
                        return;
                    }
                    this.Min = num5;
                    this.Max = num4;
                }
                // The line is rejected unless Min ≤ Val ≤ Max. For example, default 256 with min 1
                // and max 1024 passes, while default 0 with min 1 fails.
                if (this.Min > this.Max || this.Val < this.Min || this.Val > this.Max) {
                    return;
                }
                this.OptionType = USIOptionType.Spin;
            }
            else if (array[4].Equals("string") || array[4].Equals("filename")) {
                if (array.Length < 6 || !array[5].Equals("default")) {
                    return;
                }
                this.BoxStr = "";
                // "<empty>" means an empty default. Otherwise the value is cut from the raw line
                // after the first "default ", so spaces inside the value survive the earlier
                // split.
                if (array.Length > 6 && !array[6].Equals("<empty>")) {
                    string text = "default ";
                    int num6 = optionStr.IndexOf(text);
                    if (num6 != -1) {
                        string boxStr = optionStr.Substring(num6 + text.Length);
                        this.BoxStr = boxStr;
                    }
                }
                this.SendValue = this.BoxStr;
                this.OptionType = array[4].Equals("string") ? USIOptionType.String : USIOptionType.Filename;
            }
        }

        /// <summary>
        /// Only meaningful for combo options, since the parser builds ComboStrList only for them.
        /// The comparison is exact and case-sensitive.
        /// </summary>
        public bool IsComboVar(string value) {
            foreach (string str in ComboStrList) {
                if (str.Equals(value))
                    return true;
            }
            return false;
        }
    }
}
