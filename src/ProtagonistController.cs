/*
 * Runs the characters as a random, one-at-a-time sequence of at most MaxEvents events. Each waits
 * a random delay, is activated with an OnActivate message, and holds the queue until
 * OnCharacterFinished arrives. While one is active, GetCaptureQuality forwards to it; otherwise it
 * reports NONE with quality 0.
 */
using UnityEngine;
using System.Collections.Generic;

using ExtensionMethods;

public class ProtagonistController : MonoBehaviour {

    public GameObject[] Protagonists;
    public int MaxEvents = 3;

    private List<GameObject> _events;
    private int _eventIndex;
    private float _eventTime;

    private bool _waitForCompletion;

    void Start () {
        _events = new List<GameObject>(Protagonists.Length);
        MaxEvents = Mathf.Min(Protagonists.Length, MaxEvents);

        Reset();
    }

    void Update () {
        if(_waitForCompletion) {
            return;
        }

        if(Time.time > _eventTime) {
            
            GameObject go = _events[_eventIndex];            
            go.SetActive(true);

            go.SendMessage("OnActivate", 
                        SendMessageOptions.DontRequireReceiver);

            _waitForCompletion = true;
        }
    }

    public SceneController.Motive GetCaptureQuality(Vector3 focus,
                            float maxDist, out float quality) {
        // Past the last event the index equals MaxEvents, so this falls through to NONE.
        if(_waitForCompletion && _eventIndex < MaxEvents) {
            IProtagonist protagonist =
                _events[_eventIndex].GetComponent<MonoBehaviour>() as IProtagonist;
            if(protagonist != null) {
                return protagonist.CaptureQuality(focus, maxDist, out quality);
            }
        }

        quality = 0.0f;
        return SceneController.Motive.NONE;
    }

    void OnCharacterFinished() {
        _eventTime = Time.time + Random.Range(1.0f, 3.0f);
        ++_eventIndex;

        // After the last event the flag stays set, keeping Update idle.
        if(_eventIndex < MaxEvents) {
            _waitForCompletion = false;
        }
    }

    void Reset() {
        _events.Clear();

        foreach(GameObject obj in Protagonists) {
            Debug.Log(obj.name);
            _events.Add(obj);
            obj.SetActive(false);
        }

        _events.Shuffle();
        
        _eventIndex = 0;
        _eventTime = Time.time + Random.Range(2.0f, 3.0f);
        _waitForCompletion = false;
    }
}
