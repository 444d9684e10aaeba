/*
 * Saves and restores the program's settings, engine list, game-result history and game-analysis
 * files as XML. Each save routine builds an XmlDocument from the controller's preference objects
 * or a list, using two small element helpers, and writes it beside the entry assembly. The three
 * settings files also get a copy in the local user app-data folder. The load routines read only
 * the copies beside the entry assembly. They walk each file's elements by name and assign values
 * back into the same objects, so element names and value formats must match on both sides. Parse
 * failures are caught and ignored, not reported.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CoreGraphics;
using AppKit;
using Foundation;

namespace ShogidokoroApple
{
    /// <summary>
    /// A static helper that holds no state. Every method takes the document, list or controller it
    /// works on as an argument, and the public methods pair up as savers and loaders of the same
    /// four file layouts.
    /// </summary>
    static class XMLUtil
    {
        /// <summary>
        /// Creates an element named elemName under parentElem holding one text node with innerText.
        /// Every leaf value written by this class goes through here, so each setting becomes one
        /// element whose InnerText the loaders parse back. Both nodes are created by the same
        /// document, which XmlNode.AppendChild requires; a node from another document would be
        /// rejected.
        /// </summary>
        static void AppendElementAndText(XmlDocument document, XmlNode parentElem, string elemName, string innerText)
        {
            XmlElement elem = document.CreateElement(elemName);
            XmlText text = document.CreateTextNode(innerText);
            // The element is attached to its parent before its text child is added. The result is
            // the same as the reverse order, since both nodes come from the same document.
            parentElem.AppendChild(elem);
            elem.AppendChild(text);
        }

        /// <summary>
        /// Creates an empty container element under parentElem and returns it so the caller can add
        /// children to it. SaveEngine uses it for each engine and option, SaveGameResult for each
        /// entry, and SaveGameAnalysis for the info list and its entries.
        /// </summary>
        static XmlElement AppendElement(XmlDocument document, XmlNode parentElem, string elemName)
        {
            XmlElement elem = document.CreateElement(elemName);
            parentElem.AppendChild(elem);
            return elem;
        }

        /// <summary>
        /// Recursive reader for the engine file; the three trailing arguments say what the current
        /// level fills in. At list level, engine and option are null, and each engine element gets
        /// a new Engine that a nested call fills before it is added to engineList. Inside an
        /// engine, each option element gets a new USIOption filled by a further call in which only
        /// option is set. Unknown element names are ignored. A name that does not fit the level,
        /// such as name while engine is null, throws on the null reference and that element is
        /// skipped.
        /// </summary>
        static void LoadEngine(XmlNode parent, List<Engine> engineList, Engine engine, USIOption option)
        {
            // Walks the direct children of parent in document order. Only element nodes are
            // handled, so text or comment nodes between elements are passed over without effect.
            for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    // Each child element has its own try. A failure on one child, such as a null
                    // target object, drops only that child, and the loop goes on with the next
                    // sibling. The recursive calls catch their own failures, so a bad field inside
                    // an engine does not stop that engine from being added to the list.
                    try
                    {
                        if (node.Name.Equals("engineList"))
                        {
                            // A nested engineList is read at the same level with no current
                            // engine, so its engine children land in the same engineList as any
                            // found directly under parent.
                            LoadEngine(node, engineList, null, null);
                        }
                        else if (node.Name.Equals("engine"))
                        {
                            // The engine is added only after the nested call has read all its
                            // children, so it enters the list fully populated. An engine element
                            // with no children still adds an Engine holding whatever its
                            // constructor set.
                            Engine tmpEngine = new Engine();
                            LoadEngine(node, engineList, tmpEngine, null);
                            engineList.Add(tmpEngine);
                        }
                        else if (node.Name.Equals("name"))
                        {
                            // Reached with a non-null engine only inside an engine element. At
                            // list level engine is null, the assignment throws, and the element is
                            // skipped by the catch.
                            engine.Name = node.InnerText;
                        }
                        else if (node.Name.Equals("suffix"))
                        {
                            engine.Suffix = node.InnerText;
                        }
                        else if (node.Name.Equals("author"))
                        {
                            engine.Author = node.InnerText;
                        }
                        else if (node.Name.Equals("path"))
                        {
                            engine.Path = node.InnerText;
                        }
                        else if (node.Name.Equals("option"))
                        {
                            // The option gets its own nested call so that optionName and
                            // optionValue inside it go to this USIOption and not to the
                            // surrounding engine.
                            USIOption tmpOption = new USIOption();
                            // engineList and engine are passed as null, so inside an option only
                            // optionName and optionValue can succeed. Any other name there, such
                            // as a stray name element, throws on the null engine and is skipped.
                            LoadEngine(node, null, null, tmpOption);
                            // Appends to the engine given to this call. An option element outside
                            // any engine reaches here with engine null; the Add throws, and the
                            // option already built by the nested call is discarded.
                            engine.USIOptionList.Add(tmpOption);
                        }
                        else if (node.Name.Equals("optionName"))
                        {
                            // option is non-null only in calls made from the option branch.
                            // Elsewhere this assignment throws and the element is dropped by the
                            // catch.
                            option.Name = node.InnerText;
                        }
                        else if (node.Name.Equals("optionValue"))
                        {
                            option.SendValue = node.InnerText;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the engine file layout. The root engineList holds one engine per list entry, in
        /// list order, each with name, suffix, author and path. Then comes one option element per
        /// USIOptionList entry, holding optionName and optionValue. This is the shape LoadEngine
        /// expects, so element names here and there must stay identical.
        /// </summary>
        static void SaveEngine(XmlDocument doc, List<Engine> engineList)
        {
            XmlElement engineListElem = doc.CreateElement("engineList");
            // An empty engineList still produces an engineList root with no children, which
            // LoadEngine reads as zero engines.
            foreach (Engine engine in engineList)
            {
                XmlElement engineElem = AppendElement(doc, engineListElem, "engine");
                AppendElementAndText(doc, engineElem, "name", engine.Name);
                AppendElementAndText(doc, engineElem, "suffix", engine.Suffix);
                AppendElementAndText(doc, engineElem, "author", engine.Author);
                AppendElementAndText(doc, engineElem, "path", engine.Path);
                // Options are written after the four text fields of their engine and inside the
                // same engine element. LoadEngine attaches them to that engine whatever their
                // position among its children.
                foreach (USIOption option in engine.USIOptionList)
                {
                    XmlElement optionElem = AppendElement(doc, engineElem, "option");
                    AppendElementAndText(doc, optionElem, "optionName", option.Name);
                    AppendElementAndText(doc, optionElem, "optionValue", option.SendValue);
                }
            }
            // The root is attached only after all children are built, and it becomes the
            // document's sole child. LoadPreference reaches it through doc.FirstChild.
            doc.AppendChild(engineListElem);
        }

        /// <summary>
        /// Writes the engine list to Engine.xml in the entry assembly's directory, then the same
        /// document to the app-data folder if one is available. Exceptions from either save are not
        /// caught here and reach the caller. If the first save throws, the second copy is not
        /// written.
        /// </summary>
        public static void SaveEnginePreference(List<Engine> engineList)
        {
            XmlDocument doc = new XmlDocument();
            SaveEngine(doc, engineList);
            // The directory comes from the entry assembly's file location. LoadPreference builds
            // its read paths the same way, so a file saved here is the one it loads.
            string exeFile = Assembly.GetEntryAssembly().Location;
            string dirPath = Path.GetDirectoryName(exeFile);
            string filePath = Path.Combine(dirPath, "Engine.xml");
            doc.Save(filePath);
            SaveToLocalUserAppData(doc, "Engine.xml");
        }

        /// <summary>
        /// Restores settings, the engine list and game results from three files beside the entry
        /// assembly: Shogidokoro.xml, Engine.xml and GameResult.xml. Each file is optional and read
        /// on its own. A missing file changes nothing, and a failure partway through a file keeps
        /// the values read before it. Values are written straight into the preference objects held
        /// by the controller, fetched once into locals, so those references and their nested
        /// objects must already exist. The main window must also exist, since its frame and screen
        /// are used.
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
            // Captured before any saved frame is applied, so it holds the window's size as it was
            // on entry. It is the fallback when a saved size does not fit the working area.
            CGSize prevWindowSize = mainViewController.View.Window.Frame.Size;

        	// Same directory rule as the save methods, so the files read here are the ones those
        	// methods write first; the app-data copies are never read in this class.
        	string exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        	string prefPath = Path.Combine(exeDir, "Shogidokoro.xml");
        	// Without the settings file the whole block is skipped and every preference object
        	// keeps the values it had on entry.
        	if (File.Exists(prefPath)) {
        		var doc = new XmlDocument();
            	// One try covers the whole loop. The first element that fails to parse ends
            	// reading of this file, keeping every value assigned from earlier elements and
            	// leaving later ones at their current values. Example: an unknown name under
            	// savedFileEncoding stops the loop, so openGameDir and everything after it keep
            	// their prior values.
            	try 
            	{
                	doc.Load(prefPath);
                	// Iterates the children of the document's first node, which is taken as the
                	// root written by SavePreference. The foreach casts each child to XmlElement,
                	// so a non-element child such as a comment throws and ends the load. If the
                	// first node is not the root, for example a declaration, it has no children
                	// and the loop runs zero times.
                	foreach (XmlElement topNode in doc.FirstChild) 
                	{
                    	// The value has the form "x,y,width,height" in integers, as written by
                    	// SavePreference. The window is moved to the saved origin at once, before
                    	// GetWorkingArea is asked about that window; the size is not applied to
                    	// the window here.
                    	if (topNode.Name.Equals("mainWindowFrame")) 
                    	{
	                        // Fewer than four comma-separated parts throws
	                        // IndexOutOfRangeException, and a part that is not an integer throws
	                        // FormatException. Either one ends the whole load through the outer
	                        // catch.
	                        string[] origin = topNode.InnerText.Split(',');
	                        var windowOrigin = new CGPoint(int.Parse(origin[0]), int.Parse(origin[1]));
	                        var windowSize = new CGSize(int.Parse(origin[2]), int.Parse(origin[3]));
	                        mainViewController.View.Window.SetFrameOrigin(windowOrigin);
	                        var screenSize = ScreenUtil.GetWorkingArea(mainViewController.View.Window);
	                        // A saved size wider or taller than the working area is replaced by
	                        // the size captured on entry. Example: a saved 1600 by 1000 against a
	                        // working area of 1440 by 877 fails on width, so prevWindowSize is
	                        // used. A saved 1200 by 800 fits and is kept.
	                        if (windowSize.Width > screenSize.Width || windowSize.Height > screenSize.Height) 
	                        {
	                            windowSize = prevWindowSize;
	                        }
                            // The origin goes to ScreenUtil together with the final size and the
                            // location currently held in viewPref.MainWindowFrame, and the result
                            // replaces the origin. The combined frame is only stored in viewPref;
                            // its size is not applied to the window here.
                            windowOrigin = ScreenUtil.ResetWindowLocationIfOutOfScreen(windowOrigin, windowSize, viewPref.MainWindowFrame.Location);
	                        viewPref.MainWindowFrame = new CGRect(windowOrigin, windowSize);
                    	} else if (topNode.Name.Equals("mainWindowStatus")) {
                        	// Stored as the integer value of WindowStatus. The enum cast accepts
                        	// any integer, including one with no named member, so an out-of-range
                        	// number is kept as it is.
                        	viewPref.MainWindowStatus = (WindowStatus)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("nameTimePanelWidth")) {
                        	// Plain integer settings like this one are taken without any range
                        	// check; only the board scale numbers and scoreRange are validated in
                        	// this method.
                        	viewPref.NameTimePanelWidth = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("graphSplitDistance")) {
                        	viewPref.GraphSplitDistance = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("windowMaximizedGraphSplitDistance")) {
                        	viewPref.WindowMaximizedGraphSplitDistance = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("normalWindowBoardScaleNum")) {
							// Only 0 through 4 are accepted. A value such as 5 or -1 is ignored
							// and the controller keeps its current scale number. A non-integer
							// still throws and ends the load.
							int scaleNum = int.Parse(topNode.InnerText);
							if (0 <= scaleNum && scaleNum <= 4) {
                        		mainViewController.normalWindowBoardScaleNum = scaleNum;
							}
                    	} else if (topNode.Name.Equals("windowMaximizedBoardScaleNum")) {
							// Same 0 to 4 rule for the maximized-window scale. This element is
							// absent when the window was not zoomed at save time, and the
							// controller's field then stays unchanged.
							int scaleNum = int.Parse(topNode.InnerText);
							if (0 <= scaleNum && scaleNum <= 4) {
                        		mainViewController.windowMaximizedBoardScaleNum = scaleNum;
							}
                    	} else if (topNode.Name.Equals("debugWindowFrame")) {
	                        // The other window frames use the same "x,y,width,height" format but
	                        // skip the working-area size check. Only the origin passes through
	                        // ScreenUtil, with the location already in viewPref as the third
	                        // argument. The frame is recorded in viewPref and the window itself is
	                        // not moved here.
	                        string[] origin = topNode.InnerText.Split(',');
	                        var debugWindowOrigin = new CGPoint(int.Parse(origin[0]), int.Parse(origin[1]));
	                        var debugWindowSize = new CGSize(int.Parse(origin[2]), int.Parse(origin[3]));
                            debugWindowOrigin = ScreenUtil.ResetWindowLocationIfOutOfScreen(debugWindowOrigin, debugWindowSize, viewPref.DebugWindowFrame.Location);
	                        viewPref.DebugWindowFrame = new CGRect(debugWindowOrigin, debugWindowSize);
                    	} else if (topNode.Name.Equals("tournamentWindowFrame")) {
	                        string[] origin = topNode.InnerText.Split(',');
	                        var tournamentWindowOrigin = new CGPoint(int.Parse(origin[0]), int.Parse(origin[1]));
	                        var tournamentWindowSize = new CGSize(int.Parse(origin[2]), int.Parse(origin[3]));
                            tournamentWindowOrigin = ScreenUtil.ResetWindowLocationIfOutOfScreen(tournamentWindowOrigin,
                                tournamentWindowSize, viewPref.TournamentWindowFrame.Location);
	                        viewPref.TournamentWindowFrame = new CGRect(tournamentWindowOrigin, tournamentWindowSize);
                    	} else if (topNode.Name.Equals("analyzeGameWindowFrame")) {
	                        string[] origin = topNode.InnerText.Split(',');
	                        var analyzeGameWindowOrigin = new CGPoint(int.Parse(origin[0]), int.Parse(origin[1]));
	                        var analyzeGameWindowSize = new CGSize(int.Parse(origin[2]), int.Parse(origin[3]));
                            analyzeGameWindowOrigin = ScreenUtil.ResetWindowLocationIfOutOfScreen(analyzeGameWindowOrigin,
                                analyzeGameWindowSize, viewPref.AnalyzeGameWindowFrame.Location);
	                        viewPref.AnalyzeGameWindowFrame = new CGRect(analyzeGameWindowOrigin, analyzeGameWindowSize);
                    	} else if (topNode.Name.Equals("analyzeGraphSplitDistance")) {
                        	// Split distance for the analysis-result view; SavePreference writes
                        	// it from that view controller's current split.
                        	viewPref.AnalyzeGraphSplitDistance = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("gameResultWindowFrame")) {
	                        string[] origin = topNode.InnerText.Split(',');
	                        var gameResultWindowOrigin = new CGPoint(int.Parse(origin[0]), int.Parse(origin[1]));
	                        var gameResultWindowSize = new CGSize(int.Parse(origin[2]), int.Parse(origin[3]));
                            gameResultWindowOrigin = ScreenUtil.ResetWindowLocationIfOutOfScreen(gameResultWindowOrigin,
                                gameResultWindowSize, viewPref.GameResultWindowFrame.Location);
	                        viewPref.GameResultWindowFrame = new CGRect(gameResultWindowOrigin, gameResultWindowSize);
                    	} else if (topNode.Name.Equals("isGameResultAscend")) {
                        	// Boolean values use bool.Parse, which accepts "True" or "False" in
                        	// any letter case. That matches the bool.ToString output
                        	// SavePreference writes. Anything else throws and ends the load.
                        	viewPref.IsGameResultAscend = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("sortColumn")) {
                        	viewPref.SortColumn = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("kifuType")) {
                        	// Enum settings such as KifuType, InfoViewLocation and KomaType are
                        	// stored as their integer values and cast back without checking that
                        	// the number is defined.
                        	viewPref.KifuType = (KifuType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("gameResultLimitCount")) {
                        	viewPref.GameResultLimitCount = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("highlightLastMove")) {
                        	viewPref.HighlightLastMove = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("animateMove")) {
                        	viewPref.AnimateMove = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("hideEngineInfo")) {
                        	viewPref.HideEngineInfo = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("saveScoreAndPvAsComment")) {
                        	viewPref.SaveScoreAndPvAsComment = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("reverseGoteScore")) {
                        	viewPref.ReverseGoteScore = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("scoreRange")) {
                        	// Only 1000, 2000, 3000, 5000 and 10000 are kept; any other integer,
                        	// such as 4000 or 0, becomes 3000. The parsed number is assigned first
                        	// and corrected afterwards, so viewPref holds the unchecked value
                        	// until the test runs.
                        	viewPref.ScoreRange = int.Parse(topNode.InnerText);
                        	if (viewPref.ScoreRange != 1000 && viewPref.ScoreRange != 2000 && viewPref.ScoreRange != 3000 &&
                            	viewPref.ScoreRange != 5000 && viewPref.ScoreRange != 10000) {
                            	viewPref.ScoreRange = 3000;
                        	}
                    	} else if (topNode.Name.Equals("infoViewLocation")) {
                        	viewPref.InfoViewLocation = (InfoViewLocation)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("digitGroup")) {
                        	viewPref.DigitGroup = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("makeGraphFromComment")) {
                        	viewPref.MakeGraphFromComment = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("convertPvFormatInComment")) {
                        	viewPref.ConvertPvFormatInComment = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("floodgateNormalTime")) {
                        	viewPref.FloodgateNormalTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("floodgateNormalIncrement")) {
                        	viewPref.FloodgateNormalIncrement = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("playKomaoto")) {
                        	viewPref.PlayKomaoto = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("komaotoNum")) {
                        	viewPref.KomaotoNum = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("playByoyomiVoice")) {
                        	viewPref.PlayByoyomiVoice = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("komaType")) {
                        	viewPref.KomaType = (KomaType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("boardNum")) {
                        	viewPref.BoardNum = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("replaySpeed")) {
                        	viewPref.ReplaySpeed = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("savedFileEncoding")) {
                        	// The stored text is the encoding's WebName. Encoding.GetEncoding
                        	// resolves it by name and throws on a name the runtime does not know,
                        	// which ends the load.
                        	viewPref.SavedFileEncoding = Encoding.GetEncoding(topNode.InnerText);
                    	} else if (topNode.Name.Equals("openGameDir")) {
                        	// Directory strings are taken as they are, with no check that the
                        	// folder still exists.
                        	openSavePref.openGameDir = topNode.InnerText;
                    	} else if (topNode.Name.Equals("saveGameDir")) {
                        	openSavePref.saveGameDir = topNode.InnerText;
                    	} else if (topNode.Name.Equals("openGameAnalysisDir")) {
                        	openSavePref.openGameAnalysisDir = topNode.InnerText;
                    	} else if (topNode.Name.Equals("saveGameAnalysisDir")) {
                        	openSavePref.saveGameAnalysisDir = topNode.InnerText;
                    	} else if (topNode.Name.Equals("saveImageDir")) {
                        	openSavePref.saveImageDir = topNode.InnerText;
                    	} else if (topNode.Name.Equals("sentePlayerType")) {
                        	// MatchPref keeps separate player settings for sente and gote, each
                        	// read from its own elements. The nested SenteHumanEngine,
                        	// GoteHumanEngine and their Engine objects must already exist, since
                        	// only their fields are set here.
                        	matchPref.SenteHumanEngine.PlayerType = (PlayerType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("senteHumanName")) {
                        	matchPref.SenteHumanEngine.HumanName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("senteEnginePath")) {
                        	matchPref.SenteHumanEngine.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("senteEngineSuffix")) {
                        	matchPref.SenteHumanEngine.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("gotePlayerType")) {
                        	matchPref.GoteHumanEngine.PlayerType = (PlayerType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("goteHumanName")) {
                        	matchPref.GoteHumanEngine.HumanName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("goteEnginePath")) {
                        	matchPref.GoteHumanEngine.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("goteEngineSuffix")) {
                        	matchPref.GoteHumanEngine.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("startingPosition")) {
                        	matchPref.StartingPosition = (StartingPosition)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("teaiwari")) {
                        	matchPref.Teaiwari = (Teaiwari)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("positionsFilePath")) {
                        	matchPref.PositionsFilePath = topNode.InnerText;
                    	} else if (topNode.Name.Equals("randomOrder")) {
                        	matchPref.RandomOrder = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("alternateTurnInEachPosition")) {
                        	matchPref.AlternateTurnInEachPosition = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("isSeries")) {
                        	matchPref.IsSeries = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("seriesGames")) {
                        	matchPref.SeriesGames = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("alternateTurn")) {
                        	matchPref.AlternateTurn = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverPlayerType")) {
                        	// The three server preference objects share the ServerMatchPref type
                        	// but read distinct element name prefixes: plain server,
                        	// serverFloodgate and serverDenryu.
                        	serverMatchPref.HumanEngine.PlayerType = (PlayerType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverEnginePath")) {
                        	serverMatchPref.HumanEngine.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverEngineSuffix")) {
                        	serverMatchPref.HumanEngine.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverHostName")) {
                        	serverMatchPref.HostName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverLoginName")) {
                        	serverMatchPref.LoginName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverPassword")) {
                        	// The stored text is passed through CryptUtil.Decrypt and the result
                        	// becomes Password. This element exists only if SavePassword was true
                        	// at save time. When it is absent, Password keeps its current value.
                        	var password = CryptUtil.Decrypt(topNode.InnerText);
                        	serverMatchPref.Password = password;
                    	} else if (topNode.Name.Equals("serverSavePassword")) {
                        	serverMatchPref.SavePassword = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverShowPasswordChar")) {
                        	serverMatchPref.ShowPasswordChar = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgatePlayerType")) {
                        	serverMatchFloodgatePref.HumanEngine.PlayerType = (PlayerType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateEnginePath")) {
                        	serverMatchFloodgatePref.HumanEngine.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverFloodgateEngineSuffix")) {
                        	serverMatchFloodgatePref.HumanEngine.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverFloodgateHostName")) {
                        	serverMatchFloodgatePref.HostName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverFloodgateLoginName")) {
                        	serverMatchFloodgatePref.LoginName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverFloodgatePassword")) {
                        	// Same rule as the plain server password: decoded through
                        	// CryptUtil.Decrypt, and present only when that profile's SavePassword
                        	// was set when saving.
                        	var password = CryptUtil.Decrypt(topNode.InnerText);
                        	serverMatchFloodgatePref.Password = password;
                    	} else if (topNode.Name.Equals("serverFloodgateSavePassword")) {
                        	serverMatchFloodgatePref.SavePassword = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateShowPasswordChar")) {
                        	serverMatchFloodgatePref.ShowPasswordChar = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateLogoutWhenRejected")) {
                        	// The Floodgate-only options are stored on the shared ServerMatchPref
                        	// type but are read and written only for serverMatchFloodgatePref.
                        	serverMatchFloodgatePref.FloodgateLogoutWhenRejected = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateReLogin")) {
                        	serverMatchFloodgatePref.FloodgateReLogin = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateUseNormalTime")) {
                        	serverMatchFloodgatePref.FloodgateUseNormalTime = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateAvailableTime")) {
                        	serverMatchFloodgatePref.FloodgateAvailableTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateByoIncTime")) {
                        	serverMatchFloodgatePref.FloodgateByoIncTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverFloodgateUseByoyomi")) {
                        	serverMatchFloodgatePref.FloodgateUseByoyomi = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverDenryuPlayerType")) {
                        	serverMatchDenryuPref.HumanEngine.PlayerType = (PlayerType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverDenryuEnginePath")) {
                        	serverMatchDenryuPref.HumanEngine.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverDenryuEngineSuffix")) {
                        	serverMatchDenryuPref.HumanEngine.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverDenryuHostName")) {
                        	serverMatchDenryuPref.HostName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverDenryuLoginName")) {
                        	serverMatchDenryuPref.LoginName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("serverDenryuPassword")) {
                        	// Same password handling for the Denryu profile, with its own element
                        	// name.
                        	var password = CryptUtil.Decrypt(topNode.InnerText);
                        	serverMatchDenryuPref.Password = password;
                    	} else if (topNode.Name.Equals("serverDenryuSavePassword")) {
                        	serverMatchDenryuPref.SavePassword = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("serverDenryuShowPasswordChar")) {
                        	serverMatchDenryuPref.ShowPasswordChar = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pPlayerType")) {
                        	// Peer-to-peer match settings follow the same pattern as the server
                        	// profiles: player type, engine path and suffix, then connection and
                        	// series options.
                        	p2pMatchPref.HumanEngine.PlayerType = (PlayerType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pEnginePath")) {
                        	p2pMatchPref.HumanEngine.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("p2pEngineSuffix")) {
                        	p2pMatchPref.HumanEngine.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("p2pIsServer")) {
                        	p2pMatchPref.IsServer = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pIsFirstSente")) {
                        	p2pMatchPref.IsFirstSente = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pHostName")) {
                        	p2pMatchPref.HostName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("p2pLoginName")) {
                        	p2pMatchPref.LoginName = topNode.InnerText;
                    	} else if (topNode.Name.Equals("p2pUseEngineNameAsLoginName")) {
                        	p2pMatchPref.UseEngineNameAsLoginName = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pIsSeries")) {
                        	p2pMatchPref.IsSeries = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pSeriesGames")) {
                        	p2pMatchPref.SeriesGames = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pAlternateTurn")) {
                        	p2pMatchPref.AlternateTurn = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("tournamentIsRoundRobin")) {
                        	// The gauntlet engine is stored as three separate fields, and
                        	// GauntletEngine must already exist since only its members are set.
                        	tournamentPref.IsRoundRobin = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("tournamentGauntletEngineName")) {
                        	tournamentPref.GauntletEngine.Name = topNode.InnerText;
                    	} else if (topNode.Name.Equals("tournamentGauntletEnginePath")) {
                        	tournamentPref.GauntletEngine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("tournamentGauntletEngineSuffix")) {
                        	tournamentPref.GauntletEngine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("tournamentParticipantPath")) {
                        	// Each tournamentParticipantPath appends a new Engine built from the
                        	// path to ParticipantEngineList. The entries go after whatever the
                        	// list already holds.
                        	tournamentPref.ParticipantEngineList.Add(new Engine(topNode.InnerText));
                    	} else if (topNode.Name.Equals("tournamentParticipantSuffix")) {
                        	// The suffix goes to the most recently added participant, so this
                        	// relies on SavePreference writing each path just before its suffix. A
                        	// suffix read while the list is still empty indexes -1, throws
                        	// ArgumentOutOfRangeException and ends the load.
                        	tournamentPref.ParticipantEngineList[tournamentPref.ParticipantEngineList.Count - 1].Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("tournamentSeriesGames")) {
                        	tournamentPref.SeriesGames = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("senteAvailableTime")) {
                        	// These per-side time settings fill separateTimePref. The p2p-prefixed
                        	// time elements further down fill timePref, a different object.
                        	separateTimePref.SenteAvailableTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("goteAvailableTime")) {
                        	separateTimePref.GoteAvailableTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("bothTimeSame")) {
                        	separateTimePref.BothTimeSame = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("senteByoyomiTime")) {
                        	separateTimePref.SenteByoyomiTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("goteByoyomiTime")) {
                        	separateTimePref.GoteByoyomiTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("bothByoyomiSame")) {
                        	separateTimePref.BothByoyomiSame = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("senteIncrementTime")) {
                        	separateTimePref.SenteIncrementTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("goteIncrementTime")) {
                        	separateTimePref.GoteIncrementTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("bothIncrementSame")) {
                        	separateTimePref.BothIncrementSame = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("addTimeType")) {
                        	separateTimePref.AddTimeType = (AddTimeType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pAvailableTime")) {
                        	// The p2p time elements go to timePref, not to p2pMatchPref.
                        	timePref.AvailableTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pByoyomiTime")) {
                        	timePref.ByoyomiTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pIncrementTime")) {
                        	timePref.IncrementTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("p2pAddTimeType")) {
                        	timePref.AddTimeType = (AddTimeType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("adjudicateDraw")) {
                        	matchOptionPref.AdjudicateDraw = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("drawMoves")) {
                        	matchOptionPref.DrawMoves = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("loseTimeout")) {
                        	matchOptionPref.LoseTimeout = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("isAutoSave")) {
                        	autoSavePref.IsAutoSave = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("autoSavePath")) {
                        	autoSavePref.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("autoSaveKifuType")) {
                        	autoSavePref.KifuType = (KifuType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemEnginePath")) {
                        	// problemPref and analyzePref share the ProblemPref type but read
                        	// separate element prefixes. analyzePref uses only the engine,
                        	// infinite and limit-time fields.
                        	problemPref.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("problemEngineSuffix")) {
                        	problemPref.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("problemIsInfinite")) {
                        	problemPref.IsInfinite = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemLimitTime")) {
                        	problemPref.LimitTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemSearchPath")) {
                        	problemPref.SearchPath = topNode.InnerText;
                    	} else if (topNode.Name.Equals("problemSearchSubfolders")) {
                        	problemPref.SearchSubfolders = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemIsCSA")) {
                        	problemPref.IsCSA = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemIsKIF")) {
                        	problemPref.IsKIF = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemIsKI2")) {
                        	problemPref.IsKI2 = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemIsBOD")) {
                        	problemPref.IsBOD = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemIsPSN")) {
                        	problemPref.IsPSN = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemSavedType")) {
                        	problemPref.SavedType = (KifuType)int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("problemDontOverwrite")) {
                        	problemPref.DontOverwrite = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeEnginePath")) {
                        	analyzePref.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("analyzeEngineSuffix")) {
                        	analyzePref.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("analyzeIsInfinite")) {
                        	analyzePref.IsInfinite = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeLimitTime")) {
                        	analyzePref.LimitTime = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameEnginePath")) {
                        	// analyzeGamePref has its own engine and search settings, read from
                        	// analyzeGame-prefixed elements.
                        	analyzeGamePref.Engine.Path = topNode.InnerText;
                    	} else if (topNode.Name.Equals("analyzeGameEngineSuffix")) {
                        	analyzeGamePref.Engine.Suffix = topNode.InnerText;
                    	} else if (topNode.Name.Equals("analyzeGameTimePerMove")) {
                        	analyzeGamePref.TimePerMove = int.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameFromStartingPosition")) {
                        	analyzeGamePref.FromStartingPosition = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameSearchPath")) {
                        	analyzeGamePref.SearchPath = topNode.InnerText;
                    	} else if (topNode.Name.Equals("analyzeGameSearchSubfolders")) {
                        	analyzeGamePref.SearchSubfolders = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameIsCSA")) {
                        	analyzeGamePref.IsCSA = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameIsKIF")) {
                        	analyzeGamePref.IsKIF = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameIsKI2")) {
                        	analyzeGamePref.IsKI2 = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameIsPSN")) {
                        	analyzeGamePref.IsPSN = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("analyzeGameDontOverwrite")) {
                        	analyzeGamePref.DontOverwrite = bool.Parse(topNode.InnerText);
                    	} else if (topNode.Name.Equals("makeGameBranch")) {
                        	makeGamePref.MakeBranch = bool.Parse(topNode.InnerText);
                    	}
	                }
	            } catch (Exception) 
	            {}
            }
            
            // Engine.xml is read after the settings file, whether or not that file existed or
            // loaded fully. The root is cast to XmlElement, and a first node that is not an
            // element throws and loads nothing. Engines are appended to
            // mainViewController.engineList without clearing it, then the list is sorted with the
            // default comparer for Engine.
            string engineDocPath = Path.Combine(exeDir, "Engine.xml");
            if (File.Exists(engineDocPath))
            {
                var doc = new XmlDocument();
                try
                {
                    doc.Load(engineDocPath);
                    LoadEngine((XmlElement)doc.FirstChild, mainViewController.engineList, null, null);
                    // If Sort throws, the catch keeps the engines already appended, in file order.
                    mainViewController.engineList.Sort();
                }
                catch (Exception)
                { }
            }
            
            // GameResult.xml is handled like Engine.xml: the root is cast to XmlElement, entries
            // are appended to gameResultList, and the list is then sorted with its element type's
            // default comparer. Failures are caught and end only this file.
            string gameResultDocPath = Path.Combine(exeDir, "GameResult.xml");
            if (File.Exists(gameResultDocPath))
            {
                var doc = new XmlDocument();
                try
                {
                    doc.Load(gameResultDocPath);
                    LoadGameResult((XmlElement)doc.FirstChild, mainViewController.gameResultList, null);
                    mainViewController.gameResultList.Sort();
                }
                catch (Exception)
                { }
            }
        } // public static void LoadPreference()

        /// <summary>
        /// Writes the settings that LoadPreference reads into one preference root, saved as
        /// Shogidokoro.xml beside the entry assembly and in the app-data folder. It changes the
        /// live windows too. The main, debug, tournament-result and analysis-result windows are
        /// taken out of zoom or full screen before their frames are read, and the game-result
        /// window is un-zoomed. Exceptions are not caught here.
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
            // The root element is named preference. LoadPreference does not check this name; it
            // only takes the document's first node.
            XmlElement topNode = doc.CreateElement("preference");
            // Read before the main window's zoom or full-screen state is changed below, as are the
            // graph split distances.
            int nameTimePanelWidth = mainViewController.GetNameTimeViewWidth();
            // -1 marks that the main window was not zoomed. In that case the maximized scale and
            // maximized graph split elements are left out, and on the next load the controller
            // keeps its current maximized values.
            int windowMaximizedBoardScaleNum = -1;
            int normalWindowBoardScaleNum;
            int windowMaximizedGraphSplitDistance = 0;
            int graphSplitDistance = 0;
            var wnd = mainViewController.View.Window;
            // When zoomed, the current split is saved as the maximized distance and
            // GetNormalGraphSplitDistance supplies the normal one. Both scale numbers come from
            // the controller's stored fields. When not zoomed, the current boardScaleNum and split
            // are saved as the normal values, and windowMaximizedGraphSplitDistance stays 0 and is
            // not written.
            if (wnd.IsZoomed)
            {
                windowMaximizedGraphSplitDistance = mainViewController.GetGraphSplitDistance();
                graphSplitDistance = mainViewController.GetNormalGraphSplitDistance();
                // Full screen is handled as a case inside IsZoomed. The status records which of
                // the two states applied, and the window is then asked to leave that state before
                // its frame is read below.
                if (wnd.StyleMask.HasFlag(NSWindowStyle.FullScreenWindow))
                {
                    viewPref.MainWindowStatus = WindowStatus.FullScreen;
                    wnd.ToggleFullScreen(null);
                }
                else
                {
                    viewPref.MainWindowStatus = WindowStatus.Zoom;
                    // Clearing IsZoomed here means the frame recorded below is taken after the
                    // window was asked to leave its zoomed state.
                    wnd.IsZoomed = false;
                }
                windowMaximizedBoardScaleNum = mainViewController.windowMaximizedBoardScaleNum;
                normalWindowBoardScaleNum = mainViewController.normalWindowBoardScaleNum;
            }
            else
            {
                viewPref.MainWindowStatus = WindowStatus.Normal;
                // In the normal state boardScaleNum is the live value, and it is saved as the
                // normal-window scale.
                normalWindowBoardScaleNum = mainViewController.boardScaleNum;
                graphSplitDistance = mainViewController.GetGraphSplitDistance();
            }
            // Frame values are truncated to int by the casts and joined with commas in x, y,
            // width, height order, the layout LoadPreference splits. Example: origin 120.6, 300.2
            // with size 1024 by 768 gives "120,300,1024,768".
            string mainFrameRect = string.Format("{0},{1},{2},{3}",
                (int)wnd.Frame.Location.X, (int)wnd.Frame.Location.Y, (int)wnd.Frame.Width, (int)wnd.Frame.Height);
            AppendElementAndText(doc, topNode, "mainWindowFrame", mainFrameRect);
            // MainWindowStatus was set in the branch above, so it reflects the state before the
            // window was taken out of zoom or full screen.
            AppendElementAndText(doc, topNode, "mainWindowStatus", ((int)viewPref.MainWindowStatus).ToString());
            AppendElementAndText(doc, topNode, "nameTimePanelWidth", nameTimePanelWidth.ToString());
            AppendElementAndText(doc, topNode, "graphSplitDistance", graphSplitDistance.ToString());
            // Always written. The maximized pair below is written only when the sentinel was
            // replaced, that is, when the main window was zoomed.
            AppendElementAndText(doc, topNode, "normalWindowBoardScaleNum", normalWindowBoardScaleNum.ToString());
            if (windowMaximizedBoardScaleNum != -1)
            {
                AppendElementAndText(doc, topNode, "windowMaximizedBoardScaleNum", windowMaximizedBoardScaleNum.ToString());
                AppendElementAndText(doc, topNode, "windowMaximizedGraphSplitDistance", windowMaximizedGraphSplitDistance.ToString());
            }

            // The debug window goes through the same leave-full-screen or un-zoom step before its
            // frame is read. Only its frame is recorded, not its state.
            var debugWnd = mainViewController.debugWindowController.Window;
            if (debugWnd.IsZoomed)
            {
                if (debugWnd.StyleMask.HasFlag(NSWindowStyle.FullScreenWindow))
                {
                    debugWnd.ToggleFullScreen(null);
                }
                else
                {
                    debugWnd.IsZoomed = false;
                }
            }
            string debugFrameRect = string.Format("{0},{1},{2},{3}",
                (int)debugWnd.Frame.Location.X, (int)debugWnd.Frame.Location.Y, (int)debugWnd.Frame.Width, (int)debugWnd.Frame.Height);
            AppendElementAndText(doc, topNode, "debugWindowFrame", debugFrameRect);

            // Same handling for the tournament-result window, recorded as tournamentWindowFrame.
            var tournamentResultWnd = mainViewController.tournamentResultWindowController.Window;
            if (tournamentResultWnd.IsZoomed)
            {
                if (tournamentResultWnd.StyleMask.HasFlag(NSWindowStyle.FullScreenWindow))
                {
                    tournamentResultWnd.ToggleFullScreen(null);
                }
                else
                {
                    tournamentResultWnd.IsZoomed = false;
                }
            }
            string tournamentFrameRect = string.Format("{0},{1},{2},{3}",
                (int)tournamentResultWnd.Frame.Location.X, (int)tournamentResultWnd.Frame.Location.Y, (int)tournamentResultWnd.Frame.Width, (int)tournamentResultWnd.Frame.Height);
            AppendElementAndText(doc, topNode, "tournamentWindowFrame", tournamentFrameRect);

            // Same handling for the analysis-result window. Its graph split distance is saved next
            // to its frame.
            var analyzeGameWnd = mainViewController.analyzeGameResultWindowController.Window;
            if (analyzeGameWnd.IsZoomed)
            {
                if (analyzeGameWnd.StyleMask.HasFlag(NSWindowStyle.FullScreenWindow))
                {
                    analyzeGameWnd.ToggleFullScreen(null);
                }
                else
                {
                    analyzeGameWnd.IsZoomed = false;
                }
            }
            string analyzeGameFrameRect = string.Format("{0},{1},{2},{3}",
                (int)analyzeGameWnd.Frame.Location.X, (int)analyzeGameWnd.Frame.Location.Y, (int)analyzeGameWnd.Frame.Width, (int)analyzeGameWnd.Frame.Height);
            AppendElementAndText(doc, topNode, "analyzeGameWindowFrame", analyzeGameFrameRect);
            AppendElementAndText(doc, topNode, "analyzeGraphSplitDistance", mainViewController.analyzeGameResultViewController.GetGraphSplitDistance().ToString());

            // The game-result window only has its zoom cleared; no full-screen check is made for
            // it.
            var gameResultWnd = mainViewController.gameResultWindowController.Window;
            if (gameResultWnd.IsZoomed)
            {
                gameResultWnd.IsZoomed = false;
            }
            string gameResultFrameRect = string.Format("{0},{1},{2},{3}",
                (int)gameResultWnd.Frame.Location.X, (int)gameResultWnd.Frame.Location.Y, (int)gameResultWnd.Frame.Width, (int)gameResultWnd.Frame.Height);
            AppendElementAndText(doc, topNode, "gameResultWindowFrame", gameResultFrameRect);
            // The game-result table's sort direction, column, kifu type and limit count follow its
            // frame.
            AppendElementAndText(doc, topNode, "isGameResultAscend", viewPref.IsGameResultAscend.ToString());
            AppendElementAndText(doc, topNode, "sortColumn", viewPref.SortColumn.ToString());
            AppendElementAndText(doc, topNode, "kifuType", ((int)viewPref.KifuType).ToString());
            AppendElementAndText(doc, topNode, "gameResultLimitCount", viewPref.GameResultLimitCount.ToString());

            AppendElementAndText(doc, topNode, "highlightLastMove", viewPref.HighlightLastMove.ToString());
            AppendElementAndText(doc, topNode, "animateMove", viewPref.AnimateMove.ToString());
            AppendElementAndText(doc, topNode, "hideEngineInfo", viewPref.HideEngineInfo.ToString());
            AppendElementAndText(doc, topNode, "saveScoreAndPvAsComment", viewPref.SaveScoreAndPvAsComment.ToString());
            AppendElementAndText(doc, topNode, "reverseGoteScore", viewPref.ReverseGoteScore.ToString());
            AppendElementAndText(doc, topNode, "scoreRange", viewPref.ScoreRange.ToString());
            AppendElementAndText(doc, topNode, "infoViewLocation", ((int)viewPref.InfoViewLocation).ToString());
            AppendElementAndText(doc, topNode, "digitGroup", viewPref.DigitGroup.ToString());
            AppendElementAndText(doc, topNode, "makeGraphFromComment", viewPref.MakeGraphFromComment.ToString());
            AppendElementAndText(doc, topNode, "convertPvFormatInComment", viewPref.ConvertPvFormatInComment.ToString());
            AppendElementAndText(doc, topNode, "floodgateNormalTime", viewPref.FloodgateNormalTime.ToString());
            AppendElementAndText(doc, topNode, "floodgateNormalIncrement", viewPref.FloodgateNormalIncrement.ToString());
            AppendElementAndText(doc, topNode, "playKomaoto", viewPref.PlayKomaoto.ToString());
            AppendElementAndText(doc, topNode, "komaotoNum", viewPref.KomaotoNum.ToString());
            AppendElementAndText(doc, topNode, "playByoyomiVoice", viewPref.PlayByoyomiVoice.ToString());
            AppendElementAndText(doc, topNode, "komaType", ((int)viewPref.KomaType).ToString());
            AppendElementAndText(doc, topNode, "boardNum", viewPref.BoardNum.ToString());
            AppendElementAndText(doc, topNode, "replaySpeed", viewPref.ReplaySpeed.ToString());
            // The encoding is stored by WebName, the name LoadPreference passes back to
            // Encoding.GetEncoding.
            AppendElementAndText(doc, topNode, "savedFileEncoding", viewPref.SavedFileEncoding.WebName);

            AppendElementAndText(doc, topNode, "openGameDir", openSavePref.openGameDir);
            AppendElementAndText(doc, topNode, "saveGameDir", openSavePref.saveGameDir);
            AppendElementAndText(doc, topNode, "openGameAnalysisDir", openSavePref.openGameAnalysisDir);
            AppendElementAndText(doc, topNode, "saveGameAnalysisDir", openSavePref.saveGameAnalysisDir);
            AppendElementAndText(doc, topNode, "saveImageDir", openSavePref.saveImageDir);

            // Player types and other enum settings are written as their integer values, which
            // LoadPreference casts back.
            AppendElementAndText(doc, topNode, "sentePlayerType", ((int)matchPref.SenteHumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, topNode, "senteHumanName", matchPref.SenteHumanEngine.HumanName);
            AppendElementAndText(doc, topNode, "senteEnginePath", matchPref.SenteHumanEngine.Engine.Path);
            AppendElementAndText(doc, topNode, "senteEngineSuffix", matchPref.SenteHumanEngine.Engine.Suffix);
            AppendElementAndText(doc, topNode, "gotePlayerType", ((int)matchPref.GoteHumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, topNode, "goteHumanName", matchPref.GoteHumanEngine.HumanName);
            AppendElementAndText(doc, topNode, "goteEnginePath", matchPref.GoteHumanEngine.Engine.Path);
            AppendElementAndText(doc, topNode, "goteEngineSuffix", matchPref.GoteHumanEngine.Engine.Suffix);
            AppendElementAndText(doc, topNode, "startingPosition", ((int)matchPref.StartingPosition).ToString());
            AppendElementAndText(doc, topNode, "teaiwari", ((int)matchPref.Teaiwari).ToString());
            AppendElementAndText(doc, topNode, "positionsFilePath", matchPref.PositionsFilePath);
            AppendElementAndText(doc, topNode, "randomOrder", matchPref.RandomOrder.ToString());
            AppendElementAndText(doc, topNode, "alternateTurnInEachPosition", matchPref.AlternateTurnInEachPosition.ToString());
            AppendElementAndText(doc, topNode, "isSeries", matchPref.IsSeries.ToString());
            AppendElementAndText(doc, topNode, "seriesGames", matchPref.SeriesGames.ToString());
            AppendElementAndText(doc, topNode, "alternateTurn", matchPref.AlternateTurn.ToString());

            AppendElementAndText(doc, topNode, "serverPlayerType", ((int)serverMatchPref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, topNode, "serverEnginePath", serverMatchPref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, topNode, "serverEngineSuffix", serverMatchPref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, topNode, "serverHostName", serverMatchPref.HostName);
            AppendElementAndText(doc, topNode, "serverLoginName", serverMatchPref.LoginName);
            // The password element is written only when SavePassword is true, and its text is the
            // result of CryptUtil.Crypt. When SavePassword is false no password element appears,
            // and a later load leaves Password as it is in memory. serverSavePassword itself is
            // always written.
            if (serverMatchPref.SavePassword)
            {
                string crypted = CryptUtil.Crypt(serverMatchPref.Password);
                AppendElementAndText(doc, topNode, "serverPassword", crypted);
            }
            AppendElementAndText(doc, topNode, "serverSavePassword", serverMatchPref.SavePassword.ToString());
            AppendElementAndText(doc, topNode, "serverShowPasswordChar", serverMatchPref.ShowPasswordChar.ToString());

            AppendElementAndText(doc, topNode, "serverFloodgatePlayerType", ((int)serverMatchFloodgatePref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateEnginePath", serverMatchFloodgatePref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, topNode, "serverFloodgateEngineSuffix", serverMatchFloodgatePref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, topNode, "serverFloodgateHostName", serverMatchFloodgatePref.HostName);
            AppendElementAndText(doc, topNode, "serverFloodgateLoginName", serverMatchFloodgatePref.LoginName);
            // Same conditional password write for the Floodgate profile, under its own element
            // name.
            if (serverMatchFloodgatePref.SavePassword)
            {
                string crypted = CryptUtil.Crypt(serverMatchFloodgatePref.Password);
                AppendElementAndText(doc, topNode, "serverFloodgatePassword", crypted);
            }
            AppendElementAndText(doc, topNode, "serverFloodgateSavePassword", serverMatchFloodgatePref.SavePassword.ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateShowPasswordChar", serverMatchFloodgatePref.ShowPasswordChar.ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateLogoutWhenRejected", serverMatchFloodgatePref.FloodgateLogoutWhenRejected.ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateReLogin", serverMatchFloodgatePref.FloodgateReLogin.ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateUseNormalTime", serverMatchFloodgatePref.FloodgateUseNormalTime.ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateAvailableTime", serverMatchFloodgatePref.FloodgateAvailableTime.ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateByoIncTime", serverMatchFloodgatePref.FloodgateByoIncTime.ToString());
            AppendElementAndText(doc, topNode, "serverFloodgateUseByoyomi", serverMatchFloodgatePref.FloodgateUseByoyomi.ToString());

            AppendElementAndText(doc, topNode, "serverDenryuPlayerType", ((int)serverMatchDenryuPref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, topNode, "serverDenryuEnginePath", serverMatchDenryuPref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, topNode, "serverDenryuEngineSuffix", serverMatchDenryuPref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, topNode, "serverDenryuHostName", serverMatchDenryuPref.HostName);
            AppendElementAndText(doc, topNode, "serverDenryuLoginName", serverMatchDenryuPref.LoginName);
            // Same conditional password write for the Denryu profile.
            if (serverMatchDenryuPref.SavePassword)
            {
                string crypted = CryptUtil.Crypt(serverMatchDenryuPref.Password);
                AppendElementAndText(doc, topNode, "serverDenryuPassword", crypted);
            }
            AppendElementAndText(doc, topNode, "serverDenryuSavePassword", serverMatchDenryuPref.SavePassword.ToString());
            AppendElementAndText(doc, topNode, "serverDenryuShowPasswordChar", serverMatchDenryuPref.ShowPasswordChar.ToString());
            
            AppendElementAndText(doc, topNode, "p2pPlayerType", ((int)p2pMatchPref.HumanEngine.PlayerType).ToString());
            AppendElementAndText(doc, topNode, "p2pEnginePath", p2pMatchPref.HumanEngine.Engine.Path);
            AppendElementAndText(doc, topNode, "p2pEngineSuffix", p2pMatchPref.HumanEngine.Engine.Suffix);
            AppendElementAndText(doc, topNode, "p2pIsServer", p2pMatchPref.IsServer.ToString());
            AppendElementAndText(doc, topNode, "p2pIsFirstSente", p2pMatchPref.IsFirstSente.ToString());
            AppendElementAndText(doc, topNode, "p2pHostName", p2pMatchPref.HostName);
            AppendElementAndText(doc, topNode, "p2pLoginName", p2pMatchPref.LoginName);
            AppendElementAndText(doc, topNode, "p2pUseEngineNameAsLoginName", p2pMatchPref.UseEngineNameAsLoginName.ToString());
            AppendElementAndText(doc, topNode, "p2pIsSeries", p2pMatchPref.IsSeries.ToString());
            AppendElementAndText(doc, topNode, "p2pSeriesGames", p2pMatchPref.SeriesGames.ToString());
            AppendElementAndText(doc, topNode, "p2pAlternateTurn", p2pMatchPref.AlternateTurn.ToString());
            AppendElementAndText(doc, topNode, "tournamentIsRoundRobin", tournamentPref.IsRoundRobin.ToString());
            AppendElementAndText(doc, topNode, "tournamentGauntletEngineName", tournamentPref.GauntletEngine.Name);
            AppendElementAndText(doc, topNode, "tournamentGauntletEnginePath", tournamentPref.GauntletEngine.Path);
            AppendElementAndText(doc, topNode, "tournamentGauntletEngineSuffix", tournamentPref.GauntletEngine.Suffix);
            // Each participant is written as a path element followed at once by its suffix
            // element. LoadPreference depends on this pairing and order to give each suffix to the
            // engine created from the path before it. An empty list writes no participant
            // elements.
            foreach (var engine in tournamentPref.ParticipantEngineList)
            {
                AppendElementAndText(doc, topNode, "tournamentParticipantPath", engine.Path);
                AppendElementAndText(doc, topNode, "tournamentParticipantSuffix", engine.Suffix);
            }
            AppendElementAndText(doc, topNode, "tournamentSeriesGames", tournamentPref.SeriesGames.ToString());
            AppendElementAndText(doc, topNode, "senteAvailableTime", separateTimePref.SenteAvailableTime.ToString());
            AppendElementAndText(doc, topNode, "goteAvailableTime", separateTimePref.GoteAvailableTime.ToString());
            AppendElementAndText(doc, topNode, "bothTimeSame", separateTimePref.BothTimeSame.ToString());
            AppendElementAndText(doc, topNode, "senteByoyomiTime", separateTimePref.SenteByoyomiTime.ToString());
            AppendElementAndText(doc, topNode, "goteByoyomiTime", separateTimePref.GoteByoyomiTime.ToString());
            AppendElementAndText(doc, topNode, "bothByoyomiSame", separateTimePref.BothByoyomiSame.ToString());
            AppendElementAndText(doc, topNode, "senteIncrementTime", separateTimePref.SenteIncrementTime.ToString());
            AppendElementAndText(doc, topNode, "goteIncrementTime", separateTimePref.GoteIncrementTime.ToString());
            AppendElementAndText(doc, topNode, "bothIncrementSame", separateTimePref.BothIncrementSame.ToString());
            AppendElementAndText(doc, topNode, "addTimeType", ((int)separateTimePref.AddTimeType).ToString());
            // The p2p-prefixed time elements carry timePref values, matching the names
            // LoadPreference reads into timePref.
            AppendElementAndText(doc, topNode, "p2pAvailableTime", timePref.AvailableTime.ToString());
            AppendElementAndText(doc, topNode, "p2pByoyomiTime", timePref.ByoyomiTime.ToString());
            AppendElementAndText(doc, topNode, "p2pIncrementTime", timePref.IncrementTime.ToString());
            AppendElementAndText(doc, topNode, "p2pAddTimeType", ((int)timePref.AddTimeType).ToString());

            AppendElementAndText(doc, topNode, "adjudicateDraw", matchOptionPref.AdjudicateDraw.ToString());
            AppendElementAndText(doc, topNode, "drawMoves", matchOptionPref.DrawMoves.ToString());
            AppendElementAndText(doc, topNode, "loseTimeout", matchOptionPref.LoseTimeout.ToString());
            AppendElementAndText(doc, topNode, "isAutoSave", autoSavePref.IsAutoSave.ToString());
            AppendElementAndText(doc, topNode, "autoSavePath", autoSavePref.Path);
            AppendElementAndText(doc, topNode, "autoSaveKifuType", ((int)autoSavePref.KifuType).ToString());

            AppendElementAndText(doc, topNode, "problemEnginePath", problemPref.Engine.Path);
            AppendElementAndText(doc, topNode, "problemEngineSuffix", problemPref.Engine.Suffix);
            AppendElementAndText(doc, topNode, "problemIsInfinite", problemPref.IsInfinite.ToString());
            AppendElementAndText(doc, topNode, "problemLimitTime", problemPref.LimitTime.ToString());
            AppendElementAndText(doc, topNode, "problemSearchPath", problemPref.SearchPath);
            AppendElementAndText(doc, topNode, "problemSearchSubfolders", problemPref.SearchSubfolders.ToString());
            AppendElementAndText(doc, topNode, "problemIsCSA", problemPref.IsCSA.ToString());
            AppendElementAndText(doc, topNode, "problemIsKIF", problemPref.IsKIF.ToString());
            AppendElementAndText(doc, topNode, "problemIsKI2", problemPref.IsKI2.ToString());
            AppendElementAndText(doc, topNode, "problemIsBOD", problemPref.IsBOD.ToString());
            AppendElementAndText(doc, topNode, "problemIsPSN", problemPref.IsPSN.ToString());
            AppendElementAndText(doc, topNode, "problemSavedType", ((int)problemPref.SavedType).ToString());
            AppendElementAndText(doc, topNode, "problemDontOverwrite", problemPref.DontOverwrite.ToString());

            AppendElementAndText(doc, topNode, "analyzeEnginePath", analyzePref.Engine.Path);
            AppendElementAndText(doc, topNode, "analyzeEngineSuffix", analyzePref.Engine.Suffix);
            AppendElementAndText(doc, topNode, "analyzeIsInfinite", analyzePref.IsInfinite.ToString());
            AppendElementAndText(doc, topNode, "analyzeLimitTime", analyzePref.LimitTime.ToString());

            AppendElementAndText(doc, topNode, "analyzeGameEnginePath", analyzeGamePref.Engine.Path);
            AppendElementAndText(doc, topNode, "analyzeGameEngineSuffix", analyzeGamePref.Engine.Suffix);
            AppendElementAndText(doc, topNode, "analyzeGameTimePerMove", analyzeGamePref.TimePerMove.ToString());
            AppendElementAndText(doc, topNode, "analyzeGameFromStartingPosition", analyzeGamePref.FromStartingPosition.ToString());
            AppendElementAndText(doc, topNode, "analyzeGameSearchPath", analyzeGamePref.SearchPath);
            AppendElementAndText(doc, topNode, "analyzeGameSearchSubfolders", analyzeGamePref.SearchSubfolders.ToString());
            AppendElementAndText(doc, topNode, "analyzeGameIsCSA", analyzeGamePref.IsCSA.ToString());
            AppendElementAndText(doc, topNode, "analyzeGameIsKIF", analyzeGamePref.IsKIF.ToString());
            AppendElementAndText(doc, topNode, "analyzeGameIsKI2", analyzeGamePref.IsKI2.ToString());
            AppendElementAndText(doc, topNode, "analyzeGameIsPSN", analyzeGamePref.IsPSN.ToString());
            AppendElementAndText(doc, topNode, "analyzeGameDontOverwrite", analyzeGamePref.DontOverwrite.ToString());
            AppendElementAndText(doc, topNode, "makeGameBranch", makeGamePref.MakeBranch.ToString());

            // The root is attached last and becomes the document's only child, which
            // LoadPreference reaches through doc.FirstChild.
            doc.AppendChild(topNode);
            string exeFile = Assembly.GetEntryAssembly().Location;
            string dirPath = Path.GetDirectoryName(exeFile);
            string filePath = Path.Combine(dirPath, "Shogidokoro.xml");
            // The file beside the entry assembly is the one LoadPreference reads. The app-data
            // copy is written after it and is not read anywhere in this class.
            doc.Save(filePath);
            SaveToLocalUserAppData(doc, "Shogidokoro.xml");
        } // public static void SavePreference()

        /// <summary>
        /// Recursive reader for the game-result file, built like LoadEngine. At list level, each
        /// gameResult element gets a new GameResult that a nested call fills before it is added. At
        /// entry level, the leaf elements set fields on gameResult. A leaf outside a gameResult has
        /// a null target and is dropped by the per-element catch, as is any value that fails to
        /// parse; the entry's other fields are still read.
        /// </summary>
        static void LoadGameResult(XmlNode parent, List<GameResult> gameResultList, GameResult gameResult)
        {
            for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    try
                    {
                        if (node.Name.Equals("gameResultList"))
                        {
                            // A nested gameResultList is read at list level, so its entries join
                            // the same gameResultList.
                            LoadGameResult(node, gameResultList, null);
                        }
                        else if (node.Name.Equals("gameResult"))
                        {
                            GameResult tmpGameResult = new GameResult();
                            LoadGameResult(node, gameResultList, tmpGameResult);
                            // The entry is added after all its fields are read, and it is added
                            // even if some fields failed to parse and kept their defaults.
                            gameResultList.Add(tmpGameResult);
                        }
                        else if (node.Name.Equals("date"))
                        {
                            // The date is stored as DateTime ticks, so it comes back exact to the
                            // tick. Kind is not stored, and the rebuilt DateTime has Kind
                            // Unspecified. A number outside DateTime's range throws, and only this
                            // field is skipped.
                            long ticks = long.Parse(node.InnerText);
                            gameResult.Date = new DateTime(ticks);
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
                            // status and reason are stored as the integer values of EndStatus and
                            // EndReason and cast back without a range check.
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
                            gameResult.KifuStr = node.InnerText;
                        }
                        else if (node.Name.Equals("scoreList"))
                        {
                            gameResult.ScoreListStr = node.InnerText;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Builds the game-result layout. The root gameResultList holds one gameResult per entry in
        /// list order, each with date, sente, gote, status, tesu, reason, komaochi, kifu and
        /// scoreList, the names LoadGameResult matches.
        /// </summary>
        static void SaveGameResult(XmlDocument doc, List<GameResult> gameResultList)
        {
            XmlElement gameResultListElem = doc.CreateElement("gameResultList");
            foreach (GameResult gameResult in gameResultList)
            {
                XmlElement elem = AppendElement(doc, gameResultListElem, "gameResult");
                // Ticks are written as a plain integer, so the value reads back the same whatever
                // the culture's date format.
                AppendElementAndText(doc, elem, "date", gameResult.Date.Ticks.ToString());
                AppendElementAndText(doc, elem, "sente", gameResult.Sente);
                AppendElementAndText(doc, elem, "gote", gameResult.Gote);
                AppendElementAndText(doc, elem, "status", ((int)gameResult.Status).ToString());
                AppendElementAndText(doc, elem, "tesu", gameResult.Tesu.ToString());
                AppendElementAndText(doc, elem, "reason", ((int)gameResult.Reason).ToString());
                AppendElementAndText(doc, elem, "komaochi", gameResult.IsKomaochi.ToString());
                AppendElementAndText(doc, elem, "kifu", gameResult.KifuStr);
                AppendElementAndText(doc, elem, "scoreList", gameResult.ScoreListStr);
            }
            // Attached last as the document's sole child, the root LoadPreference reaches through
            // doc.FirstChild.
            doc.AppendChild(gameResultListElem);
        }

        /// <summary>
        /// Same two-location save as SaveEnginePreference, for GameResult.xml. Exceptions reach the
        /// caller, and a failure on the first save skips the app-data copy.
        /// </summary>
        public static void SaveGameResultPreference(List<GameResult> gameResultList)
        {
            XmlDocument doc = new XmlDocument();
            SaveGameResult(doc, gameResultList);
            string exeFile = Assembly.GetEntryAssembly().Location;
            string dirPath = Path.GetDirectoryName(exeFile);
            string filePath = Path.Combine(dirPath, "GameResult.xml");
            doc.Save(filePath);
            SaveToLocalUserAppData(doc, "GameResult.xml");
        }

        /// <summary>
        /// Loads an analysis file from path into an existing GameAnalysis. Any failure opening or
        /// parsing the file is caught and ignored, so the caller gets no signal, and gameAnalysis
        /// may be unchanged or partly filled. InfoList is appended to, not cleared first.
        /// </summary>
        public static void LoadGameAnalysisFile(string path, GameAnalysis gameAnalysis)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
                // The root cast to XmlElement throws if the first node is not an element, and the
                // catch then leaves gameAnalysis as it was.
                LoadGameAnalysis((XmlElement)doc.FirstChild, gameAnalysis, null);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Recursive reader with two modes. With gameAnalysis set, it reads the top-level fields
        /// and analysisInfoList. With gameAnalysisInfo set, it reads one entry's move, score, bound
        /// and pv. The root's children use the first mode, analysisInfoList recurses in the same
        /// mode, and each analysisInfo recurses in the second mode before the filled entry is
        /// appended.
        /// </summary>
        static void LoadGameAnalysis(XmlNode parent, GameAnalysis gameAnalysis, GameAnalysisInfo gameAnalysisInfo)
        {
            for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    // Per-element try as in LoadEngine. A field name reached in the wrong mode
                    // throws on its null target and only that element is skipped.
                    try
                    {
                        if (node.Name.Equals("analysisInfo"))
                        {
                            GameAnalysisInfo tmpGameAnalysisInfo = new GameAnalysisInfo();
                            // gameAnalysis is passed as null, so inside an entry only the entry
                            // fields can succeed. A kifu element placed there is skipped.
                            LoadGameAnalysis(node, null, tmpGameAnalysisInfo);
                            // gameAnalysis here is the one passed into this call. An analysisInfo
                            // found directly under the root is added the same way as one inside
                            // analysisInfoList, since both calls carry gameAnalysis.
                            gameAnalysis.InfoList.Add(tmpGameAnalysisInfo);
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
                            // bound is optional. SaveGameAnalysis writes it only when BoundStr is
                            // not the empty string, so a missing element leaves BoundStr at
                            // whatever a new GameAnalysisInfo starts with.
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
                            gameAnalysis.TimePerMoveStr = node.InnerText;
                        }
                        else if (node.Name.Equals("analysisScoreList"))
                        {
                            gameAnalysis.AnalysisScoreListStr = node.InnerText;
                        }
                        else if (node.Name.Equals("analysisInfoList"))
                        {
                            // The list container is read with the same gameAnalysis and no entry,
                            // so its analysisInfo children are appended to gameAnalysis.InfoList.
                            LoadGameAnalysis(node, gameAnalysis, null);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Writes gameAnalysis to path. Building and saving share one try, so any exception, from
        /// reading the GameAnalysis fields or from writing, is caught and ignored. The caller is
        /// not told whether the file was written.
        /// </summary>
        public static void SaveGameAnalysisFile(string path, GameAnalysis gameAnalysis)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // The document is fully built before Save is called, so a failure while building
                // leaves any existing file at path untouched.
                SaveGameAnalysis(doc, gameAnalysis);
                doc.Save(path);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Builds the analysis layout. The root gameAnalysis holds kifu, scoreList, engineName,
        /// timePerMove and analysisScoreList. Then comes an analysisInfoList with one analysisInfo
        /// per InfoList entry, in list order.
        /// </summary>
        static void SaveGameAnalysis(XmlDocument doc, GameAnalysis gameAnalysis)
        {
            XmlElement gameAnalysisElem = doc.CreateElement("gameAnalysis");
            AppendElementAndText(doc, gameAnalysisElem, "kifu", gameAnalysis.KifuStr);
            AppendElementAndText(doc, gameAnalysisElem, "scoreList", gameAnalysis.ScoreListStr);
            AppendElementAndText(doc, gameAnalysisElem, "engineName", gameAnalysis.EngineName);
            AppendElementAndText(doc, gameAnalysisElem, "timePerMove", gameAnalysis.TimePerMoveStr);
            AppendElementAndText(doc, gameAnalysisElem, "analysisScoreList", gameAnalysis.AnalysisScoreListStr);
            
            // The container is written even when InfoList is empty, and then it holds no entries.
            XmlElement analysisInfoListElem = AppendElement(doc, gameAnalysisElem, "analysisInfoList");
            foreach (GameAnalysisInfo gameAnalysisInfo in gameAnalysis.InfoList)
            {
                XmlElement elem = AppendElement(doc, analysisInfoListElem, "analysisInfo");
                AppendElementAndText(doc, elem, "move", gameAnalysisInfo.MoveStr);
                AppendElementAndText(doc, elem, "score", gameAnalysisInfo.ScoreStr);
                // bound is left out when BoundStr equals the empty string. A null BoundStr throws
                // here instead, and SaveGameAnalysisFile catches it before anything is saved.
                if (!gameAnalysisInfo.BoundStr.Equals(""))
                {
                    AppendElementAndText(doc, elem, "bound", gameAnalysisInfo.BoundStr);
                }
                AppendElementAndText(doc, elem, "pv", gameAnalysisInfo.PvStr);
            }
            doc.AppendChild(gameAnalysisElem);
        }

        /// <summary>
        /// Saves a second copy of doc under the folder returned by
        /// VersionUtil.GetLocalUserAppDataPath. When that call returns null, no copy is written.
        /// Exceptions from Save are not caught here and reach the calling save method.
        /// </summary>
        static void SaveToLocalUserAppData(XmlDocument doc, string fileName)
        {
            string appDataDirPath = VersionUtil.GetLocalUserAppDataPath();
            if (appDataDirPath != null)
            {
                string appDataFilePath = Path.Combine(appDataDirPath, fileName);
                doc.Save(appDataFilePath);
            }
        }
    }
}
