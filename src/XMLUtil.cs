/*
 * Reads and writes the program's XML settings files and its game-analysis files. Shogidokoro.xml
 * holds a flat list of named preference elements, Engine.xml a nested tree of engines and options,
 * GameResult.xml a list of game records, and an analysis file one game with per-move analysis
 * entries. Each save builds a new XmlDocument through AppendElement and AppendElementAndText,
 * attaches one root element last, and writes it out. The three preference saves write the same
 * document to the startup folder and then to the local user data folder. The loads read only the
 * startup-folder copies, walk child elements by name, and swallow exceptions, so missing or
 * unreadable values leave the existing settings in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Shogidokoro
{
    /// <summary>
    /// Every member is static and works only on the XmlDocument, objects, lists and files passed to
    /// it, so no state is kept between calls. LoadPreference writes into the MainForm's preference
    /// objects and lists without creating them, so those must already exist when it runs.
    /// </summary>
    internal static class XMLUtil
    {
        //======================================================================
        /// <summary>
        /// Xmlファイルに文字列を出力します。
        /// </summary>
        /// <param name="document">Xmlドキュメント</param>
        /// <param name="parentElem">親ノード</param>
        /// <param name="elemName">出力するElement名</param>
        /// <param name="innerText">出力する文字列</param>
        //======================================================================
        private static void AppendElementAndText(XmlDocument document, XmlNode parentElem, string elemName, string innerText)
        {
            // Both new nodes must come from document, which must also own parentElem, because
            // XmlNode.AppendChild rejects a node created by a different XmlDocument.
            XmlElement childElem = document.CreateElement(elemName);
            // Each value is stored as the element's only text child, and the load methods read it
            // back through InnerText. For example, elemName "boardNum" with innerText "3" produces
            // <boardNum>3</boardNum>.
            XmlText childText = document.CreateTextNode(innerText);
            // parentElem may be a root element that has not yet been added to the document, as it
            // is in every save method here, so children can be attached before the root joins the
            // document.
            parentElem.AppendChild(childElem);
            childElem.AppendChild(childText);
        }

        //======================================================================
        /// <summary>
        /// Xmlファイルにエレメントを出力します。
        /// </summary>
        /// <param name="document">Xmlドキュメント</param>
        /// <param name="parentElem">親ノード</param>
        /// <param name="elemName">出力するElement名</param>
        /// <returns>出力したエレメント</returns>
        //======================================================================
        private static XmlElement AppendElement(XmlDocument document, XmlNode parentElem, string elemName)
        {
            // Creates an empty container element under parentElem and returns it, so callers can
            // nest further children under it; SaveEngine uses this for engine and option elements.
            XmlElement childElem = document.CreateElement(elemName);
            parentElem.AppendChild(childElem);
            return childElem;
        }

        //======================================================================
        /// <summary>
        /// エンジンの設定情報をロードする
        /// </summary>
        /// <param name="parent">親ノード</param>
        //======================================================================
        private static void LoadEngine(XmlNode parent, List<Engine> engineList, Engine engine, USIOption option)
        {
            //--------------------------------------------------------------
            // Engine.xmlからEngineの設定情報をロードします。
            //--------------------------------------------------------------
            for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling)
            {
                // One method handles all three levels of Engine.xml. At list level only engineList
                // is set; inside an engine element engineList and engine are set; inside an option
                // element only option is set. Only element children are handled, so comments and
                // other non-element nodes between elements are skipped.
                if (node.NodeType == XmlNodeType.Element)
                {
                    // The try covers one child at a time. A failure on one element, such as a name
                    // element met while engine is null, so that the assignment throws, skips only
                    // that element, and the loop continues with the next sibling.
                    try
                    {
                        // String.Equals here compares ordinally and case-sensitively, so an
                        // element spelled <Engine> or <ENGINE> matches no branch and is ignored
                        // without error.
                        if (node.Name.Equals("engineList"))
                        {
                            // エンジンリスト
                            LoadEngine(node, engineList, null, null);
                        }
                        else if (node.Name.Equals("engine"))
                        {
                            // エンジン
                            Engine engineTmp = new Engine();
                            // The recursive call fills engineTmp from its child elements before it
                            // is added. Failures inside that call are caught per child there, so
                            // the engine is still added when some fields fail to load; those
                            // fields keep whatever a new Engine starts with.
                            LoadEngine(node, engineList, engineTmp, null);
                            // Engines are appended in file order, after any already in the list.
                            // LoadPreference sorts the list once the whole file has been read.
                            engineList.Add(engineTmp);
                        }
                        else if (node.Name.Equals("name"))
                        {
                            // エンジン名
                            engine.Name = node.InnerText;
                        }
                        else if (node.Name.Equals("suffix"))
                        {
                            // エンジン名のsuffix
                            engine.Suffix = node.InnerText;
                        }
                        else if (node.Name.Equals("author"))
                        {
                            // エンジンの作者名
                            engine.Author = node.InnerText;
                        }
                        else if (node.Name.Equals("path"))
                        {
                            // エンジンへのパス
                            engine.Path = node.InnerText;
                        }
                        else if (node.Name.Equals("option"))
                        {
                            // オプション
                            USIOption optionTmp = new USIOption();
                            // Options are read with engineList and engine passed as null. An
                            // engine-level element found inside an option therefore has no target,
                            // throws, and is skipped instead of changing the enclosing engine.
                            LoadEngine(node, null, null, optionTmp);
                            // USIOptionList must already exist on the Engine, since only the
                            // option object is created here. Each option element adds one entry,
                            // so an option name repeated in the file produces repeated entries.
                            engine.USIOptionList.Add(optionTmp);
                        }
                        else if (node.Name.Equals("optionName"))
                        {
                            // オプション名
                            option.Name = node.InnerText;
                        }
                        else if (node.Name.Equals("optionValue"))
                        {
                            // オプションの値
                            option.SendValue = node.InnerText;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        //======================================================================
        /// <summary>
        /// エンジンの設定情報を保存する
        /// </summary>
        //======================================================================
        private static void SaveEngine(XmlDocument doc, List<Engine> engineList)
        {
            //------------------------------------------------------------------
            //	Engine.xmlファイルにエンジンの設定情報を保存します。
            //------------------------------------------------------------------
            XmlElement engineListElem = doc.CreateElement("engineList");
            // Writes one engine element per list entry, in list order. Each engine element always
            // gets name, suffix, author and path, plus one option element per USI option. An empty
            // list produces an empty engineList root, which LoadEngine reads back as no engines.
            foreach (Engine engine in engineList)
            {
                // エンジンの情報
                XmlElement engineElem = AppendElement(doc, engineListElem, "engine");
                // These element names must match the strings LoadEngine compares against. Renaming
                // one side alone makes that field stop loading, with no error shown.
                AppendElementAndText(doc, engineElem, "name", engine.Name);
                AppendElementAndText(doc, engineElem, "suffix", engine.Suffix);
                AppendElementAndText(doc, engineElem, "author", engine.Author);
                AppendElementAndText(doc, engineElem, "path", engine.Path);

                // オプション情報
                foreach (USIOption option in engine.USIOptionList)
                {
                    // Options are nested under their engine element, which is why LoadEngine
                    // recurses into each option element with a new USIOption.
                    XmlElement optionElem = AppendElement(doc, engineElem, "option");
                    AppendElementAndText(doc, optionElem, "optionName", option.Name);
                    // On load, optionName goes back into Name and optionValue into SendValue, so
                    // this pair keeps one option's name and value together.
                    AppendElementAndText(doc, optionElem, "optionValue", option.SendValue);
                }
            }

            // 文書ノードに追加のノードを追加する
            doc.AppendChild(engineListElem);
        }

        //======================================================================
        /// <summary>
        /// エンジンの設定ファイルを保存する
        /// </summary>
        //======================================================================
        public static void SaveEnginePreference(List<Engine> engineList)
        {
            // A new document is needed for each save, because SaveEngine appends engineList as the
            // document element and an XmlDocument accepts only one document element. Reusing a
            // filled document would throw.
            XmlDocument doc = new XmlDocument();
            SaveEngine(doc, engineList);
            // エンジンの環境設定の保存
            string filePath = Path.Combine(Application.StartupPath, "Engine.xml");
            // LoadPreference reads this startup-folder copy. XmlDocument.Save replaces any
            // existing file at the path.
            doc.Save(filePath);
            // ユーザーフォルダにエンジンの環境設定の保存
            filePath = Path.Combine(Application.LocalUserAppDataPath, "Engine.xml");
            // The same document is then written to the per-user local application data folder.
            // Nothing here catches exceptions, so if the first save fails the second is not
            // attempted and the exception reaches the caller.
            doc.Save(filePath);
        }

        /// <summary>
        /// Returns the text of the language element in Shogidokoro.xml without touching any
        /// MainForm state. It returns an empty string when the file is missing, contains no
        /// language element, or cannot be loaded or walked.
        /// </summary>
        public static string LoadLanguagePreference()
        {
            string lang = "";
            // Only the startup-folder copy is read, even though the save methods also write a copy
            // to the user data folder.
            string filePath = Path.Combine(Application.StartupPath, "Shogidokoro.xml");

            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    // Load parses the whole file first, so malformed XML throws here, the catch
                    // runs, and lang stays empty.
                    doc.Load(filePath);
                    // The root is taken to be doc.FirstChild, and the foreach casts each child to
                    // XmlElement. A child that is not an element throws InvalidCastException, and
                    // the catch then returns whatever lang holds at that point.
                    foreach (XmlElement preferenceElem in doc.FirstChild)
                    {
                        if (preferenceElem.Name.Equals("language"))
                        {
                            // 言語
                            lang = preferenceElem.InnerText;
                            // Reading stops at the first language element, so later duplicates are
                            // ignored. In LoadPreference, by contrast, each duplicate overwrites
                            // the previous value, so the last one wins.
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return lang;
        }

        //======================================================================
        /// <summary>
        /// このアプリケーションの環境設定をロードする
        /// </summary>
        /// <param name="mainForm">メインフォーム</param>
        //======================================================================
        public static void LoadPreference(MainForm mainForm)
        {
            // These locals alias the MainForm's preference objects, so each assignment below
            // changes the live settings directly. Nothing is copied and nothing is reset before
            // reading, so any element absent from the file leaves the value already held. The one
            // exception is tournamentParticipantPath, which adds rather than replaces: each
            // occurrence is appended to ParticipantPathList after any paths already there.
            ViewPref viewPref = mainForm.viewPref;
            OpenSavePref openSavePref = mainForm.openSavePref;
            MatchPref matchPref = mainForm.matchPref;
            ServerMatchPref serverMatchPref = mainForm.serverMatchPref;
            ServerMatchPref serverMatchFloodgatePref = mainForm.serverMatchFloodgatePref;
            P2PMatchPref p2pMatchPref = mainForm.p2pMatchPref;
            TournamentPref tournamentPref = mainForm.tournamentPref;
            TimePref timePref = mainForm.timePref;
            MatchOptionPref matchOptionPref = mainForm.matchOptionPref;
            AutoSavePref autoSavePref = mainForm.autoSavePref;
            ProblemPref problemPref = mainForm.problemPref;
            ProblemPref analyzePref = mainForm.analyzePref;
            AnalyzeGamePref analyzeGamePref = mainForm.analyzeGamePref;
            MakeGamePref makeGamePref = mainForm.makeGamePref;

            //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
            // Shogidokoro.xmlからこのアプリケーションの設定情報を読み込みます。
            //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++

            string filePathPref = Path.Combine(Application.StartupPath, "Shogidokoro.xml");

            // A missing file is not an error. The three blocks below are independent, and each
            // checks its own file and catches its own exceptions, so a damaged Shogidokoro.xml
            // does not stop Engine.xml or GameResult.xml from loading.
            if (File.Exists(filePathPref))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    // Load parses the whole file before any setting is touched. Malformed XML
                    // throws here, the catch skips the entire preferences block, and every setting
                    // stays as it was.
                    doc.Load(filePathPref);
                    // Unlike LoadEngine, this try wraps the whole loop. The first element whose
                    // text fails to parse ends the loop: settings read before it keep their new
                    // values, and no later element is read. For example, a windowSize of "800"
                    // with no comma splits into one part, so wh[1] throws.
                    foreach (XmlElement preferenceElem in doc.FirstChild)
                    {
                        // Each branch matches one element name written by SavePreference and
                        // converts the text the same way it was written. Ints use int.Parse and
                        // booleans use bool.Parse, which accepts the "True" or "False" that
                        // bool.ToString writes. Enums are cast from the parsed int, so a number
                        // outside an enum's members loads without error as an undefined value.
                        if (preferenceElem.Name.Equals("windowLocation"))
                        {
                            // ウィンドウの位置
                            string[] xy = preferenceElem.InnerText.Split(',');
                            // The value is stored as "X,Y"; for example, "120,80" splits into
                            // "120" and "80" and gives Point(120, 80). The location is applied as
                            // stored and is checked against the screens only once the size is
                            // known.
                            mainForm.DesktopLocation = new System.Drawing.Point(int.Parse(xy[0]), int.Parse(xy[1]));
                        }
                        else if (preferenceElem.Name.Equals("windowSize"))
                        {
                            // ウィンドウのサイズ
                            string[] wh = preferenceElem.InnerText.Split(',');
                            // SavePreference writes windowLocation before windowSize. When a saved
                            // file is read, the location is therefore already set when this runs,
                            // and the screen check below sees the stored location together with
                            // the new size.
                            mainForm.Size = new System.Drawing.Size(int.Parse(wh[0]), int.Parse(wh[1]));
                            // ScreenUtil receives the current location, the new size and a fixed
                            // point, and its result replaces the location. If a hand-edited file
                            // puts windowLocation after windowSize, that later location is applied
                            // without this check.
                            mainForm.DesktopLocation = ScreenUtil.ResetWindowLocationIfOutOfScreen(mainForm.DesktopLocation, mainForm.Size, new System.Drawing.Point(0, 0));
                        }
                        else if (preferenceElem.Name.Equals("isWindowMaximized"))
                        {
                            // ウィンドウの最大化
                            if (bool.Parse(preferenceElem.InnerText))
                            {
                                // Only true changes the state; false leaves WindowState as it is
                                // rather than forcing Normal. In the saved element order the
                                // location and size are set before this line runs.
                                mainForm.WindowState = FormWindowState.Maximized;
                            }
                        }
                        else if (preferenceElem.Name.Equals("nameTimePanelWidth"))
                        {
                            // 残り時間パネルの幅
                            viewPref.NameTimePanelWidth = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("debugWindowLocation"))
                        {
                            // 思考デバッグウィンドウの位置
                            string[] xy = preferenceElem.InnerText.Split(',');
                            // As with the main window, the debug window location is set first and
                            // corrected when debugWindowSize follows. Here both values are stored
                            // in viewPref and are not applied to a form.
                            viewPref.DebugWindowLocation = new System.Drawing.Point(int.Parse(xy[0]), int.Parse(xy[1]));
                        }
                        else if (preferenceElem.Name.Equals("debugWindowSize"))
                        {
                            // 思考デバッグウィンドウのサイズ
                            string[] wh = preferenceElem.InnerText.Split(',');
                            viewPref.DebugWindowSize = new System.Drawing.Size(int.Parse(wh[0]), int.Parse(wh[1]));
                            // Each window passes its own fixed point to ScreenUtil: (0,0) for the
                            // main window, (50,50) here, (560,300) for the tournament window and
                            // (520,340) for the game analysis window.
                            viewPref.DebugWindowLocation = ScreenUtil.ResetWindowLocationIfOutOfScreen(viewPref.DebugWindowLocation, viewPref.DebugWindowSize, new System.Drawing.Point(50, 50));
                        }
                        else if (preferenceElem.Name.Equals("tournamentWindowLocation"))
                        {
                            // 大会のウィンドウの位置
                            string[] xy = preferenceElem.InnerText.Split(',');
                            viewPref.TournamentWindowLocation = new System.Drawing.Point(int.Parse(xy[0]), int.Parse(xy[1]));
                        }
                        else if (preferenceElem.Name.Equals("tournamentWindowSize"))
                        {
                            // 大会のウィンドウのサイズ
                            string[] wh = preferenceElem.InnerText.Split(',');
                            viewPref.TournamentWindowSize = new System.Drawing.Size(int.Parse(wh[0]), int.Parse(wh[1]));
                            // The same location-then-size order applies, so the tournament window
                            // location is checked only once its size element has been read.
                            viewPref.TournamentWindowLocation = ScreenUtil.ResetWindowLocationIfOutOfScreen(viewPref.TournamentWindowLocation, viewPref.TournamentWindowSize, new System.Drawing.Point(560, 300));
                        }
                        else if (preferenceElem.Name.Equals("tournamentWindowRounds"))
                        {
                            // 大会のウィンドウの表示ラウンド数
                            viewPref.TournamentWindowRounds = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameWindowLocation"))
                        {
                            // 棋譜解析ウィンドウの位置
                            string[] xy = preferenceElem.InnerText.Split(',');
                            viewPref.AnalyzeGameWindowLocation = new System.Drawing.Point(int.Parse(xy[0]), int.Parse(xy[1]));
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameWindowSize"))
                        {
                            // 棋譜解析ウィンドウのサイズ
                            string[] wh = preferenceElem.InnerText.Split(',');
                            viewPref.AnalyzeGameWindowSize = new System.Drawing.Size(int.Parse(wh[0]), int.Parse(wh[1]));
                            // The game analysis window follows the same pattern, and both of its
                            // values stay in viewPref.
                            viewPref.AnalyzeGameWindowLocation = ScreenUtil.ResetWindowLocationIfOutOfScreen(viewPref.AnalyzeGameWindowLocation, viewPref.AnalyzeGameWindowSize, new System.Drawing.Point(520, 340));
                        }
                        else if (preferenceElem.Name.Equals("gameResultWindowLocation"))
                        {
                            // 対局結果のウィンドウの位置
                            string[] xy = preferenceElem.InnerText.Split(',');
                            viewPref.GameResultWindowLocation = new System.Drawing.Point(int.Parse(xy[0]), int.Parse(xy[1]));
                        }
                        else if (preferenceElem.Name.Equals("gameResultWindowSize"))
                        {
                            // 対局結果のウィンドウのサイズ
                            string[] wh = preferenceElem.InnerText.Split(',');
                            // The game result window has no screen check. Its location and size
                            // are stored exactly as read, whatever order the two elements appear
                            // in.
                            viewPref.GameResultWindowSize = new System.Drawing.Size(int.Parse(wh[0]), int.Parse(wh[1]));
                        }
                        else if (preferenceElem.Name.Equals("isGameResultAscend"))
                        {
                            // 対局結果の昇り降りの向き
                            viewPref.IsGameResultAscend = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("sortColumn"))
                        {
                            // 対局結果のソートカラム
                            viewPref.SortColumn = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("kifuType"))
                        {
                            // 保存する棋譜のタイプ
                            viewPref.KifuType = (KifuType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("gameResultLimitCount"))
                        {
                            // 対局結果の上限件数
                            viewPref.GameResultLimitCount = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("highlightLastMove"))
                        {
                            // 直前の移動先をハイライトで示す
                            viewPref.HighlightLastMove = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("animateMove"))
                        {
                            // アニメーション有効
                            viewPref.AnimateMove = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("hideEngineInfo"))
                        {
                            // エンジンの情報表示
                            viewPref.HideEngineInfo = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("saveScoreAndPvAsComment"))
                        {
                            // スコアと読み筋をコメント化
                            viewPref.SaveScoreAndPvAsComment = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("reverseGoteScore"))
                        {
                            // 後手のスコアを反転
                            viewPref.ReverseGoteScore = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("infoViewLocation"))
                        {
                            // 情報表示欄の向き
                            viewPref.InfoViewLocation = (InfoViewLocation)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("digitGroup"))
                        {
                            // 桁で区切る
                            viewPref.DigitGroup = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("makeGraphFromComment"))
                        {
                            // コメント構造化
                            viewPref.MakeGraphFromComment = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("convertPvFormatInComment"))
                        {
                            // 読み筋の形式を変更
                            viewPref.ConvertPvFormatInComment = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("floodgateNormalTime"))
                        {
                            // サーバー-CSAプロトコル-floodgateの通常対局の持ち時間
                            viewPref.FloodgateNormalTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("floodgateNormalIncrement"))
                        {
                            // サーバー-CSAプロトコル-floodgateの通常対局の考慮時間(秒読み加算)
                            viewPref.FloodgateNormalIncrement = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("playKomaoto"))
                        {
                            // 駒音を有効
                            viewPref.PlayKomaoto = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("komaotoNum"))
                        {
                            // 駒音の番号
                            viewPref.KomaotoNum = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("playByoyomiVoice"))
                        {
                            // 秒読みの音声を有効
                            viewPref.PlayByoyomiVoice = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("komaType"))
                        {
                            // 駒の種類
                            viewPref.KomaType = (KomaType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("boardNum"))
                        {
                            // 盤の種類
                            viewPref.BoardNum = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("replaySpeed"))
                        {
                            // リプレイ速度
                            viewPref.ReplaySpeed = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("language"))
                        {
                            // 言語
                            viewPref.Language = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("savedFileEncoding"))
                        {
                            // 棋譜のエンコーディング
                            viewPref.SavedFileEncoding = System.Text.Encoding.GetEncoding(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("clearLog"))
                        {
                            // 対局開始時にログをクリアする
                            viewPref.ClearLog = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("openGameDir"))
                        {
                            // 棋譜を開くフォルダ
                            openSavePref.openGameDir = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("saveGameDir"))
                        {
                            // 棋譜を保存するフォルダ
                            openSavePref.saveGameDir = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("openGameAnalysisDir"))
                        {
                            // 棋譜解析ファイルを開くフォルダ
                            openSavePref.openGameAnalysisDir = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("saveGameAnalysisDir"))
                        {
                            // 棋譜解析ファイルを保存するフォルダ
                            openSavePref.saveGameAnalysisDir = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("saveImageDir"))
                        {
                            // 局面画像を保存するフォルダ
                            openSavePref.saveImageDir = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("sentePlayerType"))
                        {
                            // 先手の手番
                            matchPref.SenteHumanEngine.PlayerType = (PlayerType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("senteHumanName"))
                        {
                            // 先手の名前
                            matchPref.SenteHumanEngine.HumanName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("senteEnginePath"))
                        {
                            // 先手のエンジン
                            matchPref.SenteHumanEngine.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("gotePlayerType"))
                        {
                            // 後手の手番
                            matchPref.GoteHumanEngine.PlayerType = (PlayerType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("goteHumanName"))
                        {
                            // 後手の名前
                            matchPref.GoteHumanEngine.HumanName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("goteEnginePath"))
                        {
                            // 後手のエンジン
                            matchPref.GoteHumanEngine.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("resetPosition"))
                        {
                            // 初期局面
                            matchPref.ResetPosition = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("teaiwari"))
                        {
                            // 手合割
                            matchPref.Teaiwari = (Teaiwari)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("isSeries"))
                        {
                            // 連続対局
                            matchPref.IsSeries = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("seriesGames"))
                        {
                            // 連続対局の回数
                            matchPref.SeriesGames = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("alternateTurn"))
                        {
                            // 連続対局の先後入替
                            matchPref.AlternateTurn = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverPlayerType"))
                        {
                            // サーバー-CSAプロトコルの手番
                            serverMatchPref.HumanEngine.PlayerType = (PlayerType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverEnginePath"))
                        {
                            // サーバー-CSAプロトコルのエンジン
                            serverMatchPref.HumanEngine.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("serverHostName"))
                        {
                            // サーバー-CSAプロトコルのホスト名
                            serverMatchPref.HostName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("serverLoginName"))
                        {
                            // サーバー-CSAプロトコルのログイン名
                            serverMatchPref.LoginName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("serverPassword"))
                        {
                            // サーバー-CSAプロトコルのパスワード
                            string str = CryptUtil.Decrypt(preferenceElem.InnerText);
                            // The stored text is the output of CryptUtil.Crypt from
                            // SavePreference, and it is turned back here with CryptUtil.Decrypt.
                            // If Decrypt throws, Password keeps its value and, because the try
                            // encloses the whole loop, no later element is read.
                            serverMatchPref.Password = str;
                        }
                        else if (preferenceElem.Name.Equals("serverSavePassword"))
                        {
                            // サーバー-CSAプロトコルのパスワードを保存する
                            serverMatchPref.SavePassword = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgatePlayerType"))
                        {
                            // サーバー-CSAプロトコル-floodgateの手番
                            serverMatchFloodgatePref.HumanEngine.PlayerType = (PlayerType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateEnginePath"))
                        {
                            // サーバー-CSAプロトコル-floodgateのエンジン
                            serverMatchFloodgatePref.HumanEngine.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateHostName"))
                        {
                            // サーバー-CSAプロトコル-floodgateのホスト名
                            serverMatchFloodgatePref.HostName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateLoginName"))
                        {
                            // サーバー-CSAプロトコル-floodgateのログイン名
                            serverMatchFloodgatePref.LoginName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgatePassword"))
                        {
                            // サーバー-CSAプロトコル-floodgateのパスワード
                            string str = CryptUtil.Decrypt(preferenceElem.InnerText);
                            // This is the same round trip as serverPassword, applied to the
                            // floodgate server settings, which are a second ServerMatchPref
                            // instance with their own password.
                            serverMatchFloodgatePref.Password = str;
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateSavePassword"))
                        {
                            // サーバー-CSAプロトコル-floodgateのパスワードを保存する
                            serverMatchFloodgatePref.SavePassword = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateLogoutWhenRejected"))
                        {
                            // サーバー-CSAプロトコル-floodgateの拒否のとき、ログアウトする
                            serverMatchFloodgatePref.FloodgateLogoutWhenRejected = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateUseNormalTime"))
                        {
                            // サーバー-CSAプロトコル-floodgateの通常対局の持ち時間を使う
                            serverMatchFloodgatePref.FloodgateUseNormalTime = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateAvailableTime"))
                        {
                            // サーバー-CSAプロトコル-floodgateの通常対局の持ち時間(秒)
                            serverMatchFloodgatePref.FloodgateAvailableTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateByoIncTime"))
                        {
                            // サーバー-CSAプロトコル-floodgateの通常対局の考慮時間(秒読みまたは加算)(秒)
                            serverMatchFloodgatePref.FloodgateByoIncTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("serverFloodgateUseByoyomi"))
                        {
                            // サーバー-CSAプロトコル-floodgateの通常対局が秒読みの場合(細分)
                            serverMatchFloodgatePref.FloodgateUseByoyomi = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("p2pPlayerType"))
                        {
                            // 直接対局の手番
                            p2pMatchPref.HumanEngine.PlayerType = (PlayerType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("p2pEnginePath"))
                        {
                            // 直接対局のエンジン
                            p2pMatchPref.HumanEngine.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("p2pIsServer"))
                        {
                            // The value is read back from the p2pIsServer element that
                            // SavePreference writes from IsServer, so the text must be one
                            // bool.Parse accepts. As with every branch, a missing element leaves
                            // IsServer unchanged.
                            p2pMatchPref.IsServer = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("p2pIsFirstSente"))
                        {
                            // 直接対局の手番(True:先手、False:後手)
                            p2pMatchPref.IsFirstSente = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("p2pHostName"))
                        {
                            // 直接対局のホストのアドレス
                            p2pMatchPref.HostName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("p2pLoginName"))
                        {
                            // 直接対局のログイン名
                            p2pMatchPref.LoginName = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("p2pUseEngineNameAsLoginName"))
                        {
                            // 直接対局のログイン名にエンジン名を使う
                            p2pMatchPref.UseEngineNameAsLoginName = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("p2pIsSeries"))
                        {
                            // 直接対局の連続対局
                            p2pMatchPref.IsSeries = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("p2pSeriesGames"))
                        {
                            // 直接対局の連続対局の回数
                            p2pMatchPref.SeriesGames = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("p2pAlternateTurn"))
                        {
                            // 直接の連続対局の先後入替
                            p2pMatchPref.AlternateTurn = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("tournamentIsRoundRobin"))
                        {
                            // 大会の総当たり形式
                            tournamentPref.IsRoundRobin = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("tournamentGauntletEngineName"))
                        {
                            // 大会のGauntletエンジン名
                            tournamentPref.GauntletEngine.Name = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("tournamentGauntletEnginePath"))
                        {
                            // 大会のGauntletエンジンパス
                            tournamentPref.GauntletEngine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("tournamentParticipantPath"))
                        {
                            // 大会の挑戦者エンジンパス
                            tournamentPref.ParticipantPathList.Add(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("tournamentSeriesGames"))
                        {
                            // 大会の連続対局の回数
                            tournamentPref.SeriesGames = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("availableTime"))
                        {
                            // 持ち時間
                            timePref.AvailableTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("byoyomiTime"))
                        {
                            // 秒読み
                            timePref.ByoyomiTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("incrementTime"))
                        {
                            // フィッシャールール
                            timePref.IncrementTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("isByoyomi"))
                        {
                            // 秒読みの場合
                            timePref.IsByoyomi = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("adjudicateDraw"))
                        {
                            // 引き分け手数
                            matchOptionPref.AdjudicateDraw = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("drawMoves"))
                        {
                            // 引き分けまでの手数
                            matchOptionPref.DrawMoves = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("loseTimeout"))
                        {
                            // 時間切れで負け
                            matchOptionPref.LoseTimeout = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("isAutoSave"))
                        {
                            // 対局の自動保存
                            autoSavePref.IsAutoSave = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("autoSavePath"))
                        {
                            // 対局の保存パス
                            autoSavePref.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("autoSaveKifuType"))
                        {
                            // 対局の保存棋譜の種類
                            autoSavePref.KifuType = (KifuType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemEnginePath"))
                        {
                            // 問題作成のエンジンパス
                            problemPref.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("problemIsInfinite"))
                        {
                            // 問題作成が無限
                            problemPref.IsInfinite = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemLimitTime"))
                        {
                            // 問題作成の時間
                            problemPref.LimitTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemSearchPath"))
                        {
                            // 問題作成の探索パス
                            problemPref.SearchPath = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("problemSearchSubfolders"))
                        {
                            // 問題作成のサブフォルダー検索
                            problemPref.SearchSubfolders = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemIsCSA"))
                        {
                            // 問題作成の対象棋譜(CSA形式)
                            problemPref.IsCSA = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemIsKIF"))
                        {
                            // 問題作成の対象棋譜(KIF形式)
                            problemPref.IsKIF = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemIsKI2"))
                        {
                            // 問題作成の対象棋譜(KI2形式)
                            problemPref.IsKI2 = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemIsBOD"))
                        {
                            // 問題作成の対象棋譜(BOD形式)
                            problemPref.IsBOD = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemIsPSN"))
                        {
                            // 問題作成の対象棋譜(PSN形式)
                            problemPref.IsPSN = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemSavedType"))
                        {
                            // 問題棋譜の保存形式
                            problemPref.SavedType = (KifuType)int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("problemDontOverwrite"))
                        {
                            // 問題作成の棋譜ファイルを上書きしない
                            problemPref.DontOverwrite = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeEnginePath"))
                        {
                            // 解析の指し手認識でのエンジンパス
                            analyzePref.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("analyzeIsInfinite"))
                        {
                            // 解析の指し手認識での無限連続
                            analyzePref.IsInfinite = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeLimitTime"))
                        {
                            // 解析の指し手認識での連続時間
                            analyzePref.LimitTime = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameEnginePath"))
                        {
                            // 対局棋譜の解析でのエンジンパス
                            analyzeGamePref.Engine.Path = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameTimePerMove"))
                        {
                            // 対局棋譜の解析での１手に掛ける時間
                            analyzeGamePref.TimePerMove = int.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameFromStartingPosition"))
                        {
                            // 対局棋譜の解析の開始局面
                            analyzeGamePref.FromStartingPosition = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameSearchPath"))
                        {
                            // 対局棋譜の解析での探索パス
                            analyzeGamePref.SearchPath = preferenceElem.InnerText;
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameSearchSubfolders"))
                        {
                            // 対局棋譜の解析でのサブフォルダー検索
                            analyzeGamePref.SearchSubfolders = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameIsCSA"))
                        {
                            // 対局棋譜の解析での対象棋譜(CSA形式)
                            analyzeGamePref.IsCSA = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameIsKIF"))
                        {
                            // 対局棋譜の解析での対象棋譜(KIF形式)
                            analyzeGamePref.IsKIF = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameIsKI2"))
                        {
                            // 対局棋譜の解析での対象棋譜(KI2形式)
                            analyzeGamePref.IsKI2 = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameIsPSN"))
                        {
                            // 対局棋譜の解析での対象棋譜(PSN形式)
                            analyzeGamePref.IsPSN = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("analyzeGameDontOverwrite"))
                        {
                            // 対局棋譜の解析の棋譜ファイルを上書きしない
                            analyzeGamePref.DontOverwrite = bool.Parse(preferenceElem.InnerText);
                        }
                        else if (preferenceElem.Name.Equals("makeGameBranch"))
                        {
                            // 変化としてコメントを作る
                            makeGamePref.MakeBranch = bool.Parse(preferenceElem.InnerText);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            //+++++++++++++++++++++++++++++++++++
            // Engine.xmlからエンジンの設定を読み込みます。
            //+++++++++++++++++++++++++++++++++++

            string filePathEngine = Path.Combine(Application.StartupPath, "Engine.xml");

            // Engine.xml is read separately from the preferences. Engines found there are appended
            // to mainForm.engineList after any entries it already holds.
            if (File.Exists(filePathEngine))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(filePathEngine);
                    // doc.FirstChild is taken to be the engineList root written by SaveEngine.
                    // LoadEngine walks its engine children and also accepts a nested engineList
                    // element.
                    LoadEngine(doc.FirstChild, mainForm.engineList, null, null);
                    // List.Sort uses Engine's default comparison, so the list order after loading
                    // comes from that comparison rather than from the file order.
                    mainForm.engineList.Sort();
                }
                catch (Exception)
                {
                }
            }

            //+++++++++++++++++++++++++++++++++++
            // GameResult.xmlから対局結果のログを読み込みます。
            //+++++++++++++++++++++++++++++++++++

            string filePathResult = Path.Combine(Application.StartupPath, "GameResult.xml");

            if (File.Exists(filePathResult))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    // A malformed GameResult.xml throws here and the catch leaves gameResultList
                    // unchanged.
                    doc.Load(filePathResult);
                    // This follows the Engine.xml pattern: LoadGameResult appends the records to
                    // mainForm.gameResultList, which is then sorted with GameResult's default
                    // comparison.
                    LoadGameResult(doc.FirstChild, mainForm.gameResultList, null);
                    mainForm.gameResultList.Sort();
                }
                catch (Exception)
                {
                }
            }
        }

        //======================================================================
        /// <summary>
        /// このアプリケーションの環境設定を保存する
        /// </summary>
        /// <param name="mainForm">メインフォーム</param>
        //======================================================================
        public static void SavePreference(MainForm mainForm)
        {
            // Takes the same aliases as LoadPreference and writes each setting into one preference
            // root. The window elements are written in the order LoadPreference depends on:
            // location, then size, then maximized state. As a side effect, the main form and three
            // child forms may have their WindowState changed.
            ViewPref viewPref = mainForm.viewPref;
            OpenSavePref openSavePref = mainForm.openSavePref;
            MatchPref matchPref = mainForm.matchPref;
            ServerMatchPref serverMatchPref = mainForm.serverMatchPref;
            ServerMatchPref serverMatchFloodgatePref = mainForm.serverMatchFloodgatePref;
            P2PMatchPref p2pMatchPref = mainForm.p2pMatchPref;
            TournamentPref tournamentPref = mainForm.tournamentPref;
            TimePref timePref = mainForm.timePref;
            MatchOptionPref matchOptionPref = mainForm.matchOptionPref;
            AutoSavePref autoSavePref = mainForm.autoSavePref;
            ProblemPref problemPref = mainForm.problemPref;
            ProblemPref analyzePref = mainForm.analyzePref;
            AnalyzeGamePref analyzeGamePref = mainForm.analyzeGamePref;
            MakeGamePref makeGamePref = mainForm.makeGamePref;

            // A new document is created on each call, because the preference element becomes its
            // single document element at the end.
            XmlDocument doc = new XmlDocument();

            //---------------------------------------
            // このアプリケーションの設定
            //---------------------------------------
            XmlElement preferenceElem = doc.CreateElement("preference");

            // This defaults to false, so a Normal or Minimized main window is saved as not
            // maximized; only Maximized sets it to true. For example, a window minimized at save
            // time is recorded as false and opens Normal after the next load.
            bool isWindowMaximized = false;
            // The panel width is read before the state change below, which resizes the form when
            // it leaves Maximized or Minimized.
            int nameTimePanelWidth = mainForm.GetNameTimePanelWidth();
            // In the Maximized or Minimized state, DesktopLocation, Width and Height describe
            // those states rather than the normal window. Switching to Normal first means the
            // saved location and size are the normal-window bounds. The form is left Normal
            // afterwards.
            if (mainForm.WindowState != FormWindowState.Normal)
            {
                isWindowMaximized = (mainForm.WindowState == FormWindowState.Maximized) ? true : false;
                mainForm.WindowState = FormWindowState.Normal;
            }

            // The value is formatted as "X,Y" with no spaces, to match the Split(',') in
            // LoadPreference; for example, a form at (120, 80) writes "120,80".
            string strWindowLocation = string.Format("{0},{1}", mainForm.DesktopLocation.X, mainForm.DesktopLocation.Y);
            AppendElementAndText(doc, preferenceElem, "windowLocation", strWindowLocation);
            string strWindowSize = string.Format("{0},{1}", mainForm.Width, mainForm.Height);
            // Width and Height are saved, not ClientSize, and LoadPreference assigns them back to
            // Size, so the round trip keeps the outer size of the form.
            AppendElementAndText(doc, preferenceElem, "windowSize", strWindowSize);
            // bool.ToString writes "True" or "False", which bool.Parse reads back.
            AppendElementAndText(doc, preferenceElem, "isWindowMaximized", isWindowMaximized.ToString());
            AppendElementAndText(doc, preferenceElem, "nameTimePanelWidth", nameTimePanelWidth.ToString());

            // Each child form is brought to Normal before its bounds are read, for the same reason
            // as the main form.
            if (mainForm.debugForm.WindowState != FormWindowState.Normal)
            {
                // A form that is both minimized and hidden is shown first and then set to Normal,
                // so its bounds are read from the normal window. A hidden form that is Maximized
                // is set to Normal without being shown, and a Normal form is left untouched.
                if (mainForm.debugForm.WindowState == FormWindowState.Minimized && mainForm.debugForm.Visible == false)
                {
                    mainForm.debugForm.Show();
                }
                mainForm.debugForm.WindowState = FormWindowState.Normal;
            }

            // These are saved to the debugWindow elements, which LoadPreference stores in viewPref
            // rather than applying to a form.
            string strDebugWindowLocation = string.Format("{0},{1}",
                mainForm.debugForm.DesktopLocation.X,
                mainForm.debugForm.DesktopLocation.Y);
            AppendElementAndText(doc, preferenceElem, "debugWindowLocation", strDebugWindowLocation);
            string strDebugWindowSize = string.Format("{0},{1}",
                mainForm.debugForm.Width,
                mainForm.debugForm.Height);
            AppendElementAndText(doc, preferenceElem, "debugWindowSize", strDebugWindowSize);

            // The tournament result form goes through the same normalisation as the debug form
            // before its bounds are read.
            if (mainForm.tournamentResultForm.WindowState != FormWindowState.Normal)
            {
                if (mainForm.tournamentResultForm.WindowState == FormWindowState.Minimized && mainForm.tournamentResultForm.Visible == false)
                {
                    mainForm.tournamentResultForm.Show();
                }
                mainForm.tournamentResultForm.WindowState = FormWindowState.Normal;
            }

            string strTournamentWindowLocation = string.Format("{0},{1}",
                mainForm.tournamentResultForm.DesktopLocation.X,
                mainForm.tournamentResultForm.DesktopLocation.Y);
            AppendElementAndText(doc, preferenceElem, "tournamentWindowLocation", strTournamentWindowLocation);
            string strTournamentWindowSize = string.Format("{0},{1}",
                mainForm.tournamentResultForm.Width,
                mainForm.tournamentResultForm.Height);
            AppendElementAndText(doc, preferenceElem, "tournamentWindowSize", strTournamentWindowSize);
            // The visible round count is taken from the form itself, not from
            // viewPref.TournamentWindowRounds, so the saved value is what the window shows at save
            // time.
            AppendElementAndText(doc, preferenceElem, "tournamentWindowRounds", mainForm.tournamentResultForm.GetVisibleRounds().ToString());

            // The game analysis result form is normalised the same way.
            if (mainForm.analyzeGameResultForm.WindowState != FormWindowState.Normal)
            {
                if (mainForm.analyzeGameResultForm.WindowState == FormWindowState.Minimized && mainForm.analyzeGameResultForm.Visible == false)
                {
                    mainForm.analyzeGameResultForm.Show();
                }
                mainForm.analyzeGameResultForm.WindowState = FormWindowState.Normal;
            }

            string strAnalyzeGameWindowLocation = string.Format("{0},{1}",
                mainForm.analyzeGameResultForm.DesktopLocation.X,
                mainForm.analyzeGameResultForm.DesktopLocation.Y);
            AppendElementAndText(doc, preferenceElem, "analyzeGameWindowLocation", strAnalyzeGameWindowLocation);
            string strAnalyzeGameWindowSize = string.Format("{0},{1}",
                mainForm.analyzeGameResultForm.Width,
                mainForm.analyzeGameResultForm.Height);
            AppendElementAndText(doc, preferenceElem, "analyzeGameWindowSize", strAnalyzeGameWindowSize);

            // The game result form is not switched to Normal first, so its current DesktopLocation
            // and size are saved as they are.
            string strGameResultWindowLocation = string.Format("{0},{1}",
                mainForm.gameResultForm.DesktopLocation.X,
                mainForm.gameResultForm.DesktopLocation.Y);
            AppendElementAndText(doc, preferenceElem, "gameResultWindowLocation", strGameResultWindowLocation);
            string strGameResultWindowSize = string.Format("{0},{1}",
                mainForm.gameResultForm.Width,
                mainForm.gameResultForm.Height);
            AppendElementAndText(doc, preferenceElem, "gameResultWindowSize", strGameResultWindowSize);
            // ソート順
            AppendElementAndText(doc, preferenceElem, "isGameResultAscend", viewPref.IsGameResultAscend.ToString());
            // ソートカラム
            AppendElementAndText(doc, preferenceElem, "sortColumn", viewPref.SortColumn.ToString());
            // 保存する棋譜のタイプ
            AppendElementAndText(doc, preferenceElem, "kifuType", ((int)viewPref.KifuType).ToString());
            // 対局結果の上限件数
            AppendElementAndText(doc, preferenceElem, "gameResultLimitCount", viewPref.GameResultLimitCount.ToString());
            // 直前の移動先をハイライトで示す
            AppendElementAndText(doc, preferenceElem, "highlightLastMove", viewPref.HighlightLastMove.ToString());
            // アニメーション有効
            AppendElementAndText(doc, preferenceElem, "animateMove", viewPref.AnimateMove.ToString());
            // エンジンの情報表示
            AppendElementAndText(doc, preferenceElem, "hideEngineInfo", viewPref.HideEngineInfo.ToString());
            // スコアと読み筋をコメント化
            AppendElementAndText(doc, preferenceElem, "saveScoreAndPvAsComment", viewPref.SaveScoreAndPvAsComment.ToString());
            // 後手のスコアを反転
            AppendElementAndText(doc, preferenceElem, "reverseGoteScore", viewPref.ReverseGoteScore.ToString());
            // 情報表示欄の向き
            AppendElementAndText(doc, preferenceElem, "infoViewLocation", ((int)viewPref.InfoViewLocation).ToString());
            // 桁で区切る
            AppendElementAndText(doc, preferenceElem, "digitGroup", viewPref.DigitGroup.ToString());
            // コメント構造化
            AppendElementAndText(doc, preferenceElem, "makeGraphFromComment", viewPref.MakeGraphFromComment.ToString());
            // 読み筋の形式を変更
            AppendElementAndText(doc, preferenceElem, "convertPvFormatInComment", viewPref.ConvertPvFormatInComment.ToString());
            // サーバー-CSAプロトコル-floodgateの通常対局の持ち時間
            AppendElementAndText(doc, preferenceElem, "floodgateNormalTime", viewPref.FloodgateNormalTime.ToString());
            // サーバー-CSAプロトコル-floodgateの通常対局の考慮時間(秒読みまたは加算)
            AppendElementAndText(doc, preferenceElem, "floodgateNormalIncrement", viewPref.FloodgateNormalIncrement.ToString());
            // 駒音を有効
            AppendElementAndText(doc, preferenceElem, "playKomaoto", viewPref.PlayKomaoto.ToString());
            // 駒音の番号
            AppendElementAndText(doc, preferenceElem, "komaotoNum", viewPref.KomaotoNum.ToString());
            // 秒読みの音声を有効
            AppendElementAndText(doc, preferenceElem, "playByoyomiVoice", viewPref.PlayByoyomiVoice.ToString());
            // 駒の種類
            AppendElementAndText(doc, preferenceElem, "komaType", ((int)viewPref.KomaType).ToString());
            // 盤の種類
            AppendElementAndText(doc, preferenceElem, "boardNum", viewPref.BoardNum.ToString());
            // リプレイ速度
            AppendElementAndText(doc, preferenceElem, "replaySpeed", viewPref.ReplaySpeed.ToString());
            // 言語
            AppendElementAndText(doc, preferenceElem, "language", viewPref.Language);
            // 棋譜のエンコーディング
            AppendElementAndText(doc, preferenceElem, "savedFileEncoding", viewPref.SavedFileEncoding.WebName);
            // 対局開始時にログをクリアする
            AppendElementAndText(doc, preferenceElem, "clearLog", viewPref.ClearLog.ToString());
            // 棋譜を開くフォルダ
            AppendElementAndText(doc, preferenceElem, "openGameDir", openSavePref.openGameDir);
            // 棋譜を保存するフォルダ
            AppendElementAndText(doc, preferenceElem, "saveGameDir", openSavePref.saveGameDir);
            // 棋譜解析ファイルを開くフォルダ
            AppendElementAndText(doc, preferenceElem, "openGameAnalysisDir", openSavePref.openGameAnalysisDir);
            // 棋譜解析ファイルを保存するフォルダ
            AppendElementAndText(doc, preferenceElem, "saveGameAnalysisDir", openSavePref.saveGameAnalysisDir);
            // 局面画像を保存するフォルダ
            AppendElementAndText(doc, preferenceElem, "saveImageDir", openSavePref.saveImageDir);
            // 先手の手番
            AppendElementAndText(doc, preferenceElem, "sentePlayerType", ((int)matchPref.SenteHumanEngine.PlayerType).ToString());
            // 先手の名前
            AppendElementAndText(doc, preferenceElem, "senteHumanName", matchPref.SenteHumanEngine.HumanName);
            // 先手のエンジン
            AppendElementAndText(doc, preferenceElem, "senteEnginePath", matchPref.SenteHumanEngine.Engine.Path);
            // 後手の手番
            AppendElementAndText(doc, preferenceElem, "gotePlayerType", ((int)matchPref.GoteHumanEngine.PlayerType).ToString());
            // 後手の名前
            AppendElementAndText(doc, preferenceElem, "goteHumanName", matchPref.GoteHumanEngine.HumanName);
            // 後手のエンジン
            AppendElementAndText(doc, preferenceElem, "goteEnginePath", matchPref.GoteHumanEngine.Engine.Path);
            // 初期局面
            AppendElementAndText(doc, preferenceElem, "resetPosition", matchPref.ResetPosition.ToString());
            // 手合割
            AppendElementAndText(doc, preferenceElem, "teaiwari", ((int)matchPref.Teaiwari).ToString());
            // 連続対局
            AppendElementAndText(doc, preferenceElem, "isSeries", matchPref.IsSeries.ToString());
            // 連続対局の回数
            AppendElementAndText(doc, preferenceElem, "seriesGames", matchPref.SeriesGames.ToString());
            // 連続対局の先後入替
            AppendElementAndText(doc, preferenceElem, "alternateTurn", matchPref.AlternateTurn.ToString());
            // サーバー-CSAプロトコルの手番
            AppendElementAndText(doc, preferenceElem, "serverPlayerType", ((int)serverMatchPref.HumanEngine.PlayerType).ToString());
            // サーバー-CSAプロトコルのエンジン
            AppendElementAndText(doc, preferenceElem, "serverEnginePath", serverMatchPref.HumanEngine.Engine.Path);
            // サーバー-CSAプロトコルのホスト名
            AppendElementAndText(doc, preferenceElem, "serverHostName", serverMatchPref.HostName);
            // サーバー-CSAプロトコルのログイン名
            AppendElementAndText(doc, preferenceElem, "serverLoginName", serverMatchPref.LoginName);
            // サーバー-CSAプロトコルのパスワード
            string strServerPassword = CryptUtil.Crypt(serverMatchPref.Password);
            // The password goes through CryptUtil.Crypt before it is written, and LoadPreference
            // reverses this with CryptUtil.Decrypt, so the two calls must stay paired.
            AppendElementAndText(doc, preferenceElem, "serverPassword", strServerPassword);
            // サーバー-CSAプロトコルのパスワードを保存する
            AppendElementAndText(doc, preferenceElem, "serverSavePassword", serverMatchPref.SavePassword.ToString());
            // サーバー-CSAプロトコル-floodgateの手番
            AppendElementAndText(doc, preferenceElem, "serverFloodgatePlayerType", ((int)serverMatchFloodgatePref.HumanEngine.PlayerType).ToString());
            // サーバー-CSAプロトコル-floodgateのエンジン
            AppendElementAndText(doc, preferenceElem, "serverFloodgateEnginePath", serverMatchFloodgatePref.HumanEngine.Engine.Path);
            // サーバー-CSAプロトコル-floodgateのホスト名
            AppendElementAndText(doc, preferenceElem, "serverFloodgateHostName", serverMatchFloodgatePref.HostName);
            // サーバー-CSAプロトコル-floodgateのログイン名
            AppendElementAndText(doc, preferenceElem, "serverFloodgateLoginName", serverMatchFloodgatePref.LoginName);
            // サーバー-CSAプロトコル-floodgateのパスワード
            string strServerFloodgatePassword = CryptUtil.Crypt(serverMatchFloodgatePref.Password);
            // The floodgate server's password uses the same Crypt and Decrypt pairing.
            AppendElementAndText(doc, preferenceElem, "serverFloodgatePassword", strServerFloodgatePassword);
            // サーバー-CSAプロトコル-floodgateのパスワードを保存する
            AppendElementAndText(doc, preferenceElem, "serverFloodgateSavePassword", serverMatchFloodgatePref.SavePassword.ToString());
            // サーバー-CSAプロトコル-floodgateの拒否のとき、ログアウトする
            AppendElementAndText(doc, preferenceElem, "serverFloodgateLogoutWhenRejected", serverMatchFloodgatePref.FloodgateLogoutWhenRejected.ToString());
            // サーバー-CSAプロトコル-floodgateの通常対局の持ち時間を使う
            AppendElementAndText(doc, preferenceElem, "serverFloodgateUseNormalTime", serverMatchFloodgatePref.FloodgateUseNormalTime.ToString());
            // サーバー-CSAプロトコル-floodgateの通常対局の持ち時間(秒)
            AppendElementAndText(doc, preferenceElem, "serverFloodgateAvailableTime", serverMatchFloodgatePref.FloodgateAvailableTime.ToString());
            // サーバー-CSAプロトコル-floodgateの通常対局の考慮時間(秒読みまたは加算)(秒)
            AppendElementAndText(doc, preferenceElem, "serverFloodgateByoIncTime", serverMatchFloodgatePref.FloodgateByoIncTime.ToString());
            // サーバー-CSAプロトコル-floodgateの通常対局が秒読みの場合(細分)
            AppendElementAndText(doc, preferenceElem, "serverFloodgateUseByoyomi", serverMatchFloodgatePref.FloodgateUseByoyomi.ToString());
            // 直接対局の手番
            AppendElementAndText(doc, preferenceElem, "p2pPlayerType", ((int)p2pMatchPref.HumanEngine.PlayerType).ToString());
            // 直接対局のエンジン
            AppendElementAndText(doc, preferenceElem, "p2pEnginePath", p2pMatchPref.HumanEngine.Engine.Path);
            // 直接対局のサーバー
            AppendElementAndText(doc, preferenceElem, "p2pIsServer", p2pMatchPref.IsServer.ToString());
            // 直接対局の手番(True:先手、False:後手)
            AppendElementAndText(doc, preferenceElem, "p2pIsFirstSente", p2pMatchPref.IsFirstSente.ToString());
            // 直接対局のホストのアドレス
            AppendElementAndText(doc, preferenceElem, "p2pHostName", p2pMatchPref.HostName);
            // 直接対局のログイン名
            AppendElementAndText(doc, preferenceElem, "p2pLoginName", p2pMatchPref.LoginName);
            // 直接対局のログイン名にエンジン名を使う
            AppendElementAndText(doc, preferenceElem, "p2pUseEngineNameAsLoginName", p2pMatchPref.UseEngineNameAsLoginName.ToString());
            // 直接対局の連続対局
            AppendElementAndText(doc, preferenceElem, "p2pIsSeries", p2pMatchPref.IsSeries.ToString());
            // 直接対局の連続対局の回数
            AppendElementAndText(doc, preferenceElem, "p2pSeriesGames", p2pMatchPref.SeriesGames.ToString());
            // 直接の連続対局の先後入替
            AppendElementAndText(doc, preferenceElem, "p2pAlternateTurn", p2pMatchPref.AlternateTurn.ToString());
            // This element, with the gauntlet engine name and path and the participant paths that
            // follow, records the tournament setup. Each name must match the string LoadPreference
            // compares against.
            AppendElementAndText(doc, preferenceElem, "tournamentIsRoundRobin", tournamentPref.IsRoundRobin.ToString());
            // 大会のGauntletエンジン名
            AppendElementAndText(doc, preferenceElem, "tournamentGauntletEngineName", tournamentPref.GauntletEngine.Name);
            // 大会のGauntletエンジンパス
            AppendElementAndText(doc, preferenceElem, "tournamentGauntletEnginePath", tournamentPref.GauntletEngine.Path);
            // 大会の挑戦者エンジンパス
            foreach (string participantPath in tournamentPref.ParticipantPathList)
            {
                // One element is written per participant path, in list order, and there may be
                // none. LoadPreference appends each occurrence to ParticipantPathList, so a reload
                // into an empty list keeps this order.
                AppendElementAndText(doc, preferenceElem, "tournamentParticipantPath", participantPath);
            }
            // 大会の連続対局の回数
            AppendElementAndText(doc, preferenceElem, "tournamentSeriesGames", tournamentPref.SeriesGames.ToString());
            // 持ち時間
            AppendElementAndText(doc, preferenceElem, "availableTime", timePref.AvailableTime.ToString());
            // 秒読み
            AppendElementAndText(doc, preferenceElem, "byoyomiTime", timePref.ByoyomiTime.ToString());
            // フィッシャールール
            AppendElementAndText(doc, preferenceElem, "incrementTime", timePref.IncrementTime.ToString());
            // 秒読みの場合
            AppendElementAndText(doc, preferenceElem, "isByoyomi", timePref.IsByoyomi.ToString());
            // 引き分け手数
            AppendElementAndText(doc, preferenceElem, "adjudicateDraw", matchOptionPref.AdjudicateDraw.ToString());
            // 引き分けまでの手数
            AppendElementAndText(doc, preferenceElem, "drawMoves", matchOptionPref.DrawMoves.ToString());
            // 時間切れと通知した場合
            AppendElementAndText(doc, preferenceElem, "loseTimeout", matchOptionPref.LoseTimeout.ToString());
            // 対局の自動保存
            AppendElementAndText(doc, preferenceElem, "isAutoSave", autoSavePref.IsAutoSave.ToString());
            // 対局の保存パス
            AppendElementAndText(doc, preferenceElem, "autoSavePath", autoSavePref.Path);
            // 対局の保存棋譜の種類
            AppendElementAndText(doc, preferenceElem, "autoSaveKifuType", ((int)autoSavePref.KifuType).ToString());
            // 問題作成のエンジンパス
            AppendElementAndText(doc, preferenceElem, "problemEnginePath", problemPref.Engine.Path);
            // 問題作成が無限
            AppendElementAndText(doc, preferenceElem, "problemIsInfinite", problemPref.IsInfinite.ToString());
            // 問題作成の時間
            AppendElementAndText(doc, preferenceElem, "problemLimitTime", problemPref.LimitTime.ToString());
            // 問題作成の探索パス
            AppendElementAndText(doc, preferenceElem, "problemSearchPath", problemPref.SearchPath);
            // 問題作成のサブフォルダー検索
            AppendElementAndText(doc, preferenceElem, "problemSearchSubfolders", problemPref.SearchSubfolders.ToString());
            // 問題作成の対象棋譜(CSA形式)
            AppendElementAndText(doc, preferenceElem, "problemIsCSA", problemPref.IsCSA.ToString());
            // 問題作成の対象棋譜(KIF形式)
            AppendElementAndText(doc, preferenceElem, "problemIsKIF", problemPref.IsKIF.ToString());
            // 問題作成の対象棋譜(KI2形式)
            AppendElementAndText(doc, preferenceElem, "problemIsKI2", problemPref.IsKI2.ToString());
            // 問題作成の対象棋譜(BOD形式)
            AppendElementAndText(doc, preferenceElem, "problemIsBOD", problemPref.IsBOD.ToString());
            // 問題作成の対象棋譜(PSN形式)
            AppendElementAndText(doc, preferenceElem, "problemIsPSN", problemPref.IsPSN.ToString());
            // 問題棋譜の保存形式
            AppendElementAndText(doc, preferenceElem, "problemSavedType", ((int)problemPref.SavedType).ToString());
            // 問題作成の棋譜ファイルを上書きしない
            AppendElementAndText(doc, preferenceElem, "problemDontOverwrite", problemPref.DontOverwrite.ToString());
            // 解析の指し手認識でのエンジンパス
            AppendElementAndText(doc, preferenceElem, "analyzeEnginePath", analyzePref.Engine.Path);
            // 解析の指し手認識で無限に解析するかを決める
            AppendElementAndText(doc, preferenceElem, "analyzeIsInfinite", analyzePref.IsInfinite.ToString());
            // 解析の指し手認識での連続時間
            AppendElementAndText(doc, preferenceElem, "analyzeLimitTime", analyzePref.LimitTime.ToString());
            // 対局棋譜の解析でのエンジンパス
            AppendElementAndText(doc, preferenceElem, "analyzeGameEnginePath", analyzeGamePref.Engine.Path);
            // 対局棋譜の解析での１手に掛ける時間
            AppendElementAndText(doc, preferenceElem, "analyzeGameTimePerMove", analyzeGamePref.TimePerMove.ToString());
            // 対局棋譜の解析を開始局面から行う
            AppendElementAndText(doc, preferenceElem, "analyzeGameFromStartingPosition", analyzeGamePref.FromStartingPosition.ToString());
            // 対局棋譜の解析での探索パス
            AppendElementAndText(doc, preferenceElem, "analyzeGameSearchPath", analyzeGamePref.SearchPath);
            // 対局棋譜の解析でのサブフォルダー検索
            AppendElementAndText(doc, preferenceElem, "analyzeGameSearchSubfolders", analyzeGamePref.SearchSubfolders.ToString());
            // 対局棋譜の解析での対象棋譜(CSA形式)
            AppendElementAndText(doc, preferenceElem, "analyzeGameIsCSA", analyzeGamePref.IsCSA.ToString());
            // 対局棋譜の解析での対象棋譜(KIF形式)
            AppendElementAndText(doc, preferenceElem, "analyzeGameIsKIF", analyzeGamePref.IsKIF.ToString());
            // 対局棋譜の解析での対象棋譜(KI2形式)
            AppendElementAndText(doc, preferenceElem, "analyzeGameIsKI2", analyzeGamePref.IsKI2.ToString());
            // 対局棋譜の解析での対象棋譜(PSN形式)
            AppendElementAndText(doc, preferenceElem, "analyzeGameIsPSN", analyzeGamePref.IsPSN.ToString());
            // 対局棋譜の解析の棋譜ファイルを上書きしない
            AppendElementAndText(doc, preferenceElem, "analyzeGameDontOverwrite", analyzeGamePref.DontOverwrite.ToString());
            // 変化としてコメントを作る
            AppendElementAndText(doc, preferenceElem, "makeGameBranch", makeGamePref.MakeBranch.ToString());

            // The root is attached only after all its children are built. Since an XmlDocument
            // allows one document element, this is the only element appended directly to doc.
            doc.AppendChild(preferenceElem);

            // Shogidokoro.xmlファイルにこのアプリケーションの設定を保存します。
            string filePath = Path.Combine(Application.StartupPath, "Shogidokoro.xml");
            // This is the copy that LoadPreference and LoadLanguagePreference read.
            doc.Save(filePath);

            // ユーザーフォルダにこのアプリケーションの設定を保存します。
            filePath = Path.Combine(Application.LocalUserAppDataPath, "Shogidokoro.xml");
            // The user data folder copy is written second. Neither Save call is guarded, so a
            // failure in the first one leaves this method before this line runs.
            doc.Save(filePath);
        }

        // 対局結果のログをロードする
        private static void LoadGameResult(XmlNode parent, List<GameResult> gameResultList, GameResult gameResult)
        {
            // GameResult.xml is walked with the same recursion as LoadEngine. At list level
            // gameResult is null; inside a gameResult element it is the record being filled. A
            // field element outside a record therefore throws and is skipped by the per-child
            // catch.
            for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    try
                    {
                        // A nested gameResultList is walked as well, so records inside it are
                        // added to the same list.
                        if (node.Name.Equals("gameResultList"))
                        {
                            LoadGameResult(node, gameResultList, null);
                        }
                        else if (node.Name.Equals("gameResult"))
                        {
                            // Each record starts as a new GameResult. Fields missing from the
                            // file, or failing to parse, keep what a new GameResult holds, and the
                            // record is added to the list even then.
                            GameResult gameResultTmp = new GameResult();
                            LoadGameResult(node, gameResultList, gameResultTmp);
                            gameResultList.Add(gameResultTmp);
                        }
                        else if (node.Name.Equals("date"))
                        {
                            // date holds the DateTime tick count written by SaveGameResult from
                            // Date.Ticks, that is, 100-nanosecond intervals from the start of
                            // DateTime's range. new DateTime(long) rebuilds the value from it. A
                            // negative or too large count makes the constructor throw, and Date is
                            // left as it was.
                            long date = long.Parse(node.InnerText);
                            gameResult.Date = new System.DateTime(date);
                        }
                        else if (node.Name.Equals("sente"))
                        {
                            gameResult.Sente = node.InnerText;
                        }
                        else if (node.Name.Equals("gote"))
                        {
                            gameResult.Gote = node.InnerText;
                        }
                        else if (node.Name.Equals("status"))
                        {
                            // status and reason are stored as their int values. Renumbering
                            // EndStatus or EndReason members therefore changes how existing log
                            // files read back, and an unknown number is cast without error.
                            gameResult.Status = (EndStatus)int.Parse(node.InnerText);
                        }
                        else if (node.Name.Equals("tesu"))
                        {
                            gameResult.Tesu = int.Parse(node.InnerText);
                        }
                        else if (node.Name.Equals("reason"))
                        {
                            gameResult.Reason = (EndReason)int.Parse(node.InnerText);
                        }
                        else if (node.Name.Equals("komaochi"))
                        {
                            gameResult.IsKomaochi = bool.Parse(node.InnerText);
                        }
                        else if (node.Name.Equals("kifu"))
                        {
                            // The game record text and score list are kept as opaque strings; this
                            // method does not parse them.
                            gameResult.KifuStr = node.InnerText;
                        }
                        else if (node.Name.Equals("scoreList"))
                        {
                            gameResult.ScoreListStr = node.InnerText;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // 対局結果のログを保存する
        private static void SaveGameResult(XmlDocument doc, List<GameResult> gameResultList)
        {
            // Mirrors LoadGameResult: one gameResult element per record, in list order, each with
            // all nine fields as text. An empty list writes an empty gameResultList root.
            XmlElement gameResultListElem = doc.CreateElement("gameResultList");

            foreach (GameResult gameResult in gameResultList)
            {
                XmlElement gameResultElem = AppendElement(doc, gameResultListElem, "gameResult");
                // Ticks keep the full DateTime precision as a plain integer string, with no date
                // format involved, and LoadGameResult rebuilds the value with new DateTime(ticks).
                AppendElementAndText(doc, gameResultElem, "date", gameResult.Date.Ticks.ToString());
                AppendElementAndText(doc, gameResultElem, "sente", gameResult.Sente);
                AppendElementAndText(doc, gameResultElem, "gote", gameResult.Gote);
                // Enums are written as their numeric values through an explicit int cast, and
                // LoadGameResult casts them back.
                AppendElementAndText(doc, gameResultElem, "status", ((int)gameResult.Status).ToString());
                AppendElementAndText(doc, gameResultElem, "tesu", gameResult.Tesu.ToString());
                AppendElementAndText(doc, gameResultElem, "reason", ((int)gameResult.Reason).ToString());
                AppendElementAndText(doc, gameResultElem, "komaochi", gameResult.IsKomaochi.ToString());
                AppendElementAndText(doc, gameResultElem, "kifu", gameResult.KifuStr);
                AppendElementAndText(doc, gameResultElem, "scoreList", gameResult.ScoreListStr);
            }

            // 文書ノードに追加のノードを追加する
            doc.AppendChild(gameResultListElem);
        }

        // 対局結果のログを保存する
        public static void SaveGameResultPreference(List<GameResult> gameResultList)
        {
            // A new document is needed because SaveGameResult appends its root as the document
            // element.
            XmlDocument doc = new XmlDocument();
            SaveGameResult(doc, gameResultList);
            // 対局結果の保存
            string filePath = Path.Combine(Application.StartupPath, "GameResult.xml");
            // This follows the two-copy pattern of the other preference saves. LoadPreference
            // reads only this startup-folder GameResult.xml.
            doc.Save(filePath);
            // ユーザーフォルダに対局結果の保存
            filePath = Path.Combine(Application.LocalUserAppDataPath, "GameResult.xml");
            // Exceptions from either Save call reach the caller, and a failure in the first one
            // skips this one.
            doc.Save(filePath);
        }

        // 棋譜解析ファイル(.sno)をロードする
        public static void LoadGameAnalysisFile(string path, GameAnalysis gameAnalysis)
        {
            // Fills the caller's gameAnalysis in place and returns nothing. Any failure, including
            // a missing file or malformed XML, is swallowed, so callers can see what was read only
            // from the state of gameAnalysis.
            XmlDocument doc = new XmlDocument();
            try
            {
                // Load parses the whole file before any field is copied, so malformed XML leaves
                // gameAnalysis untouched.
                doc.Load(path);
                // Reading starts at the gameAnalysis root written by SaveGameAnalysis, with no
                // current info entry.
                LoadGameAnalysis(doc.FirstChild, gameAnalysis, null);
            }
            catch(Exception)
            {
            }
        }

        // 棋譜解析の情報をロードする
        private static void LoadGameAnalysis(XmlNode parent, GameAnalysis gameAnalysis, GameAnalysisInfo gameAnalysisInfo)
        {
            // Two levels share this method. With gameAnalysis set, it handles the analysis fields
            // and the info list; inside an analysisInfo element only gameAnalysisInfo is set, so
            // per-move fields go to that entry. A field at the wrong level has a null target and
            // is skipped by the per-child catch.
            for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    try
                    {
                        if (node.Name.Equals("analysisInfo"))
                        {
                            GameAnalysisInfo gameAnalysisInfoTmp = new GameAnalysisInfo();
                            // Passing null for gameAnalysis means a kifu or other analysis-level
                            // element nested in an analysisInfo cannot overwrite the outer
                            // analysis.
                            LoadGameAnalysis(node, null, gameAnalysisInfoTmp);
                            // Entries are appended in file order to an InfoList that must already
                            // exist. They are not sorted, so the file's order is the order the
                            // caller sees.
                            gameAnalysis.InfoList.Add(gameAnalysisInfoTmp);
                        }
                        else if (node.Name.Equals("move"))
                        {
                            gameAnalysisInfo.MoveStr = node.InnerText;
                        }
                        else if (node.Name.Equals("score"))
                        {
                            gameAnalysisInfo.ScoreStr = node.InnerText;
                        }
                        else if (node.Name.Equals("bound"))
                        {
                            // bound is optional. When the element is absent, the entry keeps
                            // BoundStr as a new GameAnalysisInfo has it.
                            gameAnalysisInfo.BoundStr = node.InnerText;
                        }
                        else if (node.Name.Equals("pv"))
                        {
                            gameAnalysisInfo.PvStr = node.InnerText;
                        }
                        else if (node.Name.Equals("kifu"))
                        {
                            gameAnalysis.KifuStr = node.InnerText;
                        }
                        else if (node.Name.Equals("scoreList"))
                        {
                            gameAnalysis.ScoreListStr = node.InnerText;
                        }
                        else if (node.Name.Equals("engineName"))
                        {
                            gameAnalysis.EngineName = node.InnerText;
                        }
                        else if (node.Name.Equals("timePerMove"))
                        {
                            // timePerMove stays a string. No number is parsed anywhere in this
                            // load, so unlike the preference loader, a bad number here does not
                            // cause a failure.
                            gameAnalysis.TimePerMoveStr = node.InnerText;
                        }
                        else if (node.Name.Equals("analysisScoreList"))
                        {
                            gameAnalysis.AnalysisScoreListStr = node.InnerText;
                        }
                        else if (node.Name.Equals("analysisInfoList"))
                        {
                            // analysisInfoList is a container. Recursing with the same
                            // gameAnalysis lets its analysisInfo children be added to InfoList.
                            LoadGameAnalysis(node, gameAnalysis, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // 棋譜解析ファイル(.sno)を保存する
        public static void SaveGameAnalysisFile(string path, GameAnalysis gameAnalysis)
        {
            // Builds the analysis document and writes it to the caller's path, replacing any
            // existing file there.
            XmlDocument doc = new XmlDocument();
            try
            {
                // Building the document happens inside the try too, so failures while building are
                // rethrown the same way as failures while writing.
                SaveGameAnalysis(doc, gameAnalysis);
                doc.Save(path);
            }
            catch(Exception)
            {
                // The exception is rethrown unchanged, so a failed save, unlike a failed load,
                // reaches the caller.
                throw;
            }
        }

        // 棋譜解析の情報を保存する
        private static void SaveGameAnalysis(XmlDocument doc, GameAnalysis gameAnalysis)
        {
            // Writes the structure LoadGameAnalysis reads: five analysis-level text elements, then
            // an analysisInfoList holding one analysisInfo per InfoList entry, in list order.
            XmlElement gameAnalysisElem = doc.CreateElement("gameAnalysis");

            AppendElementAndText(doc, gameAnalysisElem, "kifu", gameAnalysis.KifuStr);
            AppendElementAndText(doc, gameAnalysisElem, "scoreList", gameAnalysis.ScoreListStr);
            AppendElementAndText(doc, gameAnalysisElem, "engineName", gameAnalysis.EngineName);
            AppendElementAndText(doc, gameAnalysisElem, "timePerMove", gameAnalysis.TimePerMoveStr);
            AppendElementAndText(doc, gameAnalysisElem, "analysisScoreList", gameAnalysis.AnalysisScoreListStr);
            // The list element is created even when InfoList is empty, giving an empty
            // analysisInfoList that loads back as no entries.
            XmlElement analysisInfoListElem = AppendElement(doc, gameAnalysisElem, "analysisInfoList");
            foreach (GameAnalysisInfo gameAnalysisInfo in gameAnalysis.InfoList)
            {
                XmlElement analysisInfoElem = AppendElement(doc, analysisInfoListElem, "analysisInfo");
                AppendElementAndText(doc, analysisInfoElem, "move", gameAnalysisInfo.MoveStr);
                AppendElementAndText(doc, analysisInfoElem, "score", gameAnalysisInfo.ScoreStr);
                // bound is written only when BoundStr has text. When it is null or empty the
                // element is omitted, so after reloading, that entry's BoundStr is whatever a new
                // GameAnalysisInfo starts with.
                if (!string.IsNullOrEmpty(gameAnalysisInfo.BoundStr))
                {
                    AppendElementAndText(doc, analysisInfoElem, "bound", gameAnalysisInfo.BoundStr);
                }
                // pv is written after the optional bound. LoadGameAnalysis matches elements by
                // name, so the order of fields within an entry does not matter on load.
                AppendElementAndText(doc, analysisInfoElem, "pv", gameAnalysisInfo.PvStr);
            }

            // 文書ノードに追加のノードを追加する
            doc.AppendChild(gameAnalysisElem);
        }
    }
}
