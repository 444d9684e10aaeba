/*
 * Reads output from the engine process at index num. If that process has stopped, it is removed
 * from the task list; when the engine was playing, the board is reset through the analyze or
 * interrupt handler and the user is alerted. Otherwise, complete text from the command buffer is
 * split into lines and passed to ReceiveFromTask.
 */
using System;
using System.Diagnostics;
using System.Text;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
    public partial class MainViewController : NSViewController
    {
        /// <summary>
        /// エンジンのプロセスから受信したデータを読み取る.
        /// </summary>
        private void GetDataFromTask(NSNotification notification, int num)
        {
            if (processInfo[num].Process == null)
            {
                return;
            }
            if (!processInfo[num].Process.IsRunning)
            {
                TaskUtil.RemoveTask(processInfo[num].Process, this);
                // A stopped engine raises an alert only while it was playing.
                if (processInfo[num].Status == EngineStatus.Playing)
                {
                    // A piece dragged with the mouse is released before the mode changes.
                    if (IsKomaMovingWithMouse())
                    {
                        boardView.StopMovingKomaWithMouse();
                    }
                    if (boardMode == BoardMode.Analyze)
                    {
                        toolAnalyzeButton_Click(null);
                        boardView.NeedsDisplay = true;
                    }
                    else
                    {
                        toolInterruptButton_Click(null);
                    }
                    AppKitFramework.NSBeep();
                    string message = String.Format(Resources.EngineTerminated, processInfo[num].Engine.NameWithSuffix);
                    AlertUtil.ShowStop(Resources.Stop, message);
                }
                return;
            }
            string rtnString;
            if (processInfo[num].CommandBuffer.GetString(notification, out rtnString))
            {
                // Empty lines are dropped, so "a\n\nb\n" yields "a" and "b".
                var lines = rtnString.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // The lines are handled later on the main queue, in their received order.
                DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    foreach (var line in lines)
                    {
                        ReceiveFromTask(line, num);
                    }
                });
            }
        }
    }
}
