/*
 * Runs the first scene. Once GameEnvironment.Load calls back, OnEnvironmentLoaded stores the
 * language, font flags, Android SDK level, signature and advertising-id results and the quality
 * level in GameConstants. It then starts loading RootScreen additively, holds back its activation
 * and plays the jingle. Each frame, Update polls the shared async operation. Once progress reaches
 * 0.85 and more than two seconds have passed since StartTime, it lets the scene activate, fades
 * the jingle and logo, and schedules DestroyScene seven seconds later. StartedLoad keeps that
 * hand-off to a single run.
 */
using UnityEngine;
public class PreloaderScreen : MonoBehaviour {
	public AudioSource Jingle;
	public GameObject AudioListener;
	public GameObject Logo;
	public GameObject LogoImage;
	public GameObject LogoTextImage;

	/// <summary>
	/// Stays null until OnEnvironmentLoaded runs, which is why Update checks it before reading
	/// progress.
	/// </summary>
	public static AsyncOperation async;

	/// <summary>
	/// Time.time when the load began; Update measures the minimum two-second display from it.
	/// </summary>
	protected float StartTime;
	/// <summary>
	/// Set once the scene is released, so Update's hand-off runs only once.
	/// </summary>
	protected bool StartedLoad = false;

	/// <summary>
	/// Null until IsKindle is first read, then holds the cached answer.
	/// </summary>
	private bool? m_isKindle;

	void Start() {
		// All setup waits for OnEnvironmentLoaded, passed here as the completion callback.
		GameEnvironment.Load(new Callback(OnEnvironmentLoaded));
	}

	public void OnEnvironmentLoaded() {
		GameConstants.CurrentLanguage = Language.DeriveCurrentLanguage();

		//Do similar for current language before loading the next scene
		//If Japanese, mark FONTS to be loaded
		if (GameConstants.CurrentLanguage == LanguageCode.JA) {
			GameConstants.HasLoadedFonts = false;
			GameConstants.RequiresFonts = true;
		} else {
			// Every other language counts as having fonts already loaded; RequiresFonts is true in
			// both branches.
			GameConstants.HasLoadedFonts = true;
			GameConstants.RequiresFonts = true;
		}

		// -1 here means the JNI lookup threw.
		GameConstants.ANDROID_SDK_LEVEL = GetSDKLevel();
		GameLog.warn("Got SDK Level " + GameConstants.ANDROID_SDK_LEVEL);

		// Check that we that we're on the playstore before sniffing anything android
		if (GameEnvironment.BUILD_VARIANT != "Amazon") {
			// Android content signature check
			contentCheck();
			// Android Advertising ID acquisition
			getAndroidAdvertisingId();
		}

		// Only a reported size from 1 to 774 MB qualifies, and 0 is excluded so an unreported size
		// cannot mark the device low-memory; otherwise IS_LOW_MEM_DEVICE keeps its prior value. On
		// iPhone, a 640x1136 screen has a height over 960 and is not low-memory, while 640x960 is.
		if (SystemInfo.systemMemorySize < 775 && SystemInfo.systemMemorySize > 0) {
			//Is this a tablet?
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				//On any device greater than 720p, force it to tablet mode
				if (Screen.height > 960 || Screen.width > 960) {
                    GameConstants.IS_LOW_MEM_DEVICE = false;
				} else {
                    GameConstants.IS_LOW_MEM_DEVICE = true;
				}
			} else {
                GameConstants.IS_LOW_MEM_DEVICE = true;
			}
		}

		if (GameConstants.IS_LOW_MEM_DEVICE) {
			GameConstants.DEFAULT_QUALITY_LEVEL = "Fastest"; //Currently, low mem devices get Fastest
		} else {
			GameConstants.DEFAULT_QUALITY_LEVEL = "Good";
		}
            
		//After detecting the pre-set quality levels,
		//We allow for the players saved HDOVERIDE value to change the QualityLevel
		string HDOVERIDE = PlayerPrefs.GetString("HDOVERIDE");
		// Only a saved value of Fastest takes effect; any other string is ignored, so the override
		// can lower quality but never raise it.
		if(!string.IsNullOrEmpty(HDOVERIDE)){
			if(HDOVERIDE == "Fastest"){
				GameConstants.DEFAULT_QUALITY_LEVEL = HDOVERIDE;
			}
		}
        
		// Falls back to index 0 when no quality name matches; if names repeat, the last match
		// wins.
		int qualityLevel = 0;
		for (int i = 0; i < QualitySettings.names.Length; i++) {
			if (QualitySettings.names[i] == GameConstants.DEFAULT_QUALITY_LEVEL) {
				qualityLevel = i;
			}
		}
		GameConstants.CURRENT_QUALITY_LEVEL = GameConstants.DEFAULT_QUALITY_LEVEL;
		QualitySettings.SetQualityLevel(qualityLevel);

		//Asynchronously load the next scene
		async = Application.LoadLevelAdditiveAsync("RootScreen");
		// With activation held, Unity's async progress stops at 0.9, which is why Update waits for
		// 0.85 rather than 1.
		async.allowSceneActivation = false;

		//Store the time we started the preloadScreen
		StartTime = Time.time;

		//Only play the jingle when the music and sound are enabled
		if (PlayerPreferences.MusicLevel > 0 && PlayerPreferences.SoundLevel > 0) {
			Jingle.Play();
		}
	}

	/// <summary>
	/// Reads android.os.Build.VERSION.SDK_INT through raw JNI calls; any exception is logged and
	/// yields -1.
	/// </summary>
	private static int GetSDKLevel() {
		try {
			System.IntPtr versionClass = AndroidJNI.FindClass("android.os.Build$VERSION");
			System.IntPtr sdkIntField = AndroidJNI.GetStaticFieldID(versionClass, "SDK_INT", "I");
			return AndroidJNI.GetStaticIntField(versionClass, sdkIntField);
		}
		catch (System.Exception ex) {
			GameLog.warn("Caught an exception getting android sdk version " + ex.Message);
			return -1;
		}
	}

	/// <summary>
	/// Builds an X.509 certificate from each signature of the running package, Base64-encodes its
	/// public key and compares the result with GameConstants.APSKLAL; a match on any signature
	/// counts as valid. With no match, or if any Java call throws, COMBO_BREAK is set to true, and
	/// nothing here ever resets it.
	/// </summary>
	private void contentCheck() {
		// default to invalid
		bool sigValid = false;
		try {
			var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			var pm = activity.Call<AndroidJavaObject>("getPackageManager");
			var pkgName = activity.Call<string>("getPackageName");
			// PackageManager.GET_SIGNATURES
			int signature = 64;
			var packageInfo = pm.Call<AndroidJavaObject>("getPackageInfo", pkgName, signature);
			foreach (var packageSignature in packageInfo.Get<AndroidJavaObject[]>("signatures")) {
				var signatureBytes = packageSignature.Call<byte[]>("toByteArray");
				var byteArrayInputStream = new AndroidJavaObject("java.io.ByteArrayInputStream", new object[] { signatureBytes });
				var certificateFactory = new AndroidJavaClass("java.security.cert.CertificateFactory");
				var x509 = certificateFactory.CallStatic<AndroidJavaObject>("getInstance", "X509");
				var certificate = x509.Call<AndroidJavaObject>("generateCertificate", byteArrayInputStream);
				var publicKey = certificate.Call<AndroidJavaObject>("getPublicKey");
				var encodedBytes = publicKey.Call<byte[]>("getEncoded");
				var encodedString = System.Convert.ToBase64String(encodedBytes);
				if (encodedString == GameConstants.APSKLAL) {
					sigValid = true;
				}
			}
		} catch (System.Exception ex) {
			GameLog.warn("Caught an exception checking signature" + ex.Message);
		}

		if (!sigValid) {
			GameConstants.COMBO_BREAK = true;
		}
	}
		
	/// <summary>
	/// Starts from SystemInfo.deviceUniqueIdentifier and replaces it with the advertising id when
	/// the lookup succeeds. On an exception the device identifier is kept, so
	/// ANDROID_ADVERTISING_ID is assigned on every path.
	/// </summary>
	public static void getAndroidAdvertisingId() {
		string androidId = SystemInfo.deviceUniqueIdentifier;
		try {
			var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			var appContext = activity.Call<AndroidJavaObject>("getApplicationContext");
			var javaAdSdk = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
			var adInfo = javaAdSdk.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", appContext);
			var adId = adInfo.Call<string>("getId");
			androidId = adId;
		} 
		catch (System.Exception ex) {
			GameLog.warn("Caught an exception getting android advertising id " + ex.Message);
		}

		GameConstants.ANDROID_ADVERTISING_ID = androidId;
	}

	/// <summary>
	/// Compares the device model with a fixed list of model strings, computing the result once and
	/// caching it in m_isKindle.
	/// </summary>
	private bool IsKindle {
		get {  
			if (!m_isKindle.HasValue) {
				m_isKindle = SystemInfo.deviceModel == "Amazon KFAPWA" ||
					SystemInfo.deviceModel == "Amazon KFAPWI" ||
					SystemInfo.deviceModel == "Amazon KFTHWA" ||
					SystemInfo.deviceModel == "Amazon KFTHWI" ||
					SystemInfo.deviceModel == "Amazon KFSOWI";
			}
			return m_isKindle.Value;
		}
	}
	
	/// <summary>
	/// Runs every frame. On the matched models, the reported landscape side maps to the opposite
	/// screen orientation; other orientations leave the screen unchanged.
	/// </summary>
	void CheckOrientation() {
		if(IsKindle) {
			if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft) {
				Screen.orientation = ScreenOrientation.LandscapeRight;
			} else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			}
		}
	}

	void Update() {
		CheckOrientation();
		if (!StartedLoad) {
			if (async != null) {
				// With progress at 0.9 and StartTime at 1.0, activation happens on the first frame
				// where Time.time exceeds 3.0.
				if (async.progress >= 0.85f) {
					float Timer = Time.time;
					if (Timer - StartTime > 2) {
						StartedLoad = true;
						async.allowSceneActivation = true;
						// The jingle fades over 6.2 s and the logo over 5 s, so both end before
						// the 7 s timeout destroys LogoImage.
						AudioFader.FadeAudio(Jingle, 0.0f, 6.2f, false);
						if (LogoImage != null) {
							AlphaFlasher.FadeOut(LogoImage, 5f, false, false);
						}
						this.SetTimeout(7f, DestroyScene);
					}
				}
			}
		}
	}

    public void DestroyScene(){
        if (LogoImage != null)
            Destroy(LogoImage);
    }
}
