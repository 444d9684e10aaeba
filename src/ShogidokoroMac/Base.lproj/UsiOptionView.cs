/*
 * Lists search report items such as Time, Depth, Nodes, Score and Pv.
 */
namespace ShogidokoroMac.Base.lproj {
	public enum InfoItem {
		Time,
		Depth,
		Nodes,
		Score,
		Bound,
		Pv,
		CurrMove,
		Nps,
		HashFull
	};
}
