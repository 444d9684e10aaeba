/*
 * Reads and writes the application's XML settings, engine list, game-result history and per-game
 * analysis files as System.Xml DOM trees. The save methods build a document with one root element
 * whose children are leaf elements holding text, created through AppendElement and
 * AppendElementAndText. They save it beside the entry assembly and, when VersionUtil reports a
 * per-user folder, write a second copy there. LoadPreference reads only the copies beside the
 * entry assembly. It walks the root's children by element name and assigns each value into the
 * preference objects that MainViewController holds, then loads Engine.xml and GameResult.xml
 * through the recursive LoadEngine and LoadGameResult walkers. The element names written by each
 * save method must match the names the matching load method tests for, because a load method
 * silently ignores any name it does not recognise.
 */
namespace ShogidokoroMac
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using ShogidokoroMac.Base.lproj;

    /// <summary>
    /// Every method is static and works only on its arguments and the files it reads or writes, so
    /// nothing is shared between calls. LoadPreference must run after MainViewController's
    /// preference objects and main window exist, because it writes into those objects and reads the
    /// window's frame.
    /// </summary>
    internal static class XMLUtil
    {
        /// <summary>
        /// Creates elemName under parentElem with one text child holding innerText, so on reload
        /// the value comes back through InnerText. Both nodes are created by document, which must
        /// be the document that owns parentElem, because AppendChild rejects nodes created by
        /// another document. Characters such as '&lt;' or '&amp;' are escaped on save and restored
        /// on load by the XML classes, so callers pass raw paths and names.
        /// </summary>
        private static void AppendElementAndText(XmlDocument document, XmlNode parentElem, string elemName, string innerText)
        {
            XmlElement elem = document.CreateElement(elemName);
            XmlText text = document.CreateTextNode(innerText);

            parentElem.AppendChild(elem);
            elem.AppendChild(text);
        }

        /// <summary>
        /// Like AppendElementAndText but with no text child. It returns the new element so the
        /// caller can nest further children under it, as SaveEngine does for each engine and its
        /// options.
        /// </summary>
        private static XmlElement AppendElement(XmlDocument document, XmlNode parentElem, string elemName)
        {
            XmlElement elem = document.CreateElement(elemName);

            parentElem.AppendChild(elem);

            return elem;
        }

        /// <summary>
        /// One recursive walker handles every level of Engine.xml, and which of engineList, engine
        /// and option is non-null tells it the level it is at. The top call passes the list and two
        /// nulls. An engine element creates an Engine and recurses with it, and an option element
        /// creates a USIOption and recurses with it and a null list. Leaf names are applied to
        /// whatever object the current level supplies, so a leaf at the wrong level dereferences
        /// null.
        /// </summary>
        private static void LoadEngine(XmlNode parent, List<Engine> engineList, Engine engine, USIOption option)
        {
            // Only element children are handled; whitespace text, comments and other node types
            // fail the NodeType test and are passed over.
            for (XmlNode child = parent.FirstChild; child != null; child = child.NextSibling) {
                if (child.NodeType == XmlNodeType.Element) {
                    // The try is per child, so a failure on one element, such as a leaf whose
                    // target object is null at this level, skips just that element and the loop
                    // goes on with its next sibling.
                    try {
                        // A nested engineList restarts at list level, with no current engine or
                        // option.
                        if (child.Name.Equals("engineList")) {
                            LoadEngine(child, engineList, null, null);
                        } else if (child.Name.Equals("engine")) {
                            // The engine is added only after its whole subtree has been read. If
                            // one of its leaves fails inside the recursive call, the engine is
                            // still added, with that field left at whatever the constructor set.
                            Engine e = new Engine();
                            LoadEngine(child, engineList, e, null);
                            engineList.Add(e);
                        } else if (child.Name.Equals("name")) {
                            // name, suffix, author and path are plain strings that need no
                            // parsing, so these branches fail only when engine is null, that is,
                            // when the leaf sits outside an engine element.
                            engine.Name = child.InnerText;
                        } else if (child.Name.Equals("suffix")) {
                            engine.Suffix = child.InnerText;
                        } else if (child.Name.Equals("author")) {
                            engine.Author = child.InnerText;
                        } else if (child.Name.Equals("path")) {
                            engine.Path = child.InnerText;
                        } else if (child.Name.Equals("option")) {
                            // Option children are read at a level where engineList and engine are
                            // null, so inside an option only optionName and optionValue can
                            // succeed; any engine-level leaf there throws and is skipped.
                            USIOption usiOption = new USIOption();
                            LoadEngine(child, null, null, usiOption);
                            // Options are appended in file order, which is the order SaveEngine
                            // wrote them from USIOptionList.
                            engine.USIOptionList.Add(usiOption);
                        } else if (child.Name.Equals("optionName")) {
                            option.Name = child.InnerText;
                        } else if (child.Name.Equals("optionValue")) {
                            // optionValue goes to SendValue, the same field SaveEngine writes
                            // under that name.
                            option.SendValue = child.InnerText;
                        }
                    } catch (Exception) {
                        // Parsing error was happened.
                    }
                }
            }
        }

        /// <summary>
        /// Writes the structure LoadEngine reads: an engineList root with one engine element per
        /// list entry, each holding name, suffix, author, path and then one option element per
        /// USIOption. The root is appended to doc only after all its children are built. doc must
        /// not already have a root element, because an XmlDocument accepts only one.
        /// </summary>
        private static void SaveEngine(XmlDocument doc, List<Engine> engineList)
        {
            XmlElement element = doc.CreateElement("engineList");

            foreach (Engine engine in engineList) {
                XmlElement e = AppendElement(doc, element, "engine");
                AppendElementAndText(doc, e, "name", engine.Name);
                AppendElementAndText(doc, e, "suffix", engine.Suffix);
                AppendElementAndText(doc, e, "author", engine.Author);
                AppendElementAndText(doc, e, "path", engine.Path);
                // Each option element holds exactly optionName and optionValue, taken from
                // USIOption.Name and SendValue, which are the two option leaves LoadEngine
                // recognises.
                foreach (USIOption usiOption in engine.USIOptionList) {
                    XmlElement o = AppendElement(doc, e, "option");
                    AppendElementAndText(doc, o, "optionName", usiOption.Name);
                    AppendElementAndText(doc, o, "optionValue", usiOption.SendValue);
                }
            }

            doc.AppendChild(element);
        }

        /// <summary>
        /// Writes the engine list to Engine.xml in the entry assembly's folder, then a copy to the
        /// per-user folder if VersionUtil gives one. Nothing is caught here, so a failure on the
        /// first write propagates to the caller and the second copy is not attempted.
        /// </summary>
        public static void SaveEnginePreference(List<Engine> engineList)
        {
            XmlDocument doc = new XmlDocument();

            SaveEngine(doc, engineList);

            // GetEntryAssembly().Location is the full path of the running program's assembly file;
            // GetDirectoryName strips the file name, leaving the folder LoadPreference also reads
            // from.
            string currentFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string savedPath = Path.Combine(currentFolder, "Engine.xml");
            // XmlDocument.Save replaces any existing Engine.xml with the new content.
            doc.Save(savedPath);

            SaveToLocalUserAppData(doc, "Engine.xml");
        }

        /// <summary>
        /// Restores all settings into the preference objects reached through mainViewController. It
        /// reads Shogidokoro.xml, Engine.xml and GameResult.xml from the entry assembly's folder,
        /// each only if it exists and each inside its own try. A missing or damaged file therefore
        /// leaves its values as they were and does not stop the other files from loading. Any field
        /// that has no element in the file keeps whatever value it had before the call.
        /// </summary>
        public static void LoadPreference(MainViewController mainViewController)
        {
            ViewPref viewPref = mainViewController.viewPref;
            OpenSavePref openSavePref = mainViewController.openSavePref;
            MatchPref matchPref = mainViewController.matchPref;
            ServerMatchPref serverMatchPref = mainViewController.serverMatchPref;
            ServerMatchPref serverMatchFloodgatePref = mainViewController.serverMatchFloodgatePref;
            ServerMatchPref serverMatchDenryuPref = mainViewController.serverMatchDenryuPref;
            P2PMatchPref p2pMatchPref = mainViewController.p2pMatchPref;
            TournamentPref tournamentPref = mainViewController.tournamentPref;
            SeparateTimePref separateTimePref = mainViewController.separateTimePref;
            TimePref timePref = mainViewController.timePref;
            MatchOptionPref matchOptionPref = mainViewController.matchOptionPref;
            AutoSavePref autoSavePref = mainViewController.autoSavePref;
            ProblemPref problemPref = mainViewController.problemPref;
            ProblemPref analyzePref = mainViewController.analyzePref;
            AnalyzeGamePref analyzeGamePref = mainViewController.analyzeGamePref;
            MakeGamePref makeGamePref = mainViewController.makeGamePref;

            // The window size before any saved frame is applied. It is the fallback used when the
            // saved main-window size does not fit the screen's working area.
            CoreGraphics.CGSize originalSize = mainViewController.View.Window.Frame.Size;

            // Settings files are looked up only in the entry assembly's folder, the same place the
            // save methods write first.
            string currentFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string savedPath = Path.Combine(currentFolder, "Shogidokoro.xml");
            // A missing settings file is not an error; the block is skipped and every preference
            // keeps its current value.
            if (File.Exists(savedPath)) {
                XmlDocument doc = new XmlDocument();
                // One try surrounds the whole loop. The first element whose text fails to parse,
                // such as 'abc' in an int field or 'yes' in a bool field, ends reading of the rest
                // of the file, and values applied before it stay in place.
                try {
                    doc.Load(savedPath);
                    // foreach over doc.FirstChild enumerates the root's child nodes and casts each
                    // one to XmlElement. SavePreference writes only elements under the root. A
                    // comment or text node among them in an edited file raises
                    // InvalidCastException, which ends the loop the same way a parse error does.
                    foreach (XmlElement elem in doc.FirstChild) {
                        // string.Equals is ordinal and case-sensitive, so each name must match the
                        // name SavePreference writes exactly.
                        if (elem.Name.Equals("mainWindowFrame")) {
                            // Frame text is 'x,y,width,height' in whole numbers, as SavePreference
                            // writes it. For example, '100,200,800,600' gives origin (100, 200)
                            // and size 800 by 600. Text with fewer than four parts throws
                            // IndexOutOfRangeException and ends the loop.
                            string[] strArray = elem.InnerText.Split(',');
                            CoreGraphics.CGPoint location = new CoreGraphics.CGPoint(int.Parse(strArray[0]), int.Parse(strArray[1]));
                            CoreGraphics.CGSize size = new CoreGraphics.CGSize(int.Parse(strArray[2]), int.Parse(strArray[3]));

                            // The window is moved to the saved origin first, so
                            // ScreenUtil.GetWorkingArea receives the window already at that
                            // position.
                            mainViewController.View.Window.SetFrameOrigin(location);

                            CoreGraphics.CGRect workingArea = ScreenUtil.GetWorkingArea(mainViewController.View.Window);
                            // A saved size that is wider or taller than the working area is
                            // replaced as a whole, not clipped. With a working area of 1440 by
                            // 875, a saved 1600 by 900 becomes originalSize, while 1200 by 800 is
                            // kept.
                            if (size.Width > workingArea.Width || size.Height > workingArea.Height) {
                                size = originalSize;
                            }

                            // The location passed in is the parsed one, and
                            // viewPref.MainWindowFrame.Location is still the value from before
                            // this element. The returned location and the size chosen above become
                            // the stored frame. The window keeps the origin set above; only
                            // viewPref receives the adjusted value.
                            location = ScreenUtil.ResetWindowLocationIfOutOfScreen(location, size, viewPref.MainWindowFrame.Location);
                            viewPref.MainWindowFrame = new CoreGraphics.CGRect(location, size);
                        } else if (elem.Name.Equals("mainWindowStatus")) {
                            // The integer is cast to WindowStatus with no range check, so a number
                            // that names no member is stored as it is; the same holds for every
                            // enum cast in this method.
                            viewPref.MainWindowStatus = (WindowStatus)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("nameTimePanelWidth")) {
                            viewPref.NameTimePanelWidth = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("graphSplitDistance")) {
                            viewPref.GraphSplitDistance = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("windowMaximizedGraphSplitDistance")) {
                            viewPref.WindowMaximizedGraphSplitDistance = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("normalWindowBoardScaleNum")) {
                            // Board scale numbers are accepted only from 0 to 4 inclusive. A value
                            // such as 5 or -1 is ignored without ending the loop, and the
                            // controller keeps its previous scale.
                            int value = int.Parse(elem.InnerText);
                            if (0 <= value && value <= 4) {
                                mainViewController.normalWindowBoardScaleNum = value;
                            }
                        } else if (elem.Name.Equals("windowMaximizedBoardScaleNum")) {
                            int value = int.Parse(elem.InnerText);
                            if (0 <= value && value <= 4) {
                                mainViewController.windowMaximizedBoardScaleNum = value;
                            }
                        } else if (elem.Name.Equals("debugWindowFrame")) {
                            // The secondary window frames use the same 'x,y,width,height' text but
                            // skip the working-area size check made for the main window; only
                            // their location goes through ResetWindowLocationIfOutOfScreen.
                            string[] strArray = elem.InnerText.Split(',');
                            CoreGraphics.CGPoint location = new CoreGraphics.CGPoint(int.Parse(strArray[0]), int.Parse(strArray[1]));
                            CoreGraphics.CGSize size = new CoreGraphics.CGSize(int.Parse(strArray[2]), int.Parse(strArray[3]));
                            location = ScreenUtil.ResetWindowLocationIfOutOfScreen(location, size, viewPref.DebugWindowFrame.Location);
                            viewPref.DebugWindowFrame = new CoreGraphics.CGRect(location, size);
                        } else if (elem.Name.Equals("tournamentWindowFrame")) {
                            string[] strArray = elem.InnerText.Split(',');
                            CoreGraphics.CGPoint location = new CoreGraphics.CGPoint(int.Parse(strArray[0]), int.Parse(strArray[1]));
                            CoreGraphics.CGSize size = new CoreGraphics.CGSize(int.Parse(strArray[2]), int.Parse(strArray[3]));
                            location = ScreenUtil.ResetWindowLocationIfOutOfScreen(location, size, viewPref.TournamentWindowFrame.Location);
                            viewPref.TournamentWindowFrame = new CoreGraphics.CGRect(location, size);
                        } else if (elem.Name.Equals("analyzeGameWindowFrame")) {
                            string[] strArray = elem.InnerText.Split(',');
                            CoreGraphics.CGPoint location = new CoreGraphics.CGPoint(int.Parse(strArray[0]), int.Parse(strArray[1]));
                            CoreGraphics.CGSize size = new CoreGraphics.CGSize(int.Parse(strArray[2]), int.Parse(strArray[3]));
                            location = ScreenUtil.ResetWindowLocationIfOutOfScreen(location, size, viewPref.AnalyzeGameWindowFrame.Location);
                            viewPref.AnalyzeGameWindowFrame = new CoreGraphics.CGRect(location, size);
                        } else if (elem.Name.Equals("analyzeGraphSplitDistance")) {
                            viewPref.AnalyzeGraphSplitDistance = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("gameResultWindowFrame")) {
                            string[] strArray = elem.InnerText.Split(',');
                            CoreGraphics.CGPoint location = new CoreGraphics.CGPoint(int.Parse(strArray[0]), int.Parse(strArray[1]));
                            CoreGraphics.CGSize size = new CoreGraphics.CGSize(int.Parse(strArray[2]), int.Parse(strArray[3]));
                            location = ScreenUtil.ResetWindowLocationIfOutOfScreen(location, size, viewPref.GameResultWindowFrame.Location);
                            viewPref.GameResultWindowFrame = new CoreGraphics.CGRect(location, size);
                        } else if (elem.Name.Equals("isGameResultAscend")) {
                            // bool.Parse accepts 'True' or 'False' in any letter case, with
                            // surrounding whitespace, which covers the text bool.ToString writes
                            // on save.
                            viewPref.IsGameResultAscend = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("sortColumn")) {
                            viewPref.SortColumn = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("kifuType")) {
                            viewPref.KifuType = (KifuType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("gameResultLimitCount")) {
                            viewPref.GameResultLimitCount = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("highlightLastMove")) {
                            viewPref.HighlightLastMove = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("animateMove")) {
                            viewPref.AnimateMove = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("hideEngineInfo")) {
                            viewPref.HideEngineInfo = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("saveScoreAndPvAsComment")) {
                            viewPref.SaveScoreAndPvAsComment = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("reverseGoteScore")) {
                            viewPref.ReverseGoteScore = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("scoreRange")) {
                            // scoreRange keeps only 1000, 2000, 3000, 5000 or 10000. Any other
                            // number, such as 4000 or 0, is replaced by 3000 rather than ending
                            // the loop.
                            viewPref.ScoreRange = int.Parse(elem.InnerText);
                            if (viewPref.ScoreRange != 1000 && viewPref.ScoreRange != 2000 && viewPref.ScoreRange != 3000 && viewPref.ScoreRange != 5000 && viewPref.ScoreRange != 10000) {
                                viewPref.ScoreRange = 3000;
                            }
                        } else if (elem.Name.Equals("infoViewLocation")) {
                            viewPref.InfoViewLocation = (InfoViewLocation)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("digitGroup")) {
                            viewPref.DigitGroup = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("makeGraphFromComment")) {
                            viewPref.MakeGraphFromComment = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("convertPvFormatInComment")) {
                            viewPref.ConvertPvFormatInComment = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("floodgateNormalTime")) {
                            viewPref.FloodgateNormalTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("floodgateNormalIncrement")) {
                            viewPref.FloodgateNormalIncrement = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("playKomaoto")) {
                            viewPref.PlayKomaoto = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("komaotoNum")) {
                            viewPref.KomaotoNum = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("playByoyomiVoice")) {
                            viewPref.PlayByoyomiVoice = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("komaType")) {
                            viewPref.KomaType = (KomaType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("boardNum")) {
                            viewPref.BoardNum = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("replaySpeed")) {
                            viewPref.ReplaySpeed = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("savedFileEncoding")) {
                            // The encoding is saved by its WebName and looked up here by that name
                            // through Portable.Text.Encoding.GetEncoding. If the name is unknown,
                            // the lookup throws and ends the loop.
                            viewPref.SavedFileEncoding = Portable.Text.Encoding.GetEncoding(elem.InnerText);
                        } else if (elem.Name.Equals("openGameDir")) {
                            openSavePref.openGameDir = elem.InnerText;
                        } else if (elem.Name.Equals("saveGameDir")) {
                            openSavePref.saveGameDir = elem.InnerText;
                        } else if (elem.Name.Equals("openGameAnalysisDir")) {
                            openSavePref.openGameAnalysisDir = elem.InnerText;
                        } else if (elem.Name.Equals("saveGameAnalysisDir")) {
                            openSavePref.saveGameAnalysisDir = elem.InnerText;
                        } else if (elem.Name.Equals("saveImageDir")) {
                            openSavePref.saveImageDir = elem.InnerText;
                        } else if (elem.Name.Equals("sentePlayerType")) {
                            matchPref.SenteHumanEngine.PlayerType = (PlayerType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("senteHumanName")) {
                            matchPref.SenteHumanEngine.HumanName = elem.InnerText;
                        } else if (elem.Name.Equals("senteEnginePath")) {
                            // For each match side only the engine's Path and Suffix are restored;
                            // the engine's other fields are not stored in this file.
                            matchPref.SenteHumanEngine.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("senteEngineSuffix")) {
                            matchPref.SenteHumanEngine.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("gotePlayerType")) {
                            matchPref.GoteHumanEngine.PlayerType = (PlayerType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("goteHumanName")) {
                            matchPref.GoteHumanEngine.HumanName = elem.InnerText;
                        } else if (elem.Name.Equals("goteEnginePath")) {
                            matchPref.GoteHumanEngine.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("goteEngineSuffix")) {
                            matchPref.GoteHumanEngine.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("startingPosition")) {
                            matchPref.StartingPosition = (StartingPosition)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("teaiwari")) {
                            matchPref.Teaiwari = (Teaiwari)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("positionsFilePath")) {
                            matchPref.PositionsFilePath = elem.InnerText;
                        } else if (elem.Name.Equals("randomOrder")) {
                            matchPref.RandomOrder = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("alternateTurnInEachPosition")) {
                            matchPref.AlternateTurnInEachPosition = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("isSeries")) {
                            matchPref.IsSeries = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("seriesGames")) {
                            matchPref.SeriesGames = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("alternateTurn")) {
                            matchPref.AlternateTurn = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverPlayerType")) {
                            serverMatchPref.HumanEngine.PlayerType = (PlayerType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverEnginePath")) {
                            serverMatchPref.HumanEngine.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("serverEngineSuffix")) {
                            serverMatchPref.HumanEngine.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("serverHostName")) {
                            serverMatchPref.HostName = elem.InnerText;
                        } else if (elem.Name.Equals("serverLoginName")) {
                            serverMatchPref.LoginName = elem.InnerText;
                        } else if (elem.Name.Equals("serverPassword")) {
                            // This element exists only when SavePassword was true at save time, so
                            // if it is absent Password keeps its prior value. The text is passed
                            // through CryptUtil.Decrypt, which pairs with the CryptUtil.Crypt call
                            // SavePreference makes before writing; the two other server profiles
                            // below follow the same pattern.
                            string decryptPass = CryptUtil.Decrypt(elem.InnerText);
                            serverMatchPref.Password = decryptPass;
                        } else if (elem.Name.Equals("serverSavePassword")) {
                            serverMatchPref.SavePassword = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverShowPasswordChar")) {
                            serverMatchPref.ShowPasswordChar = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgatePlayerType")) {
                            serverMatchFloodgatePref.HumanEngine.PlayerType = (PlayerType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateEnginePath")) {
                            serverMatchFloodgatePref.HumanEngine.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("serverFloodgateEngineSuffix")) {
                            serverMatchFloodgatePref.HumanEngine.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("serverFloodgateHostName")) {
                            serverMatchFloodgatePref.HostName = elem.InnerText;
                        } else if (elem.Name.Equals("serverFloodgateLoginName")) {
                            serverMatchFloodgatePref.LoginName = elem.InnerText;
                        } else if (elem.Name.Equals("serverFloodgatePassword")) {
                            string decryptPass = CryptUtil.Decrypt(elem.InnerText);
                            serverMatchFloodgatePref.Password = decryptPass;
                        } else if (elem.Name.Equals("serverFloodgateSavePassword")) {
                            serverMatchFloodgatePref.SavePassword = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateShowPasswordChar")) {
                            serverMatchFloodgatePref.ShowPasswordChar = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateLogoutWhenRejected")) {
                            serverMatchFloodgatePref.FloodgateLogoutWhenRejected = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateReLogin")) {
                            serverMatchFloodgatePref.FloodgateReLogin = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateUseNormalTime")) {
                            serverMatchFloodgatePref.FloodgateUseNormalTime = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateAvailableTime")) {
                            serverMatchFloodgatePref.FloodgateAvailableTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateByoIncTime")) {
                            serverMatchFloodgatePref.FloodgateByoIncTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverFloodgateUseByoyomi")) {
                            serverMatchFloodgatePref.FloodgateUseByoyomi = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverDenryuPlayerType")) {
                            serverMatchDenryuPref.HumanEngine.PlayerType = (PlayerType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverDenryuEnginePath")) {
                            serverMatchDenryuPref.HumanEngine.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("serverDenryuEngineSuffix")) {
                            serverMatchDenryuPref.HumanEngine.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("serverDenryuHostName")) {
                            serverMatchDenryuPref.HostName = elem.InnerText;
                        } else if (elem.Name.Equals("serverDenryuLoginName")) {
                            serverMatchDenryuPref.LoginName = elem.InnerText;
                        } else if (elem.Name.Equals("serverDenryuPassword")) {
                            string decryptPass = CryptUtil.Decrypt(elem.InnerText);
                            serverMatchDenryuPref.Password = decryptPass;
                        } else if (elem.Name.Equals("serverDenryuSavePassword")) {
                            serverMatchDenryuPref.SavePassword = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("serverDenryuShowPasswordChar")) {
                            serverMatchDenryuPref.ShowPasswordChar = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pPlayerType")) {
                            p2pMatchPref.HumanEngine.PlayerType = (PlayerType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pEnginePath")) {
                            p2pMatchPref.HumanEngine.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("p2pEngineSuffix")) {
                            p2pMatchPref.HumanEngine.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("p2pIsServer")) {
                            p2pMatchPref.IsServer = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pIsFirstSente")) {
                            p2pMatchPref.IsFirstSente = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pHostName")) {
                            p2pMatchPref.HostName = elem.InnerText;
                        } else if (elem.Name.Equals("p2pLoginName")) {
                            p2pMatchPref.LoginName = elem.InnerText;
                        } else if (elem.Name.Equals("p2pUseEngineNameAsLoginName")) {
                            p2pMatchPref.UseEngineNameAsLoginName = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pIsSeries")) {
                            p2pMatchPref.IsSeries = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pSeriesGames")) {
                            p2pMatchPref.SeriesGames = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pAlternateTurn")) {
                            p2pMatchPref.AlternateTurn = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("tournamentIsRoundRobin")) {
                            tournamentPref.IsRoundRobin = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("tournamentGauntletEngineName")) {
                            // The gauntlet engine also gets its Name restored, unlike the
                            // match-side engines, which keep only path and suffix.
                            tournamentPref.GauntletEngine.Name = elem.InnerText;
                        } else if (elem.Name.Equals("tournamentGauntletEnginePath")) {
                            tournamentPref.GauntletEngine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("tournamentGauntletEngineSuffix")) {
                            tournamentPref.GauntletEngine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("tournamentParticipantPath")) {
                            // Each tournamentParticipantPath adds a new Engine built from the path
                            // text. Participants are rebuilt in file order and appended to the
                            // list already held, which is not cleared first.
                            tournamentPref.ParticipantEngineList.Add(new Engine(elem.InnerText));
                        } else if (elem.Name.Equals("tournamentParticipantSuffix")) {
                            // A suffix belongs to the participant added most recently, so it must
                            // come after its path. A suffix with no participant before it indexes
                            // -1, throws ArgumentOutOfRangeException and ends the loop.
                            tournamentPref.ParticipantEngineList[tournamentPref.ParticipantEngineList.Count - 1].Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("tournamentSeriesGames")) {
                            tournamentPref.SeriesGames = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("senteAvailableTime")) {
                            separateTimePref.SenteAvailableTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("goteAvailableTime")) {
                            separateTimePref.GoteAvailableTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("bothTimeSame")) {
                            separateTimePref.BothTimeSame = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("senteByoyomiTime")) {
                            separateTimePref.SenteByoyomiTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("goteByoyomiTime")) {
                            separateTimePref.GoteByoyomiTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("bothByoyomiSame")) {
                            separateTimePref.BothByoyomiSame = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("senteIncrementTime")) {
                            separateTimePref.SenteIncrementTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("goteIncrementTime")) {
                            separateTimePref.GoteIncrementTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("bothIncrementSame")) {
                            separateTimePref.BothIncrementSame = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("addTimeType")) {
                            separateTimePref.AddTimeType = (AddTimeType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pAvailableTime")) {
                            // The p2p time elements are stored in timePref, not p2pMatchPref,
                            // matching where SavePreference reads them from.
                            timePref.AvailableTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pByoyomiTime")) {
                            timePref.ByoyomiTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pIncrementTime")) {
                            timePref.IncrementTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("p2pAddTimeType")) {
                            timePref.AddTimeType = (AddTimeType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("adjudicateDraw")) {
                            matchOptionPref.AdjudicateDraw = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("drawMoves")) {
                            matchOptionPref.DrawMoves = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("loseTimeout")) {
                            matchOptionPref.LoseTimeout = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("isAutoSave")) {
                            autoSavePref.IsAutoSave = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("autoSavePath")) {
                            autoSavePref.Path = elem.InnerText;
                        } else if (elem.Name.Equals("autoSaveKifuType")) {
                            autoSavePref.KifuType = (KifuType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemEnginePath")) {
                            problemPref.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("problemEngineSuffix")) {
                            problemPref.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("problemIsInfinite")) {
                            problemPref.IsInfinite = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemLimitTime")) {
                            problemPref.LimitTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemSearchPath")) {
                            problemPref.SearchPath = elem.InnerText;
                        } else if (elem.Name.Equals("problemSearchSubfolders")) {
                            problemPref.SearchSubfolders = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemIsCSA")) {
                            problemPref.IsCSA = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemIsKIF")) {
                            problemPref.IsKIF = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemIsKI2")) {
                            problemPref.IsKI2 = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemIsBOD")) {
                            problemPref.IsBOD = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemIsPSN")) {
                            problemPref.IsPSN = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemSavedType")) {
                            problemPref.SavedType = (KifuType)int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("problemDontOverwrite")) {
                            problemPref.DontOverwrite = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeEnginePath")) {
                            analyzePref.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("analyzeEngineSuffix")) {
                            analyzePref.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("analyzeIsInfinite")) {
                            analyzePref.IsInfinite = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeLimitTime")) {
                            analyzePref.LimitTime = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameEnginePath")) {
                            analyzeGamePref.Engine.Path = elem.InnerText;
                        } else if (elem.Name.Equals("analyzeGameEngineSuffix")) {
                            analyzeGamePref.Engine.Suffix = elem.InnerText;
                        } else if (elem.Name.Equals("analyzeGameTimePerMove")) {
                            analyzeGamePref.TimePerMove = int.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameFromStartingPosition")) {
                            analyzeGamePref.FromStartingPosition = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameSearchPath")) {
                            analyzeGamePref.SearchPath = elem.InnerText;
                        } else if (elem.Name.Equals("analyzeGameSearchSubfolders")) {
                            analyzeGamePref.SearchSubfolders = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameIsCSA")) {
                            analyzeGamePref.IsCSA = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameIsKIF")) {
                            analyzeGamePref.IsKIF = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameIsKI2")) {
                            analyzeGamePref.IsKI2 = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameIsPSN")) {
                            analyzeGamePref.IsPSN = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("analyzeGameDontOverwrite")) {
                            analyzeGamePref.DontOverwrite = bool.Parse(elem.InnerText);
                        } else if (elem.Name.Equals("makeGameBranch")) {
                            makeGamePref.MakeBranch = bool.Parse(elem.InnerText);
                        }
                    }
                } catch (Exception) {
                    // Parsing error was happened.
                }
            }

            // Engine.xml is read in its own try, so an error in Shogidokoro.xml does not stop the
            // engine list from loading.
            string savedEnginePath = Path.Combine(currentFolder, "Engine.xml");
            if (File.Exists(savedEnginePath)) {
                XmlDocument doc = new XmlDocument();
                try {
                    doc.Load(savedEnginePath);
                    // The cast requires the document's first node to be an element; otherwise the
                    // InvalidCastException is caught and no engines load. Engines are appended to
                    // the controller's existing list rather than replacing it.
                    LoadEngine((XmlElement)doc.FirstChild, mainViewController.engineList, null, null);
                    // Sorting runs only when loading finished without an exception, and List.Sort
                    // uses Engine's default comparer.
                    mainViewController.engineList.Sort();
                } catch (Exception) {
                    // Parsing error was happened.
                }
            }

            // GameResult.xml loads last and independently of the other two files.
            string savedGameResultPath = Path.Combine(currentFolder, "GameResult.xml");
            if (File.Exists(savedGameResultPath)) {
                XmlDocument doc = new XmlDocument();
                try {
                    doc.Load(savedGameResultPath);
                    // Results are appended to the existing list in file order and then sorted with
                    // GameResult's default comparer, so the in-memory order does not depend on the
                    // order in the file.
                    LoadGameResult((XmlElement)doc.FirstChild, mainViewController.gameResultList, null);
                    mainViewController.gameResultList.Sort();
                } catch (Exception) {
                    // Parsing error was happened.
                }
            }
        }

        /// <summary>
        /// Writes every preference to Shogidokoro.xml as a flat list of leaf elements under a
        /// preference root, then copies the file to the per-user folder. It changes window state as
        /// it goes. Zoomed or full-screen windows are taken out of that state before their frames
        /// are read, so the saved frames are those of the windows after the exit was requested, and
        /// viewPref.MainWindowStatus records how the main window was shown. Element order does not
        /// matter to LoadPreference, except for the tournament participant path and suffix pairs.
        /// </summary>
        public static void SavePreference(MainViewController mainViewController)
        {
            ViewPref viewPref = mainViewController.viewPref;
            OpenSavePref openSavePref = mainViewController.openSavePref;
            MatchPref matchPref = mainViewController.matchPref;
            ServerMatchPref serverMatchPref = mainViewController.serverMatchPref;
            ServerMatchPref serverMatchFloodgatePref = mainViewController.serverMatchFloodgatePref;
            ServerMatchPref serverMatchDenryuPref = mainViewController.serverMatchDenryuPref;
            P2PMatchPref p2pMatchPref = mainViewController.p2pMatchPref;
            TournamentPref tournamentPref = mainViewController.tournamentPref;
            SeparateTimePref separateTimePref = mainViewController.separateTimePref;
            TimePref timePref = mainViewController.timePref;
            MatchOptionPref matchOptionPref = mainViewController.matchOptionPref;
            AutoSavePref autoSavePref = mainViewController.autoSavePref;
            ProblemPref problemPref = mainViewController.problemPref;
            ProblemPref analyzePref = mainViewController.analyzePref;
            AnalyzeGamePref analyzeGamePref = mainViewController.analyzeGamePref;
            MakeGamePref makeGamePref = mainViewController.makeGamePref;

            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("preference");

            // The panel width is truncated to int, because every layout value in this file is
            // saved as a whole number.
            int nameTimePanelWidth = (int)mainViewController.GetNameTimeViewWidth();
            // -1 marks that the window was not zoomed. It decides below whether the two
            // windowMaximized elements are written at all.
            int windowMaximizedBoardScaleNum = -1;
            int boardScaleNum;
            int windowMaximizedGraphSplitDistance = 0;
            int graphSplitDistance = 0;
            AppKit.NSWindow window = mainViewController.View.Window;
            // When the window is zoomed, the current split distance and board scale belong to the
            // zoomed layout, so they go under the windowMaximized names and the normal-size values
            // come from separate getters. When it is not zoomed, the current values are the normal
            // ones.
            if (window.IsZoomed) {
                windowMaximizedGraphSplitDistance = mainViewController.GetGraphSplitDistance();
                graphSplitDistance = mainViewController.GetNormalGraphSplitDistance();

                // Full screen is tested only inside the IsZoomed branch and takes priority there
                // over plain zoom; a window that is not zoomed is recorded as Normal.
                if (window.StyleMask.HasFlag(AppKit.NSWindowStyle.FullScreenWindow)) {
                    viewPref.MainWindowStatus = WindowStatus.FullScreen;
                    // Leaving full screen or zoom before the frame string below is built means the
                    // recorded frame is read after that exit was requested, not from the maximized
                    // layout.
                    window.ToggleFullScreen(null);
                } else {
                    viewPref.MainWindowStatus = WindowStatus.Zoom;
                    window.IsZoomed = false;
                }
                // Both scale numbers are saved when the window is zoomed; LoadPreference accepts
                // each one only within 0 to 4.
                windowMaximizedBoardScaleNum = mainViewController.windowMaximizedBoardScaleNum;
                boardScaleNum = mainViewController.normalWindowBoardScaleNum;
            } else {
                viewPref.MainWindowStatus = WindowStatus.Normal;
                boardScaleNum = mainViewController.boardScaleNum;
                graphSplitDistance = mainViewController.GetGraphSplitDistance();
            }
            // Coordinates are truncated to int and joined with commas in the form LoadPreference
            // splits on ','. For example, a frame at (100.7, 200.2) of 800 by 600 is written as
            // '100,200,800,600'.
            string str = string.Format("{0},{1},{2},{3}", (int)window.Frame.Location.X, (int)window.Frame.Location.Y, (int)window.Frame.Width, (int)window.Frame.Height);
            AppendElementAndText(doc, element, "mainWindowFrame", str);
            AppendElementAndText(doc, element, "mainWindowStatus", ((int)viewPref.MainWindowStatus).ToString());
            AppendElementAndText(doc, element, "nameTimePanelWidth", nameTimePanelWidth.ToString());
            AppendElementAndText(doc, element, "graphSplitDistance", graphSplitDistance.ToString());
            AppendElementAndText(doc, element, "normalWindowBoardScaleNum", boardScaleNum.ToString());
            // Only a zoomed save writes the two windowMaximized elements. On load their absence
            // leaves the controller's maximized values unchanged.
            if (windowMaximizedBoardScaleNum != -1) {
                AppendElementAndText(doc, element, "windowMaximizedBoardScaleNum", windowMaximizedBoardScaleNum.ToString());
                AppendElementAndText(doc, element, "windowMaximizedGraphSplitDistance", windowMaximizedGraphSplitDistance.ToString());
            }

            // The debug, tournament and analysis-result windows get the same unzoom treatment as
            // the main window but record no status, so they are restored at the frames saved here.
            AppKit.NSWindow debugWindow = mainViewController.debugWindowController.Window;
            if (debugWindow.IsZoomed) {
                if (debugWindow.StyleMask.HasFlag(AppKit.NSWindowStyle.FullScreenWindow)) {
                    debugWindow.ToggleFullScreen(null);
                } else {
                    debugWindow.IsZoomed = false;
                }
            }
            string debugWindowFrame = string.Format("{0},{1},{2},{3}", (int)debugWindow.Frame.Location.X, (int)debugWindow.Frame.Location.Y, (int)debugWindow.Frame.Width, (int)debugWindow.Frame.Height);
            AppendElementAndText(doc, element, "debugWindowFrame", debugWindowFrame);

            AppKit.NSWindow tournamentWindow = mainViewController.tournamentResultWindowController.Window;
            if (tournamentWindow.IsZoomed) {
                if (tournamentWindow.StyleMask.HasFlag(AppKit.NSWindowStyle.FullScreenWindow)) {
                    tournamentWindow.ToggleFullScreen(null);
                } else {
                    tournamentWindow.IsZoomed = false;
                }
            }
            string tournamentWindowFrame = string.Format("{0},{1},{2},{3}", (int)tournamentWindow.Frame.Location.X, (int)tournamentWindow.Frame.Location.Y, (int)tournamentWindow.Frame.Width, (int)tournamentWindow.Frame.Height);
            AppendElementAndText(doc, element, "tournamentWindowFrame", tournamentWindowFrame);

            AppKit.NSWindow analyzeGameResultWindow = mainViewController.analyzeGameResultWindowController.Window;
            if (analyzeGameResultWindow.IsZoomed) {
                if (analyzeGameResultWindow.StyleMask.HasFlag(AppKit.NSWindowStyle.FullScreenWindow)) {
                    analyzeGameResultWindow.ToggleFullScreen(null);
                } else {
                    analyzeGameResultWindow.IsZoomed = false;
                }
            }
            string analyzeGameResultWindowFrame = string.Format("{0},{1},{2},{3}", (int)analyzeGameResultWindow.Frame.Location.X, (int)analyzeGameResultWindow.Frame.Location.Y, (int)analyzeGameResultWindow.Frame.Width, (int)analyzeGameResultWindow.Frame.Height);
            AppendElementAndText(doc, element, "analyzeGameWindowFrame", analyzeGameResultWindowFrame);
            // The analysis window's split distance comes from its view controller rather than from
            // viewPref.
            AppendElementAndText(doc, element, "analyzeGraphSplitDistance", mainViewController.analyzeGameResultViewController.GetGraphSplitDistance().ToString());

            // The game-result window is only taken out of zoom; unlike the other windows, it has
            // no full-screen check.
            AppKit.NSWindow gameResultWindow = mainViewController.gameResultWindowController.Window;
            if (gameResultWindow.IsZoomed) {
                gameResultWindow.IsZoomed = false;
            }
            string gameResultWindowFrame = string.Format("{0},{1},{2},{3}", (int)gameResultWindow.Frame.Location.X, (int)gameResultWindow.Frame.Location.Y, (int)gameResultWindow.Frame.Width, (int)gameResultWindow.Frame.Height);
            AppendElementAndText(doc, element, "gameResultWindowFrame", gameResultWindowFrame);

            // Booleans are written with bool.ToString, giving 'True' or 'False', which bool.Parse
            // reads back; integers are written as decimal text.
            AppendElementAndText(doc, element, "isGameResultAscend", viewPref.IsGameResultAscend.ToString());
            AppendElementAndText(doc, element, "sortColumn", viewPref.SortColumn.ToString());
            AppendElementAndText(doc, element, "kifuType", ((int)viewPref.KifuType).ToString());
            AppendElementAndText(doc, element, "gameResultLimitCount", viewPref.GameResultLimitCount.ToString());
            AppendElementAndText(doc, element, "highlightLastMove", viewPref.HighlightLastMove.ToString());
            AppendElementAndText(doc, element, "animateMove", viewPref.AnimateMove.ToString());
            AppendElementAndText(doc, element, "hideEngineInfo", viewPref.HideEngineInfo.ToString());
            AppendElementAndText(doc, element, "saveScoreAndPvAsComment", viewPref.SaveScoreAndPvAsComment.ToString());
            AppendElementAndText(doc, element, "reverseGoteScore", viewPref.ReverseGoteScore.ToString());
            AppendElementAndText(doc, element, "scoreRange", viewPref.ScoreRange.ToString());
            AppendElementAndText(doc, element, "infoViewLocation", ((int)viewPref.InfoViewLocation).ToString());
            AppendElementAndText(doc, element, "digitGroup", viewPref.DigitGroup.ToString());
            AppendElementAndText(doc, element, "makeGraphFromComment", viewPref.MakeGraphFromComment.ToString());
            AppendElementAndText(doc, element, "convertPvFormatInComment", viewPref.ConvertPvFormatInComment.ToString());
            AppendElementAndText(doc, element, "floodgateNormalTime", viewPref.FloodgateNormalTime.ToString());
            AppendElementAndText(doc, element, "floodgateNormalIncrement", viewPref.FloodgateNormalIncrement.ToString());
            AppendElementAndText(doc, element, "playKomaoto", viewPref.PlayKomaoto.ToString());
            AppendElementAndText(doc, element, "komaotoNum", viewPref.KomaotoNum.ToString());
            AppendElementAndText(doc, element, "playByoyomiVoice", viewPref.PlayByoyomiVoice.ToString());
            AppendElementAndText(doc, element, "komaType", ((int)viewPref.KomaType).ToString());
            AppendElementAndText(doc, element, "boardNum", viewPref.BoardNum.ToString());
            AppendElementAndText(doc, element, "replaySpeed", viewPref.ReplaySpeed.ToString());
            // Saving the encoding by WebName produces the text that LoadPreference passes to
            // Encoding.GetEncoding.
            AppendElementAndText(doc, element, "savedFileEncoding", viewPref.SavedFileEncoding.WebName);

            // Directory strings are written unchanged; the XML escaping done on save and undone on
            // load handles any special characters.
            AppendElementAndText(doc, element, "openGameDir", openSavePref.openGameDir);
            AppendElementAndText(doc, element, "saveGameDir", openSavePref.saveGameDir);
            AppendElementAndText(doc, element, "openGameAnalysisDir", openSavePref.openGameAnalysisDir);
            AppendElementAndText(doc, element, "saveGameAnalysisDir", openSavePref.saveGameAnalysisDir);
            AppendElementAndText(doc, element, "saveImageDir", openSavePref.saveImageDir);

            // Enums are saved as their underlying int, so LoadPreference can cast the parsed
            // number straight back.
            AppendElementAndText(doc, element, "sentePlayerType", ((int)matchPref.SenteHumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, element, "senteHumanName", matchPref.SenteHumanEngine.HumanName);
            AppendElementAndText(doc, element, "senteEnginePath", matchPref.SenteHumanEngine.Engine.Path);
            AppendElementAndText(doc, element, "senteEngineSuffix", matchPref.SenteHumanEngine.Engine.Suffix);
            AppendElementAndText(doc, element, "gotePlayerType", ((int)matchPref.GoteHumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, element, "goteHumanName", matchPref.GoteHumanEngine.HumanName);
            AppendElementAndText(doc, element, "goteEnginePath", matchPref.GoteHumanEngine.Engine.Path);
            AppendElementAndText(doc, element, "goteEngineSuffix", matchPref.GoteHumanEngine.Engine.Suffix);
            AppendElementAndText(doc, element, "startingPosition", ((int)matchPref.StartingPosition).ToString());
            AppendElementAndText(doc, element, "teaiwari", ((int)matchPref.Teaiwari).ToString());
            AppendElementAndText(doc, element, "positionsFilePath", matchPref.PositionsFilePath);
            AppendElementAndText(doc, element, "randomOrder", matchPref.RandomOrder.ToString());
            AppendElementAndText(doc, element, "alternateTurnInEachPosition", matchPref.AlternateTurnInEachPosition.ToString());
            AppendElementAndText(doc, element, "isSeries", matchPref.IsSeries.ToString());
            AppendElementAndText(doc, element, "seriesGames", matchPref.SeriesGames.ToString());
            AppendElementAndText(doc, element, "alternateTurn", matchPref.AlternateTurn.ToString());

            AppendElementAndText(doc, element, "serverPlayerType", ((int)serverMatchPref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, element, "serverEnginePath", serverMatchPref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, element, "serverEngineSuffix", serverMatchPref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, element, "serverHostName", serverMatchPref.HostName);
            AppendElementAndText(doc, element, "serverLoginName", serverMatchPref.LoginName);
            // The password is written only when SavePassword is true, after passing through
            // CryptUtil.Crypt; otherwise the element is left out. The same pattern repeats for the
            // other two server profiles.
            if (serverMatchPref.SavePassword) {
                string encryptPass = CryptUtil.Crypt(serverMatchPref.Password);
                AppendElementAndText(doc, element, "serverPassword", encryptPass);
            }
            AppendElementAndText(doc, element, "serverSavePassword", serverMatchPref.SavePassword.ToString());
            AppendElementAndText(doc, element, "serverShowPasswordChar", serverMatchPref.ShowPasswordChar.ToString());

            AppendElementAndText(doc, element, "serverFloodgatePlayerType", ((int)serverMatchFloodgatePref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, element, "serverFloodgateEnginePath", serverMatchFloodgatePref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, element, "serverFloodgateEngineSuffix", serverMatchFloodgatePref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, element, "serverFloodgateHostName", serverMatchFloodgatePref.HostName);
            AppendElementAndText(doc, element, "serverFloodgateLoginName", serverMatchFloodgatePref.LoginName);
            if (serverMatchFloodgatePref.SavePassword) {
                string encryptPass = CryptUtil.Crypt(serverMatchFloodgatePref.Password);
                AppendElementAndText(doc, element, "serverFloodgatePassword", encryptPass);
            }
            AppendElementAndText(doc, element, "serverFloodgateSavePassword", serverMatchFloodgatePref.SavePassword.ToString());
            AppendElementAndText(doc, element, "serverFloodgateShowPasswordChar", serverMatchFloodgatePref.ShowPasswordChar.ToString());
            AppendElementAndText(doc, element, "serverFloodgateLogoutWhenRejected", serverMatchFloodgatePref.FloodgateLogoutWhenRejected.ToString());
            AppendElementAndText(doc, element, "serverFloodgateReLogin", serverMatchFloodgatePref.FloodgateReLogin.ToString());
            AppendElementAndText(doc, element, "serverFloodgateUseNormalTime", serverMatchFloodgatePref.FloodgateUseNormalTime.ToString());
            AppendElementAndText(doc, element, "serverFloodgateAvailableTime", serverMatchFloodgatePref.FloodgateAvailableTime.ToString());
            AppendElementAndText(doc, element, "serverFloodgateByoIncTime", serverMatchFloodgatePref.FloodgateByoIncTime.ToString());
            AppendElementAndText(doc, element, "serverFloodgateUseByoyomi", serverMatchFloodgatePref.FloodgateUseByoyomi.ToString());

            AppendElementAndText(doc, element, "serverDenryuPlayerType", ((int)serverMatchDenryuPref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, element, "serverDenryuEnginePath", serverMatchDenryuPref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, element, "serverDenryuEngineSuffix", serverMatchDenryuPref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, element, "serverDenryuHostName", serverMatchDenryuPref.HostName);
            AppendElementAndText(doc, element, "serverDenryuLoginName", serverMatchDenryuPref.LoginName);
            if (serverMatchDenryuPref.SavePassword) {
                string encryptPass = CryptUtil.Crypt(serverMatchDenryuPref.Password);
                AppendElementAndText(doc, element, "serverDenryuPassword", encryptPass);
            }
            AppendElementAndText(doc, element, "serverDenryuSavePassword", serverMatchDenryuPref.SavePassword.ToString());
            AppendElementAndText(doc, element, "serverDenryuShowPasswordChar", serverMatchDenryuPref.ShowPasswordChar.ToString());

            AppendElementAndText(doc, element, "p2pPlayerType", ((int)p2pMatchPref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, element, "p2pEnginePath", p2pMatchPref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, element, "p2pEngineSuffix", p2pMatchPref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, element, "p2pIsServer", p2pMatchPref.IsServer.ToString());
            AppendElementAndText(doc, element, "p2pIsFirstSente", p2pMatchPref.IsFirstSente.ToString());
            AppendElementAndText(doc, element, "p2pHostName", p2pMatchPref.HostName);
            AppendElementAndText(doc, element, "p2pLoginName", p2pMatchPref.LoginName);
            AppendElementAndText(doc, element, "p2pUseEngineNameAsLoginName", p2pMatchPref.UseEngineNameAsLoginName.ToString());
            AppendElementAndText(doc, element, "p2pIsSeries", p2pMatchPref.IsSeries.ToString());
            AppendElementAndText(doc, element, "p2pSeriesGames", p2pMatchPref.SeriesGames.ToString());
            AppendElementAndText(doc, element, "p2pAlternateTurn", p2pMatchPref.AlternateTurn.ToString());

            AppendElementAndText(doc, element, "tournamentIsRoundRobin", tournamentPref.IsRoundRobin.ToString());
            AppendElementAndText(doc, element, "tournamentGauntletEngineName", tournamentPref.GauntletEngine.Name);
            AppendElementAndText(doc, element, "tournamentGauntletEnginePath", tournamentPref.GauntletEngine.Path);
            AppendElementAndText(doc, element, "tournamentGauntletEngineSuffix", tournamentPref.GauntletEngine.Suffix);
            // Participants are written as path and suffix pairs in list order. LoadPreference
            // depends on this to attach each suffix to the path before it. Participant names are
            // not written.
            foreach (Engine engine in tournamentPref.ParticipantEngineList) {
                AppendElementAndText(doc, element, "tournamentParticipantPath", engine.Path);
                AppendElementAndText(doc, element, "tournamentParticipantSuffix", engine.Suffix);
            }
            AppendElementAndText(doc, element, "tournamentSeriesGames", tournamentPref.SeriesGames.ToString());

            AppendElementAndText(doc, element, "senteAvailableTime", separateTimePref.SenteAvailableTime.ToString());
            AppendElementAndText(doc, element, "goteAvailableTime", separateTimePref.GoteAvailableTime.ToString());
            AppendElementAndText(doc, element, "bothTimeSame", separateTimePref.BothTimeSame.ToString());
            AppendElementAndText(doc, element, "senteByoyomiTime", separateTimePref.SenteByoyomiTime.ToString());
            AppendElementAndText(doc, element, "goteByoyomiTime", separateTimePref.GoteByoyomiTime.ToString());
            AppendElementAndText(doc, element, "bothByoyomiSame", separateTimePref.BothByoyomiSame.ToString());
            AppendElementAndText(doc, element, "senteIncrementTime", separateTimePref.SenteIncrementTime.ToString());
            AppendElementAndText(doc, element, "goteIncrementTime", separateTimePref.GoteIncrementTime.ToString());
            AppendElementAndText(doc, element, "bothIncrementSame", separateTimePref.BothIncrementSame.ToString());
            AppendElementAndText(doc, element, "addTimeType", ((int)separateTimePref.AddTimeType).ToString());

            // These values come from timePref but keep the p2p prefix that LoadPreference looks
            // for.
            AppendElementAndText(doc, element, "p2pAvailableTime", timePref.AvailableTime.ToString());
            AppendElementAndText(doc, element, "p2pByoyomiTime", timePref.ByoyomiTime.ToString());
            AppendElementAndText(doc, element, "p2pIncrementTime", timePref.IncrementTime.ToString());
            AppendElementAndText(doc, element, "p2pAddTimeType", ((int)timePref.AddTimeType).ToString());

            AppendElementAndText(doc, element, "adjudicateDraw", matchOptionPref.AdjudicateDraw.ToString());
            AppendElementAndText(doc, element, "drawMoves", matchOptionPref.DrawMoves.ToString());
            AppendElementAndText(doc, element, "loseTimeout", matchOptionPref.LoseTimeout.ToString());

            AppendElementAndText(doc, element, "isAutoSave", autoSavePref.IsAutoSave.ToString());
            AppendElementAndText(doc, element, "autoSavePath", autoSavePref.Path);
            AppendElementAndText(doc, element, "autoSaveKifuType", ((int)autoSavePref.KifuType).ToString());

            AppendElementAndText(doc, element, "problemEnginePath", problemPref.Engine.Path);
            AppendElementAndText(doc, element, "problemEngineSuffix", problemPref.Engine.Suffix);
            AppendElementAndText(doc, element, "problemIsInfinite", problemPref.IsInfinite.ToString());
            AppendElementAndText(doc, element, "problemLimitTime", problemPref.LimitTime.ToString());
            AppendElementAndText(doc, element, "problemSearchPath", problemPref.SearchPath);
            AppendElementAndText(doc, element, "problemSearchSubfolders", problemPref.SearchSubfolders.ToString());
            AppendElementAndText(doc, element, "problemIsCSA", problemPref.IsCSA.ToString());
            AppendElementAndText(doc, element, "problemIsKIF", problemPref.IsKIF.ToString());
            AppendElementAndText(doc, element, "problemIsKI2", problemPref.IsKI2.ToString());
            AppendElementAndText(doc, element, "problemIsBOD", problemPref.IsBOD.ToString());
            AppendElementAndText(doc, element, "problemIsPSN", problemPref.IsPSN.ToString());
            AppendElementAndText(doc, element, "problemSavedType", ((int)problemPref.SavedType).ToString());
            AppendElementAndText(doc, element, "problemDontOverwrite", problemPref.DontOverwrite.ToString());

            AppendElementAndText(doc, element, "analyzeEnginePath", analyzePref.Engine.Path);
            AppendElementAndText(doc, element, "analyzeEngineSuffix", analyzePref.Engine.Suffix);
            AppendElementAndText(doc, element, "analyzeIsInfinite", analyzePref.IsInfinite.ToString());
            AppendElementAndText(doc, element, "analyzeLimitTime", analyzePref.LimitTime.ToString());

            AppendElementAndText(doc, element, "analyzeGameEnginePath", analyzeGamePref.Engine.Path);
            AppendElementAndText(doc, element, "analyzeGameEngineSuffix", analyzeGamePref.Engine.Suffix);
            AppendElementAndText(doc, element, "analyzeGameTimePerMove", analyzeGamePref.TimePerMove.ToString());
            AppendElementAndText(doc, element, "analyzeGameFromStartingPosition", analyzeGamePref.FromStartingPosition.ToString());
            AppendElementAndText(doc, element, "analyzeGameSearchPath", analyzeGamePref.SearchPath);
            AppendElementAndText(doc, element, "analyzeGameSearchSubfolders", analyzeGamePref.SearchSubfolders.ToString());
            AppendElementAndText(doc, element, "analyzeGameIsCSA", analyzeGamePref.IsCSA.ToString());
            AppendElementAndText(doc, element, "analyzeGameIsKIF", analyzeGamePref.IsKIF.ToString());
            AppendElementAndText(doc, element, "analyzeGameIsKI2", analyzeGamePref.IsKI2.ToString());
            AppendElementAndText(doc, element, "analyzeGameIsPSN", analyzeGamePref.IsPSN.ToString());
            AppendElementAndText(doc, element, "analyzeGameDontOverwrite", analyzeGamePref.DontOverwrite.ToString());

            AppendElementAndText(doc, element, "makeGameBranch", makeGamePref.MakeBranch.ToString());

            // The root is attached only after all its children exist; an XmlDocument allows one
            // root element, so this document must start empty.
            doc.AppendChild(element);

            string currentFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string savedPath = Path.Combine(currentFolder, "Shogidokoro.xml");
            // Save replaces any existing file. An exception here propagates and skips the per-user
            // copy.
            doc.Save(savedPath);

            SaveToLocalUserAppData(doc, "Shogidokoro.xml");
        }

        /// <summary>
        /// Recursive walker for GameResult.xml, using the same scheme as LoadEngine. At list level
        /// gameResult is null. Each gameResult element creates a GameResult, recurses into its
        /// leaves and is appended afterwards. A leaf found at list level dereferences null and is
        /// skipped by the per-child try.
        /// </summary>
        private static void LoadGameResult(XmlNode parent, List<GameResult> gameResultList, GameResult gameResult)
        {
            for (XmlNode child = parent.FirstChild; child != null; child = child.NextSibling) {
                if (child.NodeType == XmlNodeType.Element) {
                    try {
                        if (child.Name.Equals("gameResultList")) {
                            LoadGameResult(child, gameResultList, null);
                        } else if (child.Name.Equals("gameResult")) {
                            GameResult r = new GameResult();
                            LoadGameResult(child, gameResultList, r);
                            gameResultList.Add(r);
                        } else if (child.Name.Equals("date")) {
                            // date holds DateTime.Ticks as a decimal integer. new DateTime(ticks)
                            // restores the same instant with Kind Unspecified, so a Local or Utc
                            // kind is not kept. A value outside DateTime's range throws, and only
                            // this field is skipped.
                            long lg = long.Parse(child.InnerText);
                            gameResult.Date = new DateTime(lg);
                        } else if (child.Name.Equals("sente")) {
                            gameResult.Sente = child.InnerText;
                        } else if (child.Name.Equals("gote")) {
                            gameResult.Gote = child.InnerText;
                        } else if (child.Name.Equals("status")) {
                            // status and reason are enum values saved as integers and cast back
                            // without range checks.
                            gameResult.Status = (EndStatus)int.Parse(child.InnerText);
                        } else if (child.Name.Equals("tesu")) {
                            gameResult.Tesu = int.Parse(child.InnerText);
                        } else if (child.Name.Equals("reason")) {
                            gameResult.Reason = (EndReason)int.Parse(child.InnerText);
                        } else if (child.Name.Equals("komaochi")) {
                            gameResult.IsKomaochi = bool.Parse(child.InnerText);
                        } else if (child.Name.Equals("kifu")) {
                            gameResult.KifuStr = child.InnerText;
                        } else if (child.Name.Equals("scoreList")) {
                            gameResult.ScoreListStr = child.InnerText;
                        }
                    } catch (Exception) {
                        // ignore
                    }
                }
            }
        }


        /// <summary>
        /// Writes the structure LoadGameResult reads: a gameResultList root with one gameResult per
        /// entry, in list order, each holding nine leaves.
        /// </summary>
        private static void SaveGameResult(XmlDocument doc, List<GameResult> gameResultList)
        {
            XmlElement element = doc.CreateElement("gameResultList");

            foreach (GameResult result in gameResultList) {
                XmlElement e = AppendElement(doc, element, "gameResult");
                // Ticks keeps full precision, so the reloaded Date compares equal to the saved
                // one, since DateTime equality looks only at ticks.
                AppendElementAndText(doc, e, "date", result.Date.Ticks.ToString());
                AppendElementAndText(doc, e, "sente", result.Sente);
                AppendElementAndText(doc, e, "gote", result.Gote);
                AppendElementAndText(doc, e, "status", ((int)result.Status).ToString());
                AppendElementAndText(doc, e, "tesu", result.Tesu.ToString());
                AppendElementAndText(doc, e, "reason", ((int)result.Reason).ToString());
                AppendElementAndText(doc, e, "komaochi", result.IsKomaochi.ToString());
                AppendElementAndText(doc, e, "kifu", result.KifuStr);
                AppendElementAndText(doc, e, "scoreList", result.ScoreListStr);
            }

            doc.AppendChild(element);
        }

        /// <summary>
        /// Follows the same pattern as SaveEnginePreference but writes GameResult.xml; exceptions
        /// propagate to the caller.
        /// </summary>
        public static void SaveGameResultPreference(List<GameResult> gameResultList)
        {
            XmlDocument doc = new XmlDocument();

            SaveGameResult(doc, gameResultList);

            string currentFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string savedPath = Path.Combine(currentFolder, "GameResult.xml");
            doc.Save(savedPath);

            SaveToLocalUserAppData(doc, "GameResult.xml");
        }

        /// <summary>
        /// Fills gameAnalysis from the file at path. Any failure is swallowed, including a missing
        /// file, malformed XML or a first node that is not an element. The caller can tell a failed
        /// load from an empty one only by inspecting gameAnalysis afterwards.
        /// </summary>
        public static void LoadGameAnalysisFile(string path, GameAnalysis gameAnalysis)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver set, XmlDocument does not fetch external resources, such as a DTD
            // or external entities, that the file refers to.
            doc.XmlResolver = null;
            try {
                doc.Load(path);
                LoadGameAnalysis((XmlElement)doc.FirstChild, gameAnalysis, null);
            } catch (Exception) {
                // ignore
            }
        }

        // Save/Load analyzed game results...
        private static void LoadGameAnalysis(XmlNode parent, GameAnalysis gameAnalysis, GameAnalysisInfo gameAnalysisInfo)
        {
            // The root level passes gameAnalysis and a null info. analysisInfoList recurses at
            // that same level. Each analysisInfo recurses with a new GameAnalysisInfo and a null
            // gameAnalysis. As a result, move, score, bound and pv succeed only inside
            // analysisInfo, and the game-level leaves succeed only outside it.
            for (XmlNode child = parent.FirstChild; child != null; child = child.NextSibling) {
                if (child.NodeType == XmlNodeType.Element) {
                    try {
                        if (child.Name.Equals("analysisInfo")) {
                            GameAnalysisInfo info = new GameAnalysisInfo();
                            LoadGameAnalysis(child, null, info);
                            // Each info is added after its leaves are read, in file order, which
                            // is the order SaveGameAnalysis wrote InfoList.
                            gameAnalysis.InfoList.Add(info);
                        } else if (child.Name.Equals("move")) {
                            gameAnalysisInfo.MoveStr = child.InnerText;
                        } else if (child.Name.Equals("score")) {
                            gameAnalysisInfo.ScoreStr = child.InnerText;
                        } else if (child.Name.Equals("bound")) {
                            // bound is optional. When the element is absent, the info keeps the
                            // BoundStr value it had after construction.
                            gameAnalysisInfo.BoundStr = child.InnerText;
                        } else if (child.Name.Equals("pv")) {
                            gameAnalysisInfo.PvStr = child.InnerText;
                        } else if (child.Name.Equals("kifu")) {
                            // kifu and scoreList share names with leaves in GameResult.xml, but
                            // here they are read into GameAnalysis; the two formats use separate
                            // walkers.
                            gameAnalysis.KifuStr = child.InnerText;
                        } else if (child.Name.Equals("scoreList")) {
                            gameAnalysis.ScoreListStr = child.InnerText;
                        } else if (child.Name.Equals("engineName")) {
                            gameAnalysis.EngineName = child.InnerText;
                        } else if (child.Name.Equals("timePerMove")) {
                            gameAnalysis.TimePerMoveStr = child.InnerText;
                        } else if (child.Name.Equals("analysisScoreList")) {
                            gameAnalysis.AnalysisScoreListStr = child.InnerText;
                        } else if (child.Name.Equals("analysisInfoList")) {
                            LoadGameAnalysis(child, gameAnalysis, null);
                        }
                    } catch (Exception) {
                        // ignore
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from building or saving the document is swallowed, so the caller gets no
        /// signal on failure. No per-user copy is made for analysis files.
        /// </summary>
        public static void SaveGameAnalysisFile(string path, GameAnalysis gameAnalysis)
        {
            XmlDocument doc = new XmlDocument();
            try {
                SaveGameAnalysis(doc, gameAnalysis);
                doc.Save(path);
            } catch (Exception) {
                // ignore
            }
        }

        /// <summary>
        /// Writes the game-level strings first and then the analysisInfoList wrapper.
        /// LoadGameAnalysis matches elements by name, so it does not depend on this order.
        /// </summary>
        private static void SaveGameAnalysis(XmlDocument doc, GameAnalysis gameAnalysis)
        {
            XmlElement gameAnalysisElement = doc.CreateElement("gameAnalysis");

            AppendElementAndText(doc, gameAnalysisElement, "kifu", gameAnalysis.KifuStr);
            AppendElementAndText(doc, gameAnalysisElement, "scoreList", gameAnalysis.ScoreListStr);
            AppendElementAndText(doc, gameAnalysisElement, "engineName", gameAnalysis.EngineName);
            AppendElementAndText(doc, gameAnalysisElement, "timePerMove", gameAnalysis.TimePerMoveStr);
            AppendElementAndText(doc, gameAnalysisElement, "analysisScoreList", gameAnalysis.AnalysisScoreListStr);

            // analysisInfoList is written even when InfoList is empty. The empty wrapper loads
            // back as no entries.
            XmlElement analysisInfoListElement = AppendElement(doc, gameAnalysisElement, "analysisInfoList");

            foreach (GameAnalysisInfo info in gameAnalysis.InfoList) {
                XmlElement e = AppendElement(doc, analysisInfoListElement, "analysisInfo");
                AppendElementAndText(doc, e, "move", info.MoveStr);
                AppendElementAndText(doc, e, "score", info.ScoreStr);
                // bound is written only for a non-empty BoundStr. For an empty value the element
                // is left out, and the loaded info keeps its constructed value.
                if (!info.BoundStr.Equals("")) {
                    AppendElementAndText(doc, e, "bound", info.BoundStr);
                }
                AppendElementAndText(doc, e, "pv", info.PvStr);
            }

            doc.AppendChild(gameAnalysisElement);
        }

        /// <summary>
        /// Writes a second copy of doc under fileName in the per-user folder that VersionUtil
        /// returns, or skips it when that path is null. LoadPreference reads only the copies beside
        /// the entry assembly, not these.
        /// </summary>
        private static void SaveToLocalUserAppData(XmlDocument doc, string fileName)
        {
            string localUserAppDataPath = VersionUtil.GetLocalUserAppDataPath();
            if (localUserAppDataPath != null) {
                string str = Path.Combine(localUserAppDataPath, fileName);
                doc.Save(str);
            }
        }
    }
}
