using System;

namespace Shogidokoro
{
	/// <summary>
	/// Problem pref.
	/// </summary>
	public class ProblemPref
	{
		/// <summary>
		/// Gets or sets the engine.
		/// </summary>
		/// <value>
		/// The engine.
		/// </value>
		public Engine Engine { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is infinite.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is infinite; otherwise, <c>false</c>.
		/// </value>
		public bool IsInfinite { get; set; }

		/// <summary>
		/// Gets or sets the limit time.
		/// </summary>
		/// <value>
		/// The limit time.
		/// </value>
		public int LimitTime { get; set; }

		/// <summary>
		/// Gets or sets the search path.
		/// </summary>
		/// <value>
		/// The search path.
		/// </value>
		public string SearchPath { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the folder search includes subfolders.
		/// </summary>
		/// <value>
		/// <c>true</c> if the search includes subfolders; otherwise, <c>false</c>.
		/// </value>
		public bool SearchSubfolders { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the type of CSA is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if the type of CSA is included; otherwise, <c>false</c>.
		/// </value>
		public bool IsCSA { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the type of KIF is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if the type of KIF is included; otherwise, <c>false</c>.
		/// </value>
		public bool IsKIF { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the type of KI2 is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if the type of KI2 is included; otherwise, <c>false</c>.
		/// </value>
		public bool IsKI2 { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the type of BOD is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if the type of BOD is included; otherwise, <c>false</c>.
		/// </value>
		public bool IsBOD { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the type of PSN is included.
		/// </summary>
		/// <value>
		/// <c>true</c> if the type of PSN is included; otherwise, <c>false</c>.
		/// </value>
		public bool IsPSN { get; set; }

		/// <summary>
		/// Gets or sets the type of the saved.
		/// </summary>
		/// <value>
		/// The type of the saved.
		/// </value>
		public KifuType SavedType { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the existing kifu will not be overwritten.
		/// </summary>
		/// <value>
		/// <c>true</c> if the existing kifu will not be overwritten; otherwise, <c>false</c>.
		/// </value>
		public bool DontOverwrite { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProblemPref"/> class.
		/// </summary>
		public ProblemPref()
		{
			// Engine is never null after construction; it starts as a fresh default instance.
			this.Engine = new Engine();
			// Defaults to no time limit, with LimitTime left at zero alongside it.
			IsInfinite = true;
			LimitTime = 0;
			// Starts as an empty string rather than null, so the path can be read without a null
			// check.
			SearchPath = "";
			SearchSubfolders = false;
			// All five file-type flags start cleared, so no kifu format is included until one is
			// switched on.
			IsCSA = false;
			IsKIF = false;
			IsKI2 = false;
			IsBOD = false;
			IsPSN = false;
			// Exactly "Japanese" selects KIF and any other language value selects PSN. The
			// comparison is ordinal and case-sensitive.
			SavedType = (
				Properties.Resources.Language.Equals("Japanese") ? KifuType.KIF : KifuType.PSN
			);
			// False by default, so existing kifu may be overwritten.
			DontOverwrite = false;
		}
	}
}
