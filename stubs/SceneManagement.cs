// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement). The scene files are
// not here: the host builds a scene's objects when sceneLoaded is raised.
namespace UnityEngine.SceneManagement {

public struct Scene {
    public string name;
}

public static class SceneManager {
    static Scene active;
    public static event Action<Scene> sceneLoaded;
    public static Scene GetActiveScene() => active;

    /// Destroys the current scene's objects, then makes sceneName the active scene.
    public static void LoadScene(string sceneName) {
        foreach (var root in GameObject.scene.Where(g => g.transform.parent == null).ToList()) Object.Destroy(root);
        active = new Scene { name = sceneName };
        sceneLoaded?.Invoke(active);
    }
}
}
