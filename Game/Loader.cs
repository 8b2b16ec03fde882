using UnityEngine;
using UnityEngine.CrashLog;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour {
    public static Loader instance;

	public bool linearSpaceGamma = false;

	[Tooltip("Squad rotation speed factor curve. 1.0 = forward 0.0 = left/right -1.0 = backward")]
    public AnimationCurve squadRotationCurve;
	
	public AnimationCurve characterHighlightCurve;

    public float maxSpeed = 5f;

    public float dragSpeedMultiplier = 4f;

    public float characterRotationSpeed = 5;    // How fast characters turn when changing directions

    public Color characterHighlightColorDamage = Color.red;
    public Color characterHighlightColorHeal = Color.green;

	[Tooltip("How long it takes for energy to accumulate from 0.0 to 1.0 in seconds")]
    public float energyAccumulationTime = 15f;	// seconds it takes for energy to accumulate from 0.0 to 1.0

    internal void Awake() {
        if(instance != null) {
            DestroyImmediate(gameObject);
            return;
        }

        if (characterHighlightCurve == null) {
            characterHighlightCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        }

        if (squadRotationCurve == null) {
            squadRotationCurve = AnimationCurve.Linear(-1.0f, 1.0f, 1.0f, 1.0f);
        }

        instance = this;

#if !UNITY_EDITOR
		CrashReporting.Init("YOUR_CRASH_REPORTING_PROJECT_ID","","");
#endif
		if( linearSpaceGamma ) {
			Shader.EnableKeyword( "LINEAR_ON" );
		} else {
			Shader.DisableKeyword( "LINEAR_ON" );
		}

        #region performance
        Application.targetFrameRate = 60;
        if (Camera.main) {
            Camera.main.eventMask = 0; // hides the camera event system from raycast testing, which is unused outside of menus
        }
        UICamera uiCamera = FindObjectOfType<UICamera>();
        if (uiCamera) {
            uiCamera.cachedCamera.eventMask = 0;
        }
        #endregion
    }

    void Start() {
        SceneManager.LoadScene("Lobby");
    }

    internal void OnDestroy() {
        if(instance == this) {
            instance = null;
        }
    }
}
