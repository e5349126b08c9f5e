/*
 * Counts down TimeOut seconds from scene start and reveals a seconds:hundredths readout once fewer
 * than ShowTimerBefore seconds remain. At zero it disables itself and messages another object,
 * with both notifications given as "ObjectName.MethodName" strings.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountDown : MonoBehaviour {

    public float TimeOut = 60.0f;
    public float ShowTimerBefore = 15.0f;
    
    public string CountdowStartedMethod = "GameController.OnStartCountdown";
    public string GameStopMethod = "GameController.OnGameEnd";

    private float _endTime;
    private Text _countdownText;

    protected void Start() {
        _endTime = Time.time + TimeOut;
        _countdownText = GetComponent<Text>();
        _countdownText.enabled = false;
    }

    protected void Update() {
        float remaining = _endTime - Time.time;
        System.TimeSpan ts = System.TimeSpan.FromSeconds(remaining);

        // The Text's enabled flag also marks that the start notification has fired, so it fires
        // once.
        if(remaining < ShowTimerBefore && !_countdownText.enabled) {
            _countdownText.enabled = true;
            audio.Play();

            CallScriptMethod(CountdowStartedMethod);
        }

        if(remaining >= 0.0f) {
            // With 12.345 seconds remaining, Seconds is 12 and 345 / 10 = 34, shown as "12:34".
            _countdownText.text = string.Format("{0:D2}:{1:D2}",
                ts.Seconds, ts.Milliseconds / 10);
        } else {
            // Disabling the component stops Update, so the stop message is sent once.
            enabled = false;
            CallScriptMethod(GameStopMethod);
        }
    }

    void CallScriptMethod(string methodName) {
        // The part before the dot is passed to GameObject.Find, and the part after it is the
        // message sent to the found object.
        string[] reference = methodName.Split('.');

        GameObject target = GameObject.Find(reference[0]);
        if(target != null) {
            target.SendMessage(reference[1]);
        } else {
            Debug.LogError(string.Format("Can't find {0} method!", methodName));
        }
    }
}
