using System;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
	/// <summary>
	/// Location view controller.
	/// </summary>
	[Register ("LocationViewController")]
	public class LocationViewController : NSViewController
	{
		#pragma warning disable 0169 // "field is never used" disabled
		#region UI

		/// <summary>
		/// Gets or sets the box label.
		/// </summary>
		/// <value>
		/// The box label.
		/// </value>
		[Outlet]
		NSTextField boxLabel { get; set; }

		/// <summary>
		/// Gets or sets the path text field.
		/// </summary>
		/// <value>
		/// The path text field.
		/// </value>
		[Outlet]
		NSTextField pathTextField { get; set; }

		/// <summary>
		/// Gets or sets the subfolder check box.
		/// </summary>
		/// <value>
		/// The subfolder check box.
		/// </value>
		[Outlet]
		NSButton subfolderCheckBox { get; set; }

		/// <summary>
		/// Paths the button click.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		[Action ("pathButton_Click:")]
		void pathButton_Click (NSObject sender)
		{
			using (var panel = PanelUtil.GetFolderPanel (Properties.Resources.ChooseSearchLocation, "OK")) {

				// パスを作成できるようにする
				panel.CanCreateDirectories = true;
                // デフォルトのフォルダを指定しておく
                if (System.IO.Directory.Exists(pathTextField.StringValue))
				{
					// Open the panel in the folder currently typed in the field, but only if that
					// folder exists.
					panel.DirectoryUrl = NSUrl.CreateFileUrl(pathTextField.StringValue, null);
                }

				// 開く
				if (panel.RunModal () == (int)NSPanelButtonType.Ok) {
					// The chosen folder goes back into the text field, which is what GetSearchPath
					// and IsValid read.
					pathTextField.StringValue = panel.Url.Path;
				}
			}
		}

		#endregion
		#region Properties
		private bool isProblem, searchSubfolders;
		private string folderPath;
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LocationViewController"/> class.
		/// </summary>
		/// <param name='handle'>
		/// Handle.
		/// </param>
		public LocationViewController (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Init the specified path, searchSub and problem.
		/// </summary>
		/// <param name='path'>
		/// パス
		/// </param>
		/// <param name='searchSub'>
		/// サブフォルダ検索するか否か
		/// </param>
		/// <param name='problem'>
		/// Problem.
		/// 棋譜ファイル探す場所か
		/// 詰将棋ファイル探す場所かの判断
		/// </param>
		public void Init (string path, bool searchSub, bool problem)
		{
			folderPath = path;
			searchSubfolders = searchSub;
			isProblem = problem;
		}
		#endregion
		bool firstAppear = true;

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			// Fill the fields only on the first appearance so the user's edits are not overwritten
			// when the view shows again.
			if (firstAppear) {
				firstAppear = false;
			} else {
				return;
			}
			// When isProblem is false, the label keeps its default text.
			if (isProblem) {
				// 詰将棋ファイル探す場所
				boxLabel.StringValue = Properties.Resources.ProblemFileLocation;
			}
			// Init must be called before the view appears, because these values come from it.
			pathTextField.StringValue = folderPath;
			subfolderCheckBox.State = (searchSubfolders ? NSCellStateValue.On : NSCellStateValue.Off);
		}

		/// <summary>
		/// 正当性を調べます。
		/// </summary>
		/// <returns><c>true</c>, if valid was ised, <c>false</c> otherwise.</returns>
		public bool IsValid ()
		{
			// フォルダ有無チェック
			if (!System.IO.Directory.Exists(pathTextField.StringValue)) {
				AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.NoSearchLocation);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the search path.
		/// </summary>
		/// <returns>
		/// 探す場所.
		/// </returns>
		public string GetSearchPath ()
		{
			return pathTextField.StringValue;
		}

		/// <summary>
		/// Determines whether this instance is subfolder checked.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is subfolder checked; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSubfolderChecked ()
		{
			// Any state other than On, including Mixed, counts as unchecked.
			return subfolderCheckBox.State == NSCellStateValue.On;
		}
		private void ReleaseDesignerOutlets ()
		{
			if (boxLabel != null) {
				boxLabel.Dispose ();
				boxLabel = null;
			}
			if (pathTextField != null) {
				pathTextField.Dispose ();
				pathTextField = null;
			}
			if (subfolderCheckBox != null) {
				subfolderCheckBox.Dispose ();
				subfolderCheckBox = null;
			}
		}
	}
}
