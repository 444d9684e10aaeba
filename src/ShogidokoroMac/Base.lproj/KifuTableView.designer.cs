using Foundation;

namespace ShogidokoroMac.Base.lproj
{
	partial class KifuTableView
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
