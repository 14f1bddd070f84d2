// The project's scene singleton: the live component of the scene, else one made and kept across scene loads.
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T INSTANCE;

    public static T Instance
    {
        get
        {
            //a destroyed instance equals null, so look it up again
            if (INSTANCE == null)
            {
                INSTANCE = FindObjectOfType<T>();
                if (INSTANCE == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    INSTANCE = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
            }

            return INSTANCE;
        }
    }
}
