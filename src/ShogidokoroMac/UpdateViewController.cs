/*
 * Runs an update dialog. On first appearance it shows the running version and then,
 * asynchronously, fetches the latest version and checks whether this Intel build could move to
 * Apple Silicon. It enables OK when there is something to install. The first OK starts a download
 * through UpdateUtil, which receives this controller; SetProgress scales a 0 to 1 ratio onto the
 * bar. After a successful download it mounts the archive and stores a shell script path, and the
 * next OK ends the modal session with OK; Cancel ends it with Close.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

using ShogidokoroMac.Properties;

namespace ShogidokoroMac {
	public partial class UpdateViewController : NSViewController {
		/// <summary>
		/// When null, CheckUpdateAsync fetches the version itself.
		/// </summary>
		private string newVersionStr = null;
		private bool intelToApple = false;
		private bool downloadIntel = false;
		private bool downloadNow = false;
		/// <summary>
		/// Stays null until a download succeeds; okButton_Click uses it to choose between starting
		/// the download and finishing.
		/// </summary>
		public string shellScriptPath = null;

		#region コンストラクタ

		// Called when created from unmanaged code
		public UpdateViewController (IntPtr handle) : base (handle) {
		}

		#endregion
		
		/// <summary>
		/// Passing a version skips both the fetch and the Apple Silicon check, so in that case
		/// intelToApple comes only from SetIntelToApple.
		/// </summary>
		public void Init(string newVersion) {
			this.newVersionStr = newVersion;
		}

		private bool firstAppear = true;
		public void SetIntelToApple() {
			this.intelToApple = true;
		}

		public override void ViewWillAppear() {
			base.ViewWillAppear();

			if(firstAppear) firstAppear = false;
			else return;

			// This label text is later compared against the fetched version.
			this.currentVersionLabel.StringValue = (NSString)NSBundle.MainBundle.InfoDictionary.ObjectForKey((NSString)"CFBundleShortVersionString");

			// Asynchronously:
			this.CheckUpdateAsync();

			this.View.Window.Center();
		}

		private async void CheckUpdateAsync() {
			if(this.newVersionStr == null) {
				this.newVersionStr = await UpdateUtil.GetVersionAsync();
				if (this.newVersionStr == null) {
					this.infoLabel.Hidden = false;
					this.infoLabel.StringValue = Resources.UnableToGetVersion;
					return;
				}

				// The Apple Silicon check runs only when an Intel build is running on a non-Intel
				// CPU.
				if(CPUUtil.IsIntelApplication() && !CPUUtil.IsIntelCPU()) {
					this.intelToApple = await UpdateUtil.CanUpdateIntelToAppleAsync();
				}
			}

			this.infoLabel.Hidden = false;
			// An available Apple Silicon build takes precedence over the version comparison, and
			// downloadIntel is cleared so the Apple build is fetched.
			if(this.intelToApple) {
				this.infoLabel.StringValue = Resources.AppleSiliconAvailable;
				this.changesLinkLabel.StringValue = Resources.WantToUpdateAppleSilicon;
				this.okButton.Enabled = true;
				// Widens the label to fit its text while keeping its height.
				if(this.changesLinkLabel.Frame.Width < this.changesLinkLabel.FittingSize.Width) {
					this.changesLinkLabel.SetFrameSize(new CGSize(this.changesLinkLabel.FittingSize.Width, this.changesLinkLabel.Frame.Height));
				}
				this.changesLinkLabel.Hidden = false;
				this.downloadProgressIndicator.DoubleValue = 0;
				this.downloadIntel = false;
				return;
			}

			// When the version is not newer, OK is not enabled here and the info label keeps
			// whatever text it already had.
			if(VersionUtil.GreaterThan(this.newVersionStr, this.currentVersionLabel.StringValue)) {
				this.infoLabel.StringValue = string.Format(Resources.UpdateAvailable, this.newVersionStr);
				this.infoLabel.StringValue += Resources.WantToUpdate;
				this.okButton.Enabled = true;
				this.changesLinkLabel.SetHyperLink(Const.ShogidokoroURL + "mac/download.html");
				if(this.changesLinkLabel.Frame.Width < this.changesLinkLabel.FittingSize.Width) {
					this.changesLinkLabel.SetFrameSize(new CGSize(this.changesLinkLabel.FittingSize.Width, this.changesLinkLabel.Frame.Height));
				}
				this.changesLinkLabel.Hidden = false;
				this.downloadProgressIndicator.DoubleValue = 0;
				// The download matches the architecture of the running build.
				this.downloadIntel = CPUUtil.IsIntelApplication();
			}
		}

		public void SetProgress(float ratio) {
			// For example, a ratio of 0.5 with a MaxValue of 100 gives 50.
			this.downloadProgressIndicator.DoubleValue = this.downloadProgressIndicator.MaxValue * ratio;
		}

		public override void ViewDidDisappear() {
			base.ViewDidDisappear();

			// モーダル表示中に別のウィンドウにフォーカスが移ると ViewDidDisappear() が呼ばれるのの対策
			if(NSApplication.SharedApplication.ModalWindow != null) {
				return;
			}
			
			// 出現時と消失時のインスタンスが違うため
			// 消失時に必ず UpdateViewController を NULL にしておかないと
			// 次回表示したときに表示されなくなる
			UpdateUtil.SetUpdateViewControllerNull();

			// downloadNow is true from the OK click until a successful download.
			if(this.downloadNow) {
				UpdateUtil.CancelDownload();
			}
		}

		partial void cancelButton_Click(NSObject sender) {
			NSApplication.SharedApplication.StopModalWithCode((int)ApplicationResult.Close);
		}

		partial void okButton_Click(NSObject sender) {
			if(this.shellScriptPath == null) {
				this.downloadProgressIndicator.Hidden = false;
				this.okButton.Enabled = false;
				this.downloadNow = true;

				// Asynchronously:
				this.DownloadAsync();
			} else {
				NSApplication.SharedApplication.StopModalWithCode((int)ApplicationResult.OK);
			}
		}

		private async void DownloadAsync() {
			// Asynchronously:
			string zipPath = await UpdateUtil.DownloadAsync(this, this.downloadIntel);

			// A null path means the download failed, which is reported by a beep and a message.
			if(zipPath != null) {
				downloadNow = false;
				string volPath = UpdateUtil.MountVolume(zipPath);
				if(volPath == null) {
					this.infoLabel.StringValue = string.Format(Resources.FailedToDownload, this.newVersionStr);
					return;
				}

				this.shellScriptPath = UpdateUtil.MakeShellScript(zipPath, volPath);
				this.infoLabel.StringValue = Resources.RestartShogidokoro;
				// The link is hidden only in the Apple Silicon case, detected by its text; in the
				// version-update case the download link stays visible.
				if(this.changesLinkLabel.StringValue.Equals(Resources.WantToUpdateAppleSilicon)) {
					this.changesLinkLabel.Hidden = true;
				}
				this.cancelButton.Hidden = true;
				this.okButton.Enabled = true;
				this.okButton.Title = Resources.Restart;
			} else {
				this.infoLabel.StringValue = string.Format(Resources.FailedToDownload, this.newVersionStr);
				AppKitFramework.NSBeep();
			}
		}
	}
}
