/*
 * Draws a bar chart of engine scores with one bar per move, shown either under the board in the
 * main window or in the game analysis window. Scores, flags telling whether each score was set and
 * copies of the moves live in three parallel lists. Init and AddScore fill them during play,
 * ShowGraph fills them from a saved comma-separated string, and GetScoreListStr writes them back
 * out. tesu places a red dashed current-move line and showGraphCount caps how many bars are drawn;
 * ChangeShowMoves updates both to follow the displayed record. Mouse clicks and arrow keys move
 * the main form to another move through MainForm.SetTesu, in modes the main form permits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 評価値のグラフ (メインウインドウの盤の下と、棋譜解析結果ウインドウ)
    /// </summary>
    public partial class GraphControl : UserControl
    {
        private const byte WHO8_SENTE = Koma.SENTE;
        private const byte WHO8_GOTE = Koma.GOTE;

        /// <summary>
        /// Width of the left strip for scale numbers when the score range is 1000; GetStartX uses
        /// 26 pixels for any other range.
        /// </summary>
        private const int MOVE_NUMBER_AREA_WIDTH = 21;

        private const int startMarginX = 2;
        private const int endMarginX = 3;

        private MainForm mainForm;
        private bool onMainWindow;

        /// <summary>
        /// Parallel lists indexed by move: the score, whether it was really set (false for
        /// placeholders), and a copy of the move.
        /// </summary>
        private List<int> scoreList = new List<int>();
        private List<bool> scoreSetList = new List<bool>();
        /// <summary>
        /// Side that made the first move; DrawScoreRect uses it to choose which entries to negate.
        /// </summary>
        private byte whichStart = WHO8_SENTE;
        private List<Te> moveList = new List<Te>();

        /// <summary>
        /// tesu is the move where the red line is drawn; showGraphCount caps the number of bars
        /// drawn.
        /// </summary>
        private int tesu;
        private int showGraphCount;

        private Font numberFont = new Font("Arial", 9F, GraphicsUnit.Pixel);

        public GraphControl(MainForm form, bool onMain)
        {
            mainForm = form;
            onMainWindow = onMain;

            this.BackColor = Color.FromArgb(0, 191, 255);
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
            this.Dock = DockStyle.Fill;
            this.Name = "GraphControl";

            Init(WHO8_SENTE);
        }

        #region 評価値の設定
        public void Init(byte which)
        {
            Init(which, null, 0);
        }

        /// <summary>
        /// Resets to currTesu placeholder scores of 0 marked unset and copies the first currTesu
        /// moves of mList when it is given, so mList must then hold at least that many.
        /// showGraphCount equals the number of copied moves, so with a null mList no bars are
        /// drawn.
        /// </summary>
        public void Init(byte which, List<Te> mList, int currTesu)
        {
            whichStart = which;
            scoreList.Clear();
            scoreSetList.Clear();
            moveList.Clear();

            tesu = currTesu;
            for (int i = 0; i < tesu; i++)
            {
                scoreList.Add(0);
                scoreSetList.Add(false);
                if (mList != null)
                {
                    moveList.Add(new Te(mList[i]));
                }
            }
            showGraphCount = moveList.Count;
            Invalidate();
        }

        public void AddScore(int score, Te te)
        {
            AddScore(score, true, te);
        }

        public void AddScore(int score, bool scoreSet, Te te)
        {
            scoreList.Add(score);
            scoreSetList.Add(scoreSet);
            moveList.Add(new Te(te));
            showGraphCount = moveList.Count;
            tesu = scoreList.Count;
            Invalidate();
        }

        public void UndoScore()
        {
            // Drops the last two entries of each list, so every list must hold at least two or
            // RemoveRange throws; tesu and showGraphCount are left as they were.
            scoreList.RemoveRange(scoreList.Count - 2, 2);
            scoreSetList.RemoveRange(scoreSetList.Count - 2, 2);
            moveList.RemoveRange(moveList.Count - 2, 2);
            Invalidate();
        }

        public bool HasScore()
        {
            return scoreList.Count > 0;
        }

        /// <summary>
        /// 評価値をカンマ区切りの文字列にする (棋譜解析で評価値が未設定の手は"-0")
        /// </summary>
        public string GetScoreListStr()
        {
            string sList = "";
            for (int i = 0; i < scoreList.Count; i++)
            {
                if (!sList.Equals(""))
                {
                    sList += ",";
                }

                int score = scoreList[i];
                string sStr = score.ToString();
                // In the analysis window an unset zero is written as -0, which ShowGraph reads
                // back as unset; e.g. 120, unset 0 and -35 give 120,-0,-35. The main window writes
                // such a zero as 0.
                if (!onMainWindow && score == 0 && !scoreSetList[i])
                {
                    sStr = "-0";
                }
                sList += sStr;
            }
            return sList;
        }

        /// <summary>
        /// 直前の手からの評価値の変化で、悪手・疑問手・好手を判定する
        /// </summary>
        public AnnotationSymbol GetAnnotationSymbol(int index)
        {
            if (index < 2 || index >= scoreList.Count || index >= scoreSetList.Count)
            {
                return AnnotationSymbol.Nothing;
            }

            if (!scoreSetList[index - 1] || !scoreSetList[index])
            {
                return AnnotationSymbol.Nothing;
            }

            // Stored scores alternate in viewpoint (DrawScoreRect negates every other one), so
            // lastScore + score measures how far the score moved between the two. Positive sums
            // give the bad symbols and negative sums the good ones. abs, the smaller magnitude,
            // scales the thresholds.
            int lastScore = scoreList[index - 1];
            int score = scoreList[index];
            int abs = Math.Min(Math.Abs(lastScore), Math.Abs(score));
            int sum, sum2;
            // The product is taken as long so large scores cannot overflow int. With the same sign
            // the thresholds shrink as abs grows, down to 400 and 240; e.g. 200 then 400 give abs
            // 200, sum 400 and sum2 240, and the total 600 is a Blunder.
            if ((long)lastScore * score > 0)
            {
                // 同符号
                sum = Math.Max(-abs / 2 + 500, 400);
                sum2 = Math.Max(-abs / 2 + 300, 240);
            }
            else if (abs < 1000)
            {
                // 異符号
                sum = 3 * abs / 10 + 500;
                // With opposite signs, or a zero score, the thresholds grow with abs; e.g. -300
                // then 100 give abs 100, sum 530 and sum2 318, and the total -200 gives Nothing.
                sum2 = 18 * abs / 100 + 300;
            }
            else
            {
                // Opposite signs with both magnitudes at least 1000 never get a symbol.
                return AnnotationSymbol.Nothing;
            }

            if (lastScore + score > sum)
            {
                return AnnotationSymbol.Blunder;
            }
            if (lastScore + score > sum2)
            {
                return AnnotationSymbol.Mistake;
            }
            // E.g. -100 then -300 give abs 100, sum 450 and sum2 250, and the total -400 is below
            // -250, so Good.
            if (lastScore + score < -sum)
            {
                return AnnotationSymbol.Brilliant;
            }
            if (lastScore + score < -sum2)
            {
                return AnnotationSymbol.Good;
            }

            return AnnotationSymbol.Nothing;
        }

        /// <summary>
        /// ファイルから読んだ評価値のリストを表示する
        /// </summary>
        public void ShowGraph(byte which, List<Te> mList, string scoreListStr, bool onMain)
        {
            int moveCount = MoveUtil.CountRealMoves(mList);

            // tesu is reset before the checks, so it is 0 even when a rejected string leaves the
            // old data in place.
            tesu = 0;
            string[] scoreStr = scoreListStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (onMain)
            {
                // The main window needs exactly one score per real move, and the analysis window
                // accepts at most one more than the move count. Empty entries were dropped, so
                // 1,,2 counts as two.
                if (scoreStr.Length != moveCount)
                {
                    return; // ファイルが壊れているため棋譜のロードを中断
                }
            }
            else
            {
                if (scoreStr.Length > moveCount + 1)
                {
                    return; // ファイルが壊れているため棋譜のロードを中断
                }
            }
            whichStart = which;
            scoreList.Clear();
            scoreSetList.Clear();
            moveList.Clear();
            foreach (Te te in mList)
            {
                moveList.Add(new Te(te));
            }
            showGraphCount = moveList.Count;
            foreach (string s in scoreStr)
            {
                int score;
                if (int.TryParse(s, out score))
                {
                    scoreList.Add(score);
                    // -0 parses to 0 but is marked unset, matching GetScoreListStr.
                    scoreSetList.Add(!s.Equals("-0"));
                }
                else
                {
                    // One unparsable entry discards everything, including scores already read, and
                    // leaves an empty graph.
                    whichStart = WHO8_SENTE;
                    scoreList.Clear();
                    scoreSetList.Clear();
                    moveList.Clear();
                    showGraphCount = 0;
                    break;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// 表示中の棋譜に合わせて、グラフを表示する手数と現在の手数を変える
        /// </summary>
        public void ChangeShowMoves(List<Te> mList, int currTesu)
        {
            if (moveList.Count == 0)
            {
                return;
            }
            // Bars are limited to the count CountSameMoves gives for the stored and shown moves.
            // The current move is clamped into 0..min(score count, showGraphCount); e.g. currTesu
            // 80 with 60 scores and a count of 45 gives 45.
            showGraphCount = MoveUtil.CountSameMoves(moveList, mList);
            tesu = Math.Max(Math.Min(Math.Min(currTesu, scoreList.Count), showGraphCount), 0);
            Invalidate();
        }

        public int GetShowGraphCount()
        {
            return showGraphCount;
        }
        #endregion

        #region 描画
        private int GetScoreRange()
        {
            // Falls back to 1000 when there is no main form or the setting is zero or negative.
            int range = mainForm != null ? mainForm.viewPref.ScoreRange : 0;
            return range > 0 ? range : 1000;
        }

        private int GetStartX()
        {
            return (GetScoreRange() == 1000) ? MOVE_NUMBER_AREA_WIDTH : 26;
        }

        private int GetGraphWidth()
        {
            return ClientSize.Width - (GetStartX() + startMarginX + endMarginX);
        }

        private int GetSpanMoves(int allMoves)
        {
            // Rounds the move count up to a multiple of 50; 0 through 50 give 50, 51 gives 100 and
            // 137 gives 150, so the divisor is never zero.
            return ((allMoves - 1) / 50 + 1) * 50;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int width = ClientSize.Width;
            int height = ClientSize.Height;
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // 枠 (画像として保存・コピーする時も描く)
            g.DrawRectangle(Pens.Black, 0, 0, width - 1, height - 1);

            DrawScaleNumbersAndLines(g);

            int spanMoves = GetSpanMoves(scoreList.Count);
            int count = Math.Min(scoreList.Count, showGraphCount);
            for (int i = 0; i < count; i++)
            {
                DrawScoreRect(g, spanMoves, i);
            }

            // The move scale and current-move line appear only when there are scores or
            // IsGraphActive reports an engine game or analysis in progress.
            if (scoreList.Count > 0 || IsGraphActive())
            {
                DrawSpanNumbers(g, spanMoves);
                DrawDashLine(g, spanMoves);
            }
        }

        // 評価値がまだなくても目盛りと現在位置を描くか (エンジン対局中、棋譜解析中)
        private bool IsGraphActive()
        {
            if (mainForm == null)
            {
                return false;
            }
            if (onMainWindow)
            {
                return mainForm.BoardMode == BoardMode.Match && mainForm.IsEngineMatch();
            }
            return mainForm.BoardMode == BoardMode.AnalyzeGame;
        }

        private void DrawScoreRect(Graphics g, int spanMoves, int index)
        {
            Brush brush = Brushes.Black;
            int score;
            // Entries belonging to sente (even indices when sente starts, odd when gote starts)
            // are drawn black as stored; the others are negated and drawn white, so every bar
            // shares sente's viewpoint.
            if ((whichStart == WHO8_SENTE && index % 2 == 0) || (whichStart == WHO8_GOTE && index % 2 == 1))
            {
                score = scoreList[index];
            }
            else
            {
                score = -scoreList[index];
                brush = Brushes.White;
            }

            int startX = GetStartX();
            int graphWidth = GetGraphWidth();
            // Bar edges are proportional to the index within spanMoves, so neighbouring bars meet
            // without gaps or overlap.
            int x0 = startX + startMarginX + (graphWidth * index) / spanMoves;
            int x1 = startX + startMarginX + (graphWidth * (index + 1)) / spanMoves;
            int middle = ClientSize.Height / 2;
            int maxLength = middle - 1;
            // Computed in long to avoid overflow, then capped at maxLength. E.g. height 101 gives
            // middle 50 and maxLength 49; with range 1000, a score of 500 gives a 24-pixel bar
            // upward and -3000 a 49-pixel bar starting just below the middle.
            int length = (int)((long)maxLength * score / GetScoreRange());

            Rectangle rect;
            if (length >= 0)
            {
                int l = Math.Min(length, maxLength);
                rect = new Rectangle(x0, middle - l, x1 - x0, l);
            }
            else
            {
                int l = Math.Min(-length, maxLength);
                rect = new Rectangle(x0, middle + 1, x1 - x0, l);
            }
            // Zero scores and bars narrower than a pixel are not drawn.
            if (rect.Height > 0 && rect.Width > 0)
            {
                g.FillRectangle(brush, rect);
            }
        }

        private void DrawDashLine(Graphics g, int spanMoves)
        {
            // Sits one pixel left of the right edge of the tesu-th bar.
            int x = GetStartX() + startMarginX + (GetGraphWidth() * tesu) / spanMoves - 1;
            using (Pen pen = new Pen(Color.Red))
            {
                pen.DashPattern = new float[] { 3.0F, 1.0F };
                g.DrawLine(pen, x, 0, x, ClientSize.Height);
            }
        }

        private void DrawScaleNumbersAndLines(Graphics g)
        {
            int startX = GetStartX();
            int height = ClientSize.Height;
            int scoreRange = GetScoreRange();
            g.DrawLine(Pens.Black, startX, 0, startX, height);

            // Nineteen levels rise from the bottom at steps of one tenth of the range, and level
            // 10 is zero with a full-width line. E.g. height 200 and range 1000 give h 10, -900 at
            // y 190, 0 at y 100 and 900 at y 10.
            int h = height / 20;
            int score = -scoreRange;
            int scoreStep = scoreRange / 10;
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Far;
            format.LineAlignment = StringAlignment.Center;
            for (int i = 1; i < 20; i++)
            {
                score += scoreStep;
                // Below 201 pixels odd levels are skipped, leaving labels every two steps (-800,
                // -600 up to 800 for range 1000); score still advances first so labels stay in
                // step.
                if (height < 201 && i % 2 == 1)
                {
                    continue;
                }
                // 下から数えた位置
                int y = height - h * i;
                int endX = (i == 10) ? ClientSize.Width : startX + 2;
                g.DrawLine(Pens.Black, startX - 1, y, endX, y);

                // Each label box sits right-aligned against the axis and is 2h tall, centred on
                // its tick.
                RectangleF rect = new RectangleF(0, y - h, startX - 1, h * 2);
                g.DrawString(score.ToString(), numberFont, Brushes.Black, rect, format);
            }
        }

        private void DrawSpanNumbers(Graphics g, int spanMoves)
        {
            int startX = GetStartX();
            int w = GetGraphWidth() + 2;
            for (int i = 0; i < 5; i++)
            {
                // Five labels at fifths of the span along the bottom, e.g. 30, 60, 90, 120 and 150
                // for a span of 150, kept inside the right edge.
                string num = (spanMoves / 5 * (i + 1)).ToString();
                SizeF size = g.MeasureString(num, numberFont);
                float x = Math.Min(startX + startMarginX + (w * (i + 1)) / 5 - size.Width, ClientSize.Width - size.Width);
                g.DrawString(num, numberFont, Brushes.Red, x, ClientSize.Height - size.Height);
            }
        }
        #endregion

        #region マウス・キー操作
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus lets the arrow keys reach OnKeyDown after a click.
            Focus();
            if (e.Button != MouseButtons.Left || scoreList.Count == 0 || mainForm.IsKomaMovingWithMouse())
            {
                return;
            }
            BoardMode mode = mainForm.BoardMode;
            if (mainForm.IsChangeableMode() || (mode == BoardMode.MakeGame && mainForm.makeGamePref.MakeBranch) ||
                (mode == BoardMode.Analyze && mainForm.IsAnalyzePositionChangeable()))
            {
                // 編集、解析中、棋譜作成中
                int clickTesu = 0;
                // x counts from just left of the first bar, and a click at or left of that point
                // selects move 0.
                int x = e.X - (GetStartX() + startMarginX - 1);
                int graphWidth = GetGraphWidth();
                if (x > 0 && graphWidth > 0)
                {
                    // E.g. span 100, graph width 500 and x 12 give 100*12/500+1 = 3, capped by the
                    // score count and showGraphCount.
                    clickTesu = Math.Min((GetSpanMoves(scoreList.Count) * x) / graphWidth + 1, scoreList.Count);
                    clickTesu = Math.Min(clickTesu, showGraphCount);
                }
                // SetTesu is skipped for a click on the current move unless the main form is
                // already past it.
                if (clickTesu != tesu || clickTesu < mainForm.GetTesu())
                {
                    mainForm.SetTesu(clickTesu);
                }
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Reporting arrow keys as input keys keeps them from moving focus, so OnKeyDown
            // receives them.
            if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (scoreList.Count == 0 || !mainForm.IsChangeableMode())
            {
                return;
            }
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right)
            {
                // Stepping forward stops at the last drawn bar.
                if (tesu < Math.Min(scoreList.Count, showGraphCount))
                {
                    mainForm.SetTesu(tesu + 1);
                }
            }
            else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left)
            {
                if (tesu > 0)
                {
                    // Stepping back goes to the later of the graph's and the main form's previous
                    // move; e.g. graph at 10 and main form at 14 give 13.
                    mainForm.SetTesu(Math.Max(tesu - 1, mainForm.GetTesu() - 1));
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The font is created by this control, so it is disposed here.
                numberFont.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
