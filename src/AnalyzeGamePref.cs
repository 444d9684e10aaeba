namespace Shogidokoro
{
	/// <summary>
	/// Settings for game analysis and consecutive analysis, edited in place by AnalyzeGameForm.
	/// </summary>
	public class AnalyzeGamePref
	{
		#region Properties

		/// <summary>
		/// Gets or sets the engine.
		/// </summary>
		/// <value>
		/// The engine.
		/// </value>
		public Engine Engine { get; set; }

		/// <summary>
		/// Gets or sets the time per move.
		/// </summary>
		/// <value>
		/// The time per move.
		/// </value>
		public int TimePerMove { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is from starting position.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is from starting position; otherwise, <c>false</c>.
		/// </value>
		public bool FromStartingPosition { get; set; }

		/// <summary>
		/// Gets or sets the search path.
		/// </summary>
		/// <value>
		/// The search path.
		/// </value>
		public string SearchPath { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is search subfolders.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is search subfolders; otherwise, <c>false</c>.
		/// </value>
		public bool SearchSubfolders { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the file type of CSA is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if is CSA; otherwise, <c>false</c>.
		/// </value>
		public bool IsCSA { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the file type of KIF is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if is KIF; otherwise, <c>false</c>.
		/// </value>
		public bool IsKIF { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the file type of KI2 is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if is KI2; otherwise, <c>false</c>.
		/// </value>
		public bool IsKI2 { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the file type of PSN is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if is PSN; otherwise, <c>false</c>.
		/// </value>
		public bool IsPSN { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the existing kifu will not be overwritten.
		/// </summary>
		/// <value>
		/// <c>true</c> if the existing kifu will not be overwritten; otherwise, <c>false</c>.
		/// </value>
		public bool DontOverwrite { get; set; }
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AnalyzeGamePref"/> class.
		/// </summary>
		public AnalyzeGamePref ()
		{
			// A fresh Engine is also what the dialog falls back to when no engine is left.
			this.Engine = new Engine ();
			// Seconds; AnalyzeGameForm clamps this to 1..999 when it is shown.
			this.TimePerMove = 5; // 5秒
			this.FromStartingPosition = true; // 開始局面から
			// Empty until chosen; consecutive analysis is refused while the folder does not exist.
			this.SearchPath = "";
			this.SearchSubfolders = false;
			// All file types start unchecked, and consecutive analysis needs at least one checked
			// before it will run.
			this.IsCSA = false;
			this.IsKIF = false;
			this.IsKI2 = false;
			this.IsPSN = false;
			this.DontOverwrite = false;
		}
		#endregion
	}
}
