/*
 * Handles a notification for engine process slot num. If that process has stopped, it unregisters
 * the task and, when the engine was playing, ends thinking, beeps and shows a stop alert.
 * Otherwise it takes any text buffered for the notification, splits it into lines and passes each
 * line to ReceiveFromTask on the main queue.
 */
using System;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;
using StringSplitOptions = System.StringSplitOptions;
using Encoding = System.Text.Encoding;
using StringBuilder = System.Text.StringBuilder;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using Directory = System.IO.Directory;
using EventArgs = System.EventArgs;
using File = System.IO.File;
using Array = System.Array;
using DateTime = System.DateTime;
using Int32 = System.Int32;
using FileStream = System.IO.FileStream;
using FileMode = System.IO.FileMode;
using Exception = System.Exception;
using CoreAnimation;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ShogidokoroApple
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        #region GetDataFromTask
        /// <summary>
        /// エンジンからデータを受け取って処理をする
        /// </summary>
        private void GetDataFromTask(NSNotification notification, int num)
        {
            // A slot with no process has nothing to read or clean up.
            if (this.processInfo[num].Process == null)
            {
                return;
            }

            if(!this.processInfo[num].Process.IsRunning)
            {
                // The exited process is unregistered before any UI handling.
                TaskUtil.RemoveTask(this.processInfo[num].Process, this);
                // The stop handling runs only for an engine in Playing status; other exited
                // engines are removed silently.
                if (this.processInfo[num].Status == EngineStatus.Playing)
                {
                    // 駒を動かしているかどうか
                    if (this.IsKomaMovingWithMouse())
                    {
                        // A drag in progress is ended first so no piece is left held while the
                        // game stops.
                        this.boardView.StopMovingKomaWithMouse();
                    }

                    switch(this.boardMode)
                    {
                        // In analyze mode the analyze button handler ends thinking, and the board
                        // is redrawn.
                        case BoardMode.Analyze:
                            // 思考終了
                            this.toolAnalyzeButton_Click(null);
                            this.boardView.NeedsDisplay=true;
                            break;
                        default:
                            // 思考終了
                            this.toolInterruptButton_Click(null);
                            break;
                    }

                    // 音を鳴らす
                    AppKit.AppKitFramework.NSBeep();

                    // 進行を停止する
                    string str = String.Format(ShogidokoroApple.Properties.Resources.EngineTerminated, this.processInfo[num].Engine.NameWithSuffix);
                    AlertUtil.ShowStop(ShogidokoroApple.Properties.Resources.Stop, str);
                }

                return;
            }

            // バッファに文字列があるかどうか
            string ret;
            // When GetString returns false, nothing is dispatched.
            if (this.processInfo[num].CommandBuffer.GetString(notification, out ret))
            {
                // エンジンからのデータを受け取って処理をする
                string[] lines = ret.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                // UIの操作はメインスレッドで行う
                CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    // Lines keep their received order; empty entries were already dropped, so
                    // "a\n\nb\n" becomes "a" then "b".
                    foreach (string item in lines)
                    {
                        this.ReceiveFromTask(item, num);
                    }
                });
            }

        }
        #endregion
    }
}
