using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class ObserverCenter : MonoBehaviour
{
    public static ObserverCenter instance = null;

    private static float SANITY_CHECK_WAIT_TIME = 10;
    private double lastSanityCheck = 0;


    Dictionary<string, Dictionary<GameObject, string>> observers
        = new Dictionary<string, Dictionary<GameObject, string>>();
    List<Notification> notifications = new List<Notification>();

    object lockObj = new object();

    public static ObserverCenter GetInstance()
    {
        if (instance == null)
        {
            var newObject = new GameObject();  
            newObject.name = "ObserverCenter";
            instance = newObject.AddComponent<ObserverCenter>();
            newObject.transform.position = Vector3.zero;
            DontDestroyOnLoad(newObject);
        }

        return instance;
    }

    void LateUpdate()
    {
        if (Monitor.TryEnter(lockObj))
        {
            try
            {
                int delivered = notifications.Count;
                foreach (Notification a in notifications.GetRange(0, delivered))
                {
                    if (a.Receiver != null)
                    {
                        a.Receiver.SendMessage(a.MethodName, a.Data, SendMessageOptions.DontRequireReceiver);
                    }


                }
                notifications.RemoveRange(0, delivered);
            }
            finally
            {
                Monitor.Exit(lockObj);
            }
        }
    }

    public void PostMessage(string key, object data)
    {

        Monitor.Enter(lockObj);
        try
        {
            if (observers.ContainsKey(key))
            {
                var go = observers[key].Keys.GetEnumerator();

                while (go.MoveNext())
                {
                    if (go.Current != null)
                    {
                        try
                        {
                            string methodName = observers[key][go.Current];

                            Notification a = new Notification();
                            a.MethodName = methodName;
                            a.Data = data;
                            a.Receiver = go.Current;
                            notifications.Add(a);
                        }
                        catch (System.Exception ex)
                        {
                            Debug.Log(key + " is inactive. Ex:" + ex);

                        }

                    }
                    else
                    {
                        Debug.Log(key + " has a null object");
                    }
                }
            }
        }
        finally
        {
            Monitor.Exit(lockObj);
        }
        
    }

    public void AddObserver(string key, string methodName, GameObject obj)
    {
        if (observers.ContainsKey(key))
        {
            observers[key][obj] = methodName;
        }
        else
        {
            observers[key] = new Dictionary<GameObject,string>();
            observers[key][obj] = methodName;
        }
        

        if (obj.GetComponent<ObserverRemover>() == null)
        {
            obj.AddComponent<ObserverRemover>();
        }
    }

    public void RemoveObserver(GameObject obj)
    {
        var key = observers.Keys.GetEnumerator();
        while (key.MoveNext())
        {
            observers[key.Current].Remove(obj);
        }
    }
}

class Notification
{
    string methodName;
    object data;
    GameObject receiver;

    public string MethodName { get { return methodName; } set { methodName = value; } }
    public object Data { get { return data; } set { data = value; } }
    public GameObject Receiver { get { return receiver; } set { receiver = value; } }
}
