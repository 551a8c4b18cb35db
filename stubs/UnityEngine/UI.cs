// Stand-in for the Unity engine: UnityEngine.UI components (values kept, nothing drawn).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public class Graphic : UIBehaviour {
	public virtual Color color { get; set; } = new Color(1, 1, 1);
}

public class Image : Graphic {
	public Sprite sprite { get; set; }
}

public class Selectable : UIBehaviour {
	public bool interactable { get; set; } = true;
}

public class Button : Selectable {
	[Serializable]
	public class ButtonClickedEvent : UnityEvent { }
	public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
}

public class Slider : Selectable {
	/// <summary>
	/// The value is not clamped, unlike Unity's Slider, which keeps it between minValue and
	/// maxValue (0 and 1 by default).
	/// </summary>
	public float value { get; set; }
}
