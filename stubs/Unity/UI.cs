// A plain stand-in for Unity's UI components, not Unity: only what the game and the example call.

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public Image image => GetComponent<Image>();
    }
}

namespace UnityEngine.SceneManagement
{
    // Just enough for the game's using.
    public static class SceneManager
    {
    }
}

namespace UnityStandardAssets.Vehicles.Car
{
    // A plain stand-in for Standard Assets' CarController: its top speed only, no physics.
    public class CarController : UnityEngine.MonoBehaviour
    {
        public float MaxSpeed;
    }
}
