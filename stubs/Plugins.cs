// Stand-ins for the game's plug-ins, which cannot be had here: PhotonNetwork, the game server's
// client (it never reaches a network; offline mode counts as connected), ControlFreak2's cursor,
// and UnityAds, the ad service (it logs that an ad was shown).
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork {
    public static bool offlineMode;
    public static bool connected => offlineMode;
    public static void Disconnect() => offlineMode = false;
    public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);
}

public static class UnityAds {
    public static void ShowDefaultAd() => Debug.Log("UnityAds: ad shown");
}

namespace ControlFreak2 {
    public static class CFCursor {
        public static CursorLockMode lockState;
        public static bool visible;
    }
}
