/*
 * Singleton of scene-wide references that other scripts fetch through GetInstance. Its static
 * helpers use reflection to read or write a field by name on an object's MonoBehaviours. They also
 * switch the input manager's receiver: CameraInputPrevent stores the current receiver before
 * blocking input, CameraInputReset puts that stored value back, and CameraInputSetDefault ignores
 * it.
 */
using UnityEngine;
using System.Reflection;

/// <summary>
/// This class holds variables that are usually accessed by
/// many other objects in the game and by making them global
/// they can be referenced easily.
/// </summary>
public class GlobalObjects : EL_Singleton<GlobalObjects>
{   
    public GameObject			RulesTarget;
    public GameObject			RouteManagerTarget;
    public GameObject			GameInputManagerTarget;
    public GameObject 			GenericTweenPlayer;
    public GameObject			CameraTarget;
    public PlayerFinances		PlayerFinances;
    public GameObject			BuildingSetups;
	public Camera				UICamera;
	public GameObject			DeleteHandler;	
    public SaveHandler			SaveHandler;

    public int TotalPopulationCount = 0;
    public int TotalBusiness = 0;
    public int TotalProduction = 0;
    public int TotalCityCount = 0;

    public static InputRecievers PreviousInputReceiver;

    protected override void Initialize()
    {

    }

    private void Start()
    {
    }
    
    /// <summary>
    /// Writes the value into every component on the object whose type has a field of that name,
    /// public or not, static or instance. Components without the field are skipped, and a value of
    /// the wrong type makes SetValue throw. Tutorial code uses this to set inputReciever directly
    /// instead of sending the SetInputReceiver message.
    /// </summary>
    public static void SetObjectFieldValue(GameObject gameObject, string fieldName, object value)
    {
        MonoBehaviour[] components = gameObject.GetComponents<MonoBehaviour>();

        foreach (MonoBehaviour comp in components)
        {
            FieldInfo field = comp.GetType().GetField(fieldName,
                                                      BindingFlags.Instance
                                                      | BindingFlags.Static
                                                      | BindingFlags.Public
                                                      | BindingFlags.NonPublic);

            if (field != null)
                field.SetValue(comp, value);
        }
    }

    /// <summary>
    /// Returns the value of the first matching field cast to T, or default(T) when nothing matches;
    /// for value types the cast is an unboxing, so reading an int field as float throws.
    /// </summary>
    public static T GetObjectFieldValue<T>(GameObject gameObject, string componentName, string fieldName)
    {
        MonoBehaviour[] components = gameObject.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour comp in components)
        {
            if (comp.name.Equals(componentName))
            {
                FieldInfo field = comp.GetType().GetField(fieldName,
                                                          BindingFlags.Instance
                                                          | BindingFlags.Static
                                                          | BindingFlags.Public
                                                          | BindingFlags.NonPublic);

                if (field != null)
                {
                    return (T)field.GetValue(comp);
                }
            }
        }
        return default(T);
    }

    public static void CameraInputPrevent()
    {
        // Call this before CameraInputReset; until then PreviousInputReceiver holds the enum's
        // default value.
        PreviousInputReceiver = GameInputManager2.sInstance.inputReciever;
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
    }

    public static void CameraInputSetDefault()
    {
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.defaultState);
    }

    public static void CameraInputReset()
    {
        GameInputManager2.sInstance.SetInputReceiver(PreviousInputReceiver);
    }
}
