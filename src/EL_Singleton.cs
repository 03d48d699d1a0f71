using UnityEngine;

public abstract class EL_Singleton<T> : MonoBehaviour where T:EL_Singleton<T>
{
    protected EL_Singleton()
    {

    }
		
	protected abstract void Initialize();

    private static T sInstance;    // My only instance, through T I get access to any methods of the superclass I wish


    static EL_Singleton() //static constructor, always ran first
    {

    }

    public static T GetInstance()
    {
        return sInstance;
    }

    void Awake()
    {
        // A later duplicate destroys its whole GameObject before Initialize runs, so only the
        // first instance survives scene loads.
        if (sInstance != null && sInstance != (T)this)
        {
            Destroy(gameObject);
            return;
        }

		Initialize ();
		DontDestroyOnLoad (gameObject);
        sInstance = (T)this;
    }
}
