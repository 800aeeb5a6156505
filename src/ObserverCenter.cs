/*
 * A message hub that defers delivery. AddObserver maps a key to GameObjects and the method name
 * each wants called, and attaches an ObserverRemover so destroyed objects are unregistered.
 * PostMessage turns each registered observer into a queued Notification under a lock, and
 * LateUpdate later delivers the queue with SendMessage. Results therefore arrive in the frame's
 * LateUpdate, not during the PostMessage call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class ObserverCenter : MonoBehaviour
{
    public static ObserverCenter instance = null;

    private static float SANITY_CHECK_WAIT_TIME = 10;
    private double lastSanityCheck = 0;


    /// <summary>
    /// Per key, each GameObject holds one method name; adding the same object again under a key
    /// replaces its method.
    /// </summary>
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
        // TryEnter skips delivery for the frame if the lock is held, leaving the queue for a later
        // LateUpdate.
        if (Monitor.TryEnter(lockObj))
        {
            try
            {
                // The count is taken before sending, so a notification posted by a receiver during
                // delivery (the lock is reentrant) stays queued for the next frame instead of
                // being removed unsent.
                int delivered = notifications.Count;
                foreach (Notification notification in notifications.GetRange(0, delivered))
                {
                    // Unity's null check also skips receivers destroyed since the message was
                    // posted.
                    if (notification.Receiver != null)
                    {
                        // DontRequireReceiver means an object with no matching method is silently
                        // passed over.
                        notification.Receiver.SendMessage(notification.MethodName, notification.Data, SendMessageOptions.DontRequireReceiver);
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

    /// <summary>
    /// Only queues; an unregistered key posts nothing and is not an error.
    /// </summary>
    public void PostMessage(string key, object data)
    {

        Monitor.Enter(lockObj);
        try
        {
            if (observers.ContainsKey(key))
            {
                var receivers = observers[key].Keys.GetEnumerator();

                while (receivers.MoveNext())
                {
                    if (receivers.Current != null)
                    {
                        try
                        {
                            string methodName = observers[key][receivers.Current];

                            Notification notification = new Notification();
                            notification.MethodName = methodName;
                            notification.Data = data;
                            notification.Receiver = receivers.Current;
                            notifications.Add(notification);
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
        

        // The remover is added once per object, whatever the number of keys it observes.
        if (obj.GetComponent<ObserverRemover>() == null)
        {
            obj.AddComponent<ObserverRemover>();
        }
    }

    public void RemoveObserver(GameObject obj)
    {
        var keys = observers.Keys.GetEnumerator();
        while (keys.MoveNext())
        {
            observers[keys.Current].Remove(obj);
        }
    }
}

/// <summary>
/// A plain holder for one queued delivery: target object, method name and payload.
/// </summary>
class Notification
{
    string methodName;
    object data;
    GameObject receiver;

    public string MethodName { get { return methodName; } set { methodName = value; } }
    public object Data { get { return data; } set { data = value; } }
    public GameObject Receiver { get { return receiver; } set { receiver = value; } }
}
