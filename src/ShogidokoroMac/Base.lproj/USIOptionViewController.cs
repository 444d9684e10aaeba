/*
 * Runs the modal dialog that edits one engine's USI options. On the first appearance it sets up
 * the fixed Ponder checkbox and Hash up/down control, then builds one child view controller for
 * each other option. The child views are laid out in two columns, and both the container and the
 * window grow to fit them. Every child except button controllers is kept in controllerList, and
 * each holds its setoption command in RepresentedObject. OK gathers Ponder, Hash and those
 * commands, sends them if the engine task is running, stores them on the engine and ends the modal
 * session. Cancel only ends it. Init must run before the view appears.
 */
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using System;
using System.Linq;

namespace ShogidokoroMac.Base.lproj {
    [Register("USIOptionViewController")]
    public class USIOptionViewController : NSViewController {

        private List<USIOption> usiOptionList;
        private NSTask task;
        private Engine engine;
        /// <summary>
        /// The dictionary stays null unless the UI language is Japanese; in that case it is filled
        /// using the engine's path. Every child receives the same instance.
        /// </summary>
        private Dictionary<string, string> dictionary;
        /// <summary>
        /// Only controllers whose commands are gathered on OK are listed here, in option order;
        /// button controllers are left out because they send on click.
        /// </summary>
        private List<NSViewController> controllerList = new List<NSViewController>();
        private UpDownViewController usiHashController;
        /// <summary>
        /// This timer is shared by ThemeChanged, which starts it, and appearance_Tick, which stops
        /// it.
        /// </summary>
        private NSTimer appearanceTimer;
        private bool firstAppear = true;

        public USIOptionViewController (IntPtr handle) : base (handle) {}

        public void Init(List<USIOption> optionList, NSTask t, Engine eng) {
            usiOptionList = optionList;
            task = t;
            engine = eng;
            if (Properties.Resources.Language.Equals("Japanese")) {
                DictionaryUtil.GetJapaneseStringFromConvertFile(engine.Path, ref dictionary);
            }
        }

        public override void ViewWillAppear() {
            base.ViewWillAppear();
            
            if (firstAppear) {
                firstAppear = false;
            } else {
                return;
            }

            // A backing layer is required so that Layer is non-null when its background colour is
            // set.
            optionLayoutContainer.WantsLayer = true;
            NSAppearance prevAppearance = null;
            // The view's effective appearance is made current temporarily so that WindowBackground
            // resolves to the matching light or dark colour when it is turned into a CGColor. The
            // previous appearance is restored right after.
            if (!NSAppearance.CurrentAppearance.Name.Equals(View.EffectiveAppearance.Name)) {
                prevAppearance = NSAppearance.CurrentAppearance;
                NSAppearance.CurrentAppearance = View.EffectiveAppearance;
            }
            
            optionLayoutContainer.Layer.BackgroundColor = NSColor.WindowBackground.CGColor;
            if (prevAppearance != null) {
                NSAppearance.CurrentAppearance = prevAppearance;
            }
            
            // Windowの大きさの最大を、MainScreenの可視領域の大きさに指定する
            View.Window.MaxSize = new CGSize(View.Window.Frame.Width, NSScreen.MainScreen.VisibleFrame.Height);

            usiHashController = StoryboardUtil.GetUpDownViewController();
            // Hash starts at 256 within the range 1–99999999. AddOptionControls overwrites these
            // values if the engine reports USI_Hash as a spin, so this controller must exist
            // before that call.
            usiHashController.Init(usiHashContainer, 256, 1, 99999999);

            AddOptionControls();
            // The window is centred after AddOptionControls has changed its height.
            View.Window.Center();

            // カラーモードが変更されたら
            NSDistributedNotificationCenter.GetDefaultCenter().AddObserver(this, new ObjCRuntime.Selector("ThemeChanged:"), "AppleInterfaceThemeChangedNotification", null);
        }

        private void AddOptionControls() {
            // num counts layout slots. Even slots go in the left column and odd slots in the
            // right; a filename option takes a whole row, which is two slots.
            int num = 0;
            // The starting container height is kept so the window can later grow by exactly the
            // added height.
            int orgHeight = (int) optionLayoutContainer.Bounds.Height;
            foreach (USIOption option in usiOptionList) {
                // オプションの種類が "USI_Ponder" だった場合（先頭位置）
                if (option.Name.Equals("USI_Ponder")) {
                    if (option.OptionType == USIOptionType.Check) {
                        usiPonderCheckBox.State = option.IsOn ? NSCellStateValue.On : NSCellStateValue.Off;
                    }
                }
                // オプションの種類が "USI_Hash" だった場合（2番目の位置）
                else if (option.Name.Equals("USI_Hash")){
                    if (option.OptionType == USIOptionType.Spin){
                        usiHashController.SetValue(option.Val, option.Min, option.Max);
                    }
                }
                else {
                    // An option parsed as None gets no view and is skipped below.
                    NSView controllerView = null;
                    // オプションの種類が "button" だった場合
                    if (option.OptionType == USIOptionType.Button) {
                        var usiButtonController = StoryboardUtil.GetViewController("USIButton") as USIButtonViewController;
                        usiButtonController.Init(option.Name, task, dictionary);
                        controllerView = usiButtonController.View;
                    }
                    // オプションの種類が "check" だった場合
                    else if (option.OptionType == USIOptionType.Check) {
                        var usiCheckController = StoryboardUtil.GetViewController("USICheck") as USICheckViewController;
                        usiCheckController.Init(option.Name, option.IsOn, dictionary);
                        controllerView = usiCheckController.View;
                        controllerList.Add(usiCheckController);
                    }
                    // オプションの種類が "combo" だった場合
                    else if (option.OptionType == USIOptionType.Combo) {
                        var usiComboController = StoryboardUtil.GetViewController("USICombo") as USIComboViewController;
                        usiComboController.Init(option.Name, option.ComboStrList, option.BoxStr, dictionary);
                        controllerView = usiComboController.View;
                        controllerList.Add(usiComboController);
                    }
                    // オプションの種類が "spin" だった場合
                    else if (option.OptionType == USIOptionType.Spin) {
                        var usiSpinController = StoryboardUtil.GetViewController("USISpin") as USISpinViewController;
                        usiSpinController.Init(option.Name, option.Val, option.Min, option.Max, dictionary);
                        controllerView = usiSpinController.View;
                        controllerList.Add(usiSpinController);
                    }
                    // オプションの種類が "string" だった場合
                    else if (option.OptionType == USIOptionType.String) {
                        var usiSringController = StoryboardUtil.GetViewController("USIString") as USIStringViewController;
                        usiSringController.Init(option.Name, option.BoxStr, dictionary);
                        controllerView = usiSringController.View;
                        controllerList.Add(usiSringController);
                    }
                    // オプションの種類が "filename" だった場合
                    else if (option.OptionType == USIOptionType.Filename) {
                        var usiFilenameController = StoryboardUtil.GetViewController("USIFilename") as USIFilenameViewController;
                        usiFilenameController.Init(option.Name, option.BoxStr, dictionary);
                        controllerView = usiFilenameController.View;
                        controllerList.Add(usiFilenameController);
                    }

                    if (option.OptionType != USIOptionType.None) {
                        // filename はwindowの幅をいっぱいつかって表示するので次の indexをジャンプさせる
                        if (option.OptionType == USIOptionType.Filename && num % 2 == 1) {
                            // Trace: a check option in slot 0 leaves num at 1. A following
                            // filename bumps num to 2 so it starts a fresh row at x 0, then
                            // consumes two slots, leaving num at 4.
                            num++;
                        }

                        // 偶数ならx:0, 奇数ならx:width
                        var point = (num % 2 == 0) ? CGPoint.Empty : new CGPoint(controllerView.Bounds.Width, 0);
                        // The right column starts at the child's own width, and each child keeps
                        // its designed size.
                        controllerView.Frame = new CGRect(point, controllerView.Bounds.Size);
                        // Every child is placed at y 0. The flexible bottom margin keeps each
                        // child's distance from the container's top, so when the container grows,
                        // earlier rows are pushed upward and the rows read top to bottom in list
                        // order.
                        controllerView.AutoresizingMask = NSViewResizingMask.MinYMargin;
                        // optionLayoutContainerのheightがsubview毎に増えていく
                        if (num % 2 == 0) {
                            // The height is set only when a row starts: the child height times the
                            // row count. For example, a child height of 30 at num 2 gives row 2
                            // and a height of 60.
                            optionLayoutContainer.Frame = new CGRect(CGPoint.Empty, new CGSize(optionLayoutContainer.Bounds.Width,
                                controllerView.Bounds.Height * ((num / 2) + 1)));
                        }
                        optionLayoutContainer.AddSubview(controllerView);

                        // A filename consumes two slots, so the next option always starts a new
                        // row.
                        num += (option.OptionType == USIOptionType.Filename) ? 2 : 1;
                    }
                }
            }

            if (num > 0) {
                CGRect winFrame = View.Window.Frame;
                // optionLayoutContainerのheightの増えた分の高さを
                // Windowのheightに適用する。
                var diff = (int) optionLayoutContainer.Bounds.Height - orgHeight;
                winFrame.Height += diff;
                View.Window.SetFrame(winFrame, true);
                
                // スクロールを先頭へ移動
                if(optionLayoutContainer.Subviews.Length>0){
						// The first subview added is the one the layout has pushed to the top row.
						NSView view = optionLayoutContainer.Subviews[0];
						optionLayoutContainer.ScrollRectToVisible(view.Frame);
				}
            }
        }

        [Export("ThemeChanged:")]
        public void ThemeChanged(NSNotification notification) {
            // The repaint is deferred to a one-shot timer of 0.1 seconds instead of running inside
            // the notification callback.
            TimerUtil.Start(ref appearanceTimer, false, 0.1, appearance_Tick);
        }

        private void appearance_Tick(NSTimer timer) {
            // The timer is stopped first, then the same appearance swap as in ViewWillAppear is
            // done, here without first comparing names.
            TimerUtil.Stop(ref appearanceTimer);
            var prevAppearance = NSAppearance.CurrentAppearance;
            NSAppearance.CurrentAppearance = View.EffectiveAppearance;
            optionLayoutContainer.Layer.BackgroundColor = NSColor.WindowBackground.CGColor;
            NSAppearance.CurrentAppearance = prevAppearance;
        }

        [Outlet]
        private NSView optionLayoutContainer { get; set; }

        [Outlet]
        private NSView usiHashContainer { get; set; }

        [Outlet]
        private NSButton usiPonderCheckBox { get; set; }

        #region -Action Events

        [Action("cancelButton_Click:")]
        private void cancelButton_Click(NSObject sender) {
            // The modal session ends without sending or storing anything, so edits made in the
            // child views are dropped.
            NSApplication.SharedApplication.StopModal();
        }

        [Action("okButton_Click:")]
        private void okButton_Click(NSObject sender) {
            
            // The command order is Ponder, then Hash, then the child commands in option-list
            // order.
            List<string> list = new List<string>();
            // ポンダー
            string usiPonder = string.Format("setoption name USI_Ponder value {0}",
                (usiPonderCheckBox.State == NSCellStateValue.On) ? "true" : "false");
            list.Add(usiPonder);

            // ハッシュ
            string usiHash = string.Format("setoption name USI_Hash value {0}", usiHashController.GetValue());
            list.Add(usiHash);

            foreach(var controller in controllerList) {
                string value = (NSString)controller.RepresentedObject;
                // Entries without a stored command are skipped.
                if (value != null) {
                    list.Add(value);
                }
            }
            
            // Commands go to the process only while it is running, but the list is stored on the
            // engine in every case.
            if (task != null && task.IsRunning) {
                foreach (string value in list) {
                    TaskUtil.SendToEngine(task, value);
                }
            }

            engine.SetUSIOptionList(list);

            NSApplication.SharedApplication.StopModal();
        }

        #endregion

        private void ReleaseDesignerOutlets() {
            if (optionLayoutContainer != null) {
                optionLayoutContainer.Dispose();
                optionLayoutContainer = null;
            }
            if (usiHashContainer != null) {
                usiHashContainer.Dispose();
                usiHashContainer = null;
            }
            if (usiPonderCheckBox != null) {
                usiPonderCheckBox.Dispose();
                usiPonderCheckBox = null;
            }
        }
    }
}
