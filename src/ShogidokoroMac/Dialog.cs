/*
 * Lists dialog results, file dialog purposes, info view placements and save panel kinds;
 * DialogResult values are cast to int as modal stop codes.
 */
namespace ShogidokoroMac
{
	public enum DialogResult
	{
		None,
		OK,
		Cancel,
		Other
	}

	public enum DialogType
	{
		OpenGame,
		SaveGame,
		OpenGameAnalysis,
		SaveGameAnalysis,
		SaveImage
	}

	public enum InfoViewLocation
	{
		Engine1Above,
		SenteAbove,
		GoteAbove
	}

	public enum SavePanelType
	{
		Game,
		Position,
		Analysis,
		Image
	}
}
