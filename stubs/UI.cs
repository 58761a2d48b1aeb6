// Stand-in for the Unity engine's UI (UnityEngine.UI): an image's sprite and colour, a label's text.
namespace UnityEngine.UI {

public class Image : Component {
    public Sprite sprite;
    public Color color = new(1, 1, 1);
}

public class Text : Component {
    public string text = "";
}
}
