using UnityEngine;

// Component GameManager adds to itself (GameManager.SceneLoader); the game calls nothing on it yet.
public class AsyncSceneLoader : MonoBehaviour
{
}
