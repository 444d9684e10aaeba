using System;
using System.Collections.Generic;

namespace Shogidokoro
{
	/// <summary>
	/// 将棋エンジン
	/// </summary>
	public class Engine : IComparable<Engine>
	{
		public string Name { get; set; }
		public string Suffix { get; set; }
		public string Author { get; set; }
		public string Path { get; set; }
		public List<USIOption> USIOptionList { get; set; }

		/// <summary>
		/// 全項目が空を作る
		/// </summary>
		public Engine()
		{
			Name = "";
			Suffix = "";
			Author = "";
			Path = "";
			USIOptionList = new List<USIOption>();
		}

		/// <summary>
		/// 全項目を入力
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="suffix">Suffix.</param>
		/// <param name="author">Author.</param>
		/// <param name="path">Path.</param>
		public Engine(string name, string suffix, string author, string path)
		{
			Name = name;
			Suffix = suffix;
			Author = author;
			Path = path;
			USIOptionList = new List<USIOption>();
		}

		/// <summary>
		/// エンジンのパスのみを入力
		/// </summary>
		/// <param name="path">Path.</param>
		public Engine(string path)
		{
			// Name and Author stay null here. NameWithSuffix still works because concatenating
			// null yields just the other part.
			Path = path;
			Suffix = "";
			USIOptionList = new List<USIOption>();
		}

		/// <summary>
		/// エンジンのパスと対局エンジンの追記を入力
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="suffix">Suffix.</param>
		public Engine(string path, string suffix)
		{
			Path = path;
			Suffix = suffix;
			USIOptionList = new List<USIOption>();
		}

		/// <summary>
		/// 対局エンジンの追記以外を複製
		/// </summary>
		/// <param name="engine">Engine.</param>
		/// <param name="suffix">Suffix.</param>
		public Engine(Engine engine, string suffix)
		{
			Name = engine.Name;
			Suffix = suffix;
			Author = engine.Author;
			Path = engine.Path;
			// A fresh list, so adding or removing options on this engine leaves the source
			// engine's list as it was.
			USIOptionList = new List<USIOption>();
			foreach (USIOption usiOption in engine.USIOptionList) {
				USIOptionList.Add(new USIOption(usiOption));
			}
		}

		/// <summary>
		/// 将棋エンジン名とサフィックスを連結したもの
		/// </summary>
		/// <value>The name with suffix.</value>
		public string NameWithSuffix
		{
			get {
				return Name + Suffix;
			}
		}

		/// <summary>
		/// 名前とサフィックスの連結、パスでソートする(IComparableインターフェイス)
		/// </summary>
		/// <returns>The to.</returns>
		/// <param name="engine">Engine.</param>
		public int CompareTo(Engine engine)
		{
			// Example: "Ab"+"c" and "A"+"bc" both give "Abc" and tie, so Path decides.
			int result = NameWithSuffix.CompareTo(engine.NameWithSuffix);
			if (result == 0) {
				// 名前が同じときはパスでソート
				return Path.CompareTo(engine.Path);
			} else  {
				return result;
			}
		}

		/// <summary>
		/// 「name ～ value ～」形式の文字列のリストからUSIオプションを設定する
		/// </summary>
		/// <param name="optionStrList">Option string list.</param>
		public void SetUSIOptionList(List<string> optionStrList)
		{
			USIOptionList.Clear();
			foreach (string optionStr in optionStrList) {
				// words[2] is the option name, so a line needs at least three words, as in the
				// "setoption name X value Y" lines MakeOptionString returns. The value is
				// everything after the first " value ", so it may hold spaces.
				string[] words = optionStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				USIOption usiOption = new USIOption();
				usiOption.Name = words[2];
				string x = " value ";
				int x1 = optionStr.IndexOf(x) + x.Length;
				usiOption.SendValue = optionStr.Substring(x1);
				USIOptionList.Add(usiOption);
			}
		}

		/// <summary>
		/// USI オプション設定
		/// </summary>
		/// <returns>The option list.</returns>
		/// <param name="optionStrList">Option string list.</param>
		public List<USIOption> MakeOptionList(List<string> optionStrList)
		{
			// Builds the options the engine reports and fills in saved values that pass the type
			// and range checks. USIOptionList itself is left unchanged.
			List<USIOption> list = new List<USIOption>();
			bool findPonder = false;
			bool findHash = false;
			foreach (string optionStr in optionStrList) {
				USIOption defaultOption = new USIOption(optionStr);
				// Lines that do not parse are skipped. Buttons are kept without looking up a saved
				// value.
				if (defaultOption.OptionType == USIOptionType.None) {
					// 読み込めなかった
				} else {
					if (defaultOption.OptionType == USIOptionType.Button) {
						list.Add(defaultOption);
					} else {
						// 構成ファイルからデータを取得してみる
						for (int i = 0; i < USIOptionList.Count; i++) {
							USIOption initOption = USIOptionList[i];
							// Only the first saved entry with the same name is used. A failed
							// check breaks out and leaves the engine's default.
							if (initOption.Name.Equals(defaultOption.Name)) {
								long n = 0;
								if (defaultOption.OptionType == USIOptionType.Check
								    && !initOption.SendValue.Equals("true") && !initOption.SendValue.Equals("false")) {
									// 型が一致しない
									break;
								} else if (defaultOption.OptionType == USIOptionType.Combo && !defaultOption.IsComboVar(initOption.SendValue)) {
									// リストにない
									break;
								} else if (defaultOption.OptionType == USIOptionType.Spin && !long.TryParse(initOption.SendValue, out n)) {
									// 型が一致しない
									break;
								} else if (defaultOption.OptionType == USIOptionType.Spin && (n < defaultOption.Min || n > defaultOption.Max)) {
									// 範囲外
									break;
								}
								if (defaultOption.OptionType == USIOptionType.Check) {
									defaultOption.IsOn = initOption.SendValue.Equals("true");
								} else if (defaultOption.OptionType == USIOptionType.Combo 
								          || defaultOption.OptionType == USIOptionType.String
								          || defaultOption.OptionType == USIOptionType.Filename) {
									defaultOption.BoxStr = initOption.SendValue;
								} else if (defaultOption.OptionType == USIOptionType.Spin) {
									// n was set by TryParse in the Spin check above.
									defaultOption.Val = n;
								}
								break;
							}
						}
						// A USI_Ponder or USI_Hash of the wrong type is dropped and its flag stays
						// false. The fallback below may then add a well-formed one from the saved
						// values.
						if (defaultOption.Name.Equals("USI_Ponder")) {
							if (defaultOption.OptionType != USIOptionType.Check) {
								continue;
							}
							findPonder = true;
						}
						if (defaultOption.Name.Equals("USI_Hash")) {
							if (defaultOption.OptionType != USIOptionType.Spin) {
								continue;
							}
							findHash = true;
						}
						list.Add(defaultOption);
					}
				}
			}
			if (!findHash) {
				// USI_Hashを取り出す
				for (int i = 0; i < USIOptionList.Count; i++) {
					USIOption initOption = USIOptionList[i];
					if (initOption.Name.Equals("USI_Hash")) {
						long hash = 0;
						// A saved hash is used only if it parses and lies in 1..99999999. Both
						// fallbacks insert at 0, so [A, B] becomes [USI_Ponder, USI_Hash, A, B].
						if (!long.TryParse(initOption.SendValue, out hash) || hash < 1 || hash > 99999999) {
							break;
						}
						USIOption usiOption = new USIOption("option name USI_Hash type spin default " + hash + " min 1 max 99999999");
						list.Insert(0, usiOption);
						break;
					}
				}
			}
			if (!findPonder) {
				// USI_Ponderを取り出す
				for (int i = 0; i < USIOptionList.Count; i++) {
					USIOption initOption = USIOptionList[i];
					if (initOption.Name.Equals("USI_Ponder")) {
						USIOption usiOption = new USIOption("option name USI_Ponder type check default " + initOption.SendValue);
						// A saved value that does not yield a check option is skipped.
						if (usiOption.OptionType != USIOptionType.Check) {
							break;
						}
						list.Insert(0, usiOption);
						break;
					}
				}
			}
			return list;
		}

		/// <summary>
		/// USI オプション設定
		/// </summary>
		/// <returns>The option string.</returns>
		/// <param name="optionStrList">Option string list.</param>
		public List<string> MakeOptionString(List<string> optionStrList)
		{
			// Unlike MakeOptionList, this consumes USIOptionList. Matched entries are removed and
			// the list is replaced at the end, so saved options the engine no longer reports are
			// dropped.
			List<string> retList = new List<string>();
			// 新しい構成ファイル
			List<USIOption> newOptionList = new List<USIOption>();
			bool findPonder = false;
			bool findHash = false;
			foreach (string optionStr in optionStrList) {
				USIOption defaultOption = new USIOption(optionStr);
				if (defaultOption.OptionType == USIOptionType.None) {
					// 読み込めなかった
				} else if (defaultOption.OptionType == USIOptionType.Button) {
					// Button
				} else {
					bool found = false;
					// 構成ファイルからデータを取得してみる
					for (int i = 0; i < USIOptionList.Count; i++) {
						USIOption initOption = USIOptionList[i];
						if (initOption.Name.Equals(defaultOption.Name)) {
							long n = 0;
							if (defaultOption.OptionType == USIOptionType.Check
							    && !initOption.SendValue.Equals("true") && !initOption.SendValue.Equals("false")) {
								// 型が一致しない
								break;
							} else if (defaultOption.OptionType == USIOptionType.Combo && !defaultOption.IsComboVar(initOption.SendValue)) {
								// リストにない
								break;
							} else if (defaultOption.OptionType == USIOptionType.Spin && !long.TryParse(initOption.SendValue, out n)) {
								// 型が一致しない
								break;
							} else if (defaultOption.OptionType == USIOptionType.Spin && (n < defaultOption.Min || n > defaultOption.Max)) {
								// 範囲外
								break;
							}
							// The saved option replaces the default so its SendValue is sent.
							// Removing it keeps a later option of the same name from matching it
							// again.
							defaultOption = initOption;
							USIOptionList.RemoveAt(i);
							found = true;
							break;
						}
					}
					if (defaultOption.Name.Equals("USI_Ponder")) {
						// A wrong-typed USI_Ponder or USI_Hash is dropped only when no saved value
						// replaced it.
						if (!found && defaultOption.OptionType != USIOptionType.Check) {
							continue;
						}
						findPonder = true;
					}
					if (defaultOption.Name.Equals("USI_Hash")) {
						if (!found && defaultOption.OptionType != USIOptionType.Spin) {
							continue;
						}
						findHash = true;
					}
					newOptionList.Add(defaultOption);
					retList.Add("setoption name " + defaultOption.Name + " value " + defaultOption.SendValue);
				}
			}
			if (!findHash) {
				// USI_Hashを取り出す
				for (int i = 0; i < USIOptionList.Count; i++) {
					USIOption initOption = USIOptionList[i];
					if (initOption.Name.Equals("USI_Hash")) {
						long hash = 0;
						if (!long.TryParse(initOption.SendValue, out hash) || hash < 1 || hash > 99999999) {
							break;
						}
						USIOptionList.RemoveAt(i);
						newOptionList.Insert(0, initOption);
						retList.Insert(0, "setoption name USI_Hash value " + hash);
						findHash = true;
						break;
					}
				}
				// If USI_Hash is neither reported nor validly saved, it falls back to 256.
				if (!findHash) {
					// 見つからない
					USIOption usiOption = new USIOption("option name USI_Hash type spin default 256 min 1 max 99999999");
					newOptionList.Insert(0, usiOption);
					retList.Insert(0, "setoption name USI_Hash value 256");
				}
			}
			if (!findPonder) {
				// USI_Ponderを取り出す
				for (int i = 0; i < USIOptionList.Count; i++) {
					USIOption initOption = USIOptionList[i];
					if (initOption.Name.Equals("USI_Ponder")) {
						// A saved USI_Ponder is accepted only as "true" or "false"; otherwise it
						// defaults to true.
						if (!initOption.SendValue.Equals("true") && !initOption.SendValue.Equals("false")) {
							break;
						}
						newOptionList.Insert(0, initOption);
						retList.Insert(0, "setoption name USI_Ponder value " + initOption.SendValue);
						findPonder = true;
						break;
					}
				}
				if (!findPonder) {
					// 見つからない
					USIOption usiOption = new USIOption("option name USI_Ponder type check default true");
					newOptionList.Insert(0, usiOption);
					retList.Insert(0, "setoption name USI_Ponder value true");
				}
			}
			USIOptionList = newOptionList;
			return retList;
		}
	}
}
