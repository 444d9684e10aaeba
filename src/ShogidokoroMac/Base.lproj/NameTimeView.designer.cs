using Foundation;

namespace ShogidokoroMac.Base.lproj
{
	partial class NameTimeView
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
