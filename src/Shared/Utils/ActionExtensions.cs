using System;

namespace Shared.Utils {

	public static class ActionExtensions {
		/// <summary>
		/// Invokes the action unless it is null.
		/// </summary>
		public static void TryInvoke(this Action action) {
			if(action != null) {
				action();
			}
		}
	}
}
