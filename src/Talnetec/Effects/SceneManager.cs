/*
 * Manager specialized to Scene3d, with no members of its own.
 */
using Talnetec.Glue;

namespace Talnetec.Effects {
	public class SceneManager : Manager<Scene3d> {
	}
}
