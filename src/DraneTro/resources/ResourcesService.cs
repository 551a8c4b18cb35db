/*
 * Loads a sprite by path from the Resources folders through Resources.Load.
 */
using UnityEngine;

namespace DraneTro.resources {

	public class ResourcesService {
		public Sprite LoadSprite(string path) {
			return Resources.Load<Sprite>(path);
		}
	}
}
