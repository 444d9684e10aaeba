using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
	/// <summary>
	/// Main view.
	/// </summary>
	[Register ("MainView")]
	public class MainView : NSView
	{
		#region Properties
		private MainViewController mainViewController;
		/// <summary>
		/// A flipped view puts its origin at the top left, with y growing downward.
		/// </summary>
		public override bool IsFlipped {
			get{ return true; }
		}
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MainView"/> class.
		/// </summary>
		/// <param name='handle'>
		/// Handle.
		/// </param>
		public MainView (System.IntPtr handle) : base (handle)
		{
			#pragma warning disable 0612 // "type or member is obsolete" disabled
			// Only file URL drags are accepted by this view.
			RegisterForDraggedTypes (new string[] { NSPasteboard.NSPasteboardTypeFileUrl });
			#pragma warning restore 0612
		}

		/// <summary>
		/// Sets the view controller.
		/// </summary>
		/// <param name='viewController'>
		/// メインビューコントローラー
		/// </param>
		public void SetViewController (MainViewController viewController)
		{
			mainViewController = viewController;
		}
		#endregion

		/// <summary>
		/// SetViewController must be called before any drag reaches this view, because the drag is
		/// handed to that controller.
		/// </summary>
		public override NSDragOperation DraggingEntered (NSDraggingInfo sender)
		{
			return mainViewController.DraggingEntered (sender, RegisteredDragTypes ());
		}

		public override bool PerformDragOperation (NSDraggingInfo sender)
		{
			return mainViewController.PerformDragOperation (sender);
		}

		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
