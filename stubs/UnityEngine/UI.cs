// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems): the members src/ calls.
namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = string.Empty;

		public float preferredHeight => 20 * (text.Split('\n').Length);
	}

	public class Image : Component
	{
		public Sprite sprite;
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Button : Component
	{
		public bool interactable;
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}
}
