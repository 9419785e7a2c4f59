// Stand-in for Rewired's InputManager: the component on the scene's input object that keeps that object across
// scene loads (Rewired's "Don't Destroy On Load" option); the first instance wins.
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        private static InputManager _instance;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
