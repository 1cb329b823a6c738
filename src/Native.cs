using System;
using UnityEngine;

public static class Native
{
    public enum LaunchMode
    {
        DEFAULT = 0,//通常の起動
        RESUME  = 1,
    }

    public enum BackButtonActionType {
        DEFAULT,
        HANDLE,
    }

    private static string m_imageUrl; // DON NOT REFERENCE dierctly. USE ''getImageBaseUrl()''

    private static bool isNativeTimeReceived;

    public static void ShowIndicator()
    {
        if ( !Property.release )
        {
            return;
        }
    }

    public static void HideIndicator()
    {
        if ( !Property.release )
        {
            return;
        }
    }

    public static void RequestPurchase( int index ) 
    {
        if ( !Property.release )
        {
            return;
        }
        
#if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".InAppBillingHelper" );
        androidObj.CallStatic( "requestMarket" , index );
#endif
    }

    public static void TrackPageView( string page )
    {
        if ( !Property.release ) { return ; }

        if ( !Property.analytics ) { return; }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AnalyticsHelper" );
        androidObj.CallStatic( "trackPageView" , page );
        #endif
    }
    
    public static void SNSTrackPageView( string page )
    {
        if ( !Property.release )
        {
            return;
        }

        if ( !Property.analytics ) { return; }
        
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AnalyticsHelper" );
        androidObj.CallStatic( "snsTrackPageView" , page );
        #endif
    }

    public static void goReview()
    {
        if ( !Property.release )
        {
            return;
        }
        
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "goReview" );
        }
        #endif
    }

    public static void goDeveloperSite()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "goDeveloperSite" );
        }
        #endif        
    }

    public static bool checkInstallPackage( string package_name )
    {
        if ( !Property.release )
        {
            return false;
        }
        int flag = 0;
 
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            flag = androidObj.CallStatic<int>( "checkInstallPackage", package_name );
        }
        #endif

        return (flag == 1);
    }

    public static bool getScreenLockMode()
    {
        if ( !Property.release )
        {
            return true;
        }

        bool screenLockMode = true;

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            string str = androidObj.CallStatic<string>( "getScreenLockMode" );
            screenLockMode = str.Equals( "true" );
        }
        #endif

        return screenLockMode;
    }
    
    public static void setScreenLockMode( bool flag )
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "setScreenLockMode" , flag ? "true" : "false" );
        }
        #endif
    }

    public static bool IsAdsRemoved()
    {
        if ( !Property.release )
        {
            return true;
        }

        #if UNITY_ANDROID
        
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            int flag = androidObj.CallStatic<int>( "isAdsRemoved" );
            return ( flag == 1 );
        }
        #endif

        return false;
    }

    public static void SetShopMenuButton( bool flag )
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        androidObj.CallStatic( "setShopMode" , flag );
        #endif
    }

    public static bool IsDailyPresentEnable()
    {
        if ( !Property.release ) { return true; }
         
        #if UNITY_ANDROID
        AndroidJavaClass  androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        int flag = androidObj.CallStatic<int>( "isDailyPresentEnable" );
        return (flag == 1);
        #else
        return false;
        #endif
    }

    public static bool IsNativeTimeReceived()
    {
        return isNativeTimeReceived;
        
    }

    public static DateTime GetApplicationBootTime()
    {
        if ( !Property.release ) {
            isNativeTimeReceived = true;
            return DateTime.MinValue ; }
        
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        string nativeTime = androidObj.CallStatic<string>( "getApplicationBootTime" );
        isNativeTimeReceived = false;
        if ( nativeTime != null && !nativeTime.Equals( string.Empty ) )
        {
            try
            {
                DateTime date = DateTime.Parse( nativeTime );
                isNativeTimeReceived = true;
                return date;
            }
            catch ( Exception ex )
            {
                if ( !Property.release ) { Debug.Log( ex.Message ); }
                return DateTime.MinValue;
            }
        }
        return DateTime.MinValue;
        #else
        isNativeTimeReceived = true;
        return DateTime.Now;
        #endif
    }

    public static void applicationQuit()
    {       
        if ( !Property.release )
        {
            return;
        }
              
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        androidObj.CallStatic( "quit" );
        #endif
    }

    public static void agecheck()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        androidObj.CallStatic( "agecheck" );
        #endif
    }

    public static bool GetApplicationBootFlag()
    {
        return true;
       
    }

    public static void postFacebook( string link_url, string name, string description, string picture_url )
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "postFacebookWall", link_url, name, description, picture_url );
        }
        #endif
    }

    public static string RequestInviteCreate()
    {
        if ( !Property.release )
        {
            return null;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        return androidObj.CallStatic<string>( "RequestInviteCreate" );
        #else
        return null;
        #endif
    }

    public static void ShowInviteInput()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "StartInviteInput" );
        #endif
    }

    public static void RequestInviteCheck()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "CheckInviteOwnerStatus" );
        #endif
    }

    public static void ShowRankingInputDialog()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "ShowRankingInputDialog" );
        #endif
    }

    public static void ShowRankingDialog()
    {
        if ( !Property.release )
        {
            return;
        }        

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "ShowRankingDialog" );
        #endif
    }

    public static void ShowMessage( string title, string message, string positiveButtonCaption )
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "ShowMessage", title, message, positiveButtonCaption );
        #endif
    }

    public static void getUserKey()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "getUniqueIdOnUnity" );
        #endif
    }

    public static void loadingStart()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
          AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
     androidObj.CallStatic( "LoadingStart" );
        #endif
    }

    public static void loadingStop()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "LoadingStop" );
        #endif
    }
    
    public static bool IsIPhone4or4s()
    {
        return false;
    }
    
    public static bool GetInterstitialRewardEnable()
    {
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            int flag = androidObj.CallStatic<int>("getInterstitialRewardEnable");
            return (flag == 1);
        }
        #endif
                
        return false;
    }

    public static void SetInterstitialRewardEnable( bool flag )
    {
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "setInterstitialRewardEnable" , flag ? 1 : 0 );
        }
        #endif
    }

    public static void ShowSerialNumberInput()
    {
        if ( !Property.release )
        {
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        androidObj.CallStatic( "ShowSerialNumberInputDialog" );
        #endif
    }
    
    public static bool IsAdsRemoveEnable()
    {
        if ( !Property.release )
        {
            return true;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            int flag = androidObj.CallStatic<int>("getAdsRemoveEnable");
            return (flag == 1);
        }
        #endif
                
        return false;
    }
    
    public static bool ProcessKillCommit()
    {
        if ( !Property.release ) { return true; }
        
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic("ProcessKillCommit");
        }
        #endif
        
        return true;
    }

    public static bool enableAds( bool flag )
    {
        if ( !Property.release )
        {
            return true;
        }
 
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "enableAds" , flag );
        }
        #endif

        return false;
    }

    public static bool IsConnectedNetwork()
    {
        if ( !Property.release )
        {
            return true;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        if ( androidObj != null )
        {
            return androidObj.CallStatic<bool>( "isConnected" );
        }
        #endif

        return false;
    }
    
    public static void OpenURL( string url )
    {
        if ( !Property.release )
        { 
            return;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".KumaApiHelper" );
        if ( androidObj != null )
        { 
            androidObj.CallStatic( "OpenURL", url );
        }
        #endif
    }
	
	public static bool isEnableGooglePlus()
	{
		if ( !Property.release ) { return false; }
		
		#if UNITY_ANDROID
		AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".GooglePlusHelper" );
		if ( androidObj != null )
		{
			return androidObj.CallStatic<bool>( "isEnableGooglePlus" );
		}
		#endif
		
		return true;
	}
	
	public static bool isConnectedGooglePlus()
	{
		if ( !Property.release ) { return false; }
		
		#if UNITY_ANDROID
		AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".GooglePlusHelper" );
		if ( androidObj != null )
		{
			return androidObj.CallStatic<bool>( "getConnectedGooglePlus" );
		}
		#endif
		
		return false;
	}
	
	public static string getGooglePlusName()
	{
		if ( !Property.release ) { return string.Empty; }
		
		#if UNITY_ANDROID
		AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".GooglePlusHelper" );
		if ( androidObj != null )
		{
			return androidObj.CallStatic<string>( "getUserName" );
		}
		#endif
		
		return string.Empty;
	}

	public static void signInGooglePlus()
	{
		if ( !Property.release ) { return; }
		
		#if UNITY_ANDROID
		AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".GooglePlusHelper" );
		if ( androidObj != null )
		{
			androidObj.CallStatic( "signin" );
		}
		#endif
	}
	
	public static void signOutGooglePlus()
	{
		if ( !Property.release ) { return; }
		
		#if UNITY_ANDROID
		AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".GooglePlusHelper" );
		if ( androidObj != null )
		{
			androidObj.CallStatic( "signout" );
		}
		#endif
	}
	
	public static void disconnectedGooglePlus()
	{
		if ( !Property.release ) { return; }

		#if UNITY_ANDROID
		AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".GooglePlusHelper" );
		if ( androidObj != null )
		{
			androidObj.CallStatic( "disconnected" );
		}
		#endif
	}
	
	public static void postGooglePlus( string description )
	{
		if ( !Property.release ) { return; }

		#if UNITY_ANDROID
		AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".GooglePlusHelper" );
		if ( androidObj != null )
		{
			androidObj.CallStatic( "share" , description );
		}
		#endif
	}

    public static void questFinished( string result = "" )
    {
        #if UNITY_ANDROID

        if ( !Property.release ) { return ; }

        AndroidJavaClass androidObj = new AndroidJavaClass(Property.BundleIdentifier + ".AppHelper");
        if ( androidObj != null )
        {
            androidObj.CallStatic("questFinished",result);
        }

        #endif
    }

    public static void battleFinished( string result = "" )
    {
        #if UNITY_ANDROID

        if ( !Property.release ) { return; }

        AndroidJavaClass androidObj = new AndroidJavaClass(Property.BundleIdentifier + ".AppHelper");
        if ( androidObj != null )
        {
            androidObj.CallStatic("battleFinished",result);
        }

        #endif
    }
    
    public static void miniGameFinished( bool result )
    {
        #if UNITY_ANDROID

        if ( !Property.release ) { return; }

        AndroidJavaClass androidObj = new AndroidJavaClass(Property.BundleIdentifier + ".AppHelper");
        if ( androidObj != null )
        {
            androidObj.CallStatic("miniGameFinished",result);
        }

        #endif
    }

    public static void sendJsonDataToServer( string jsonString ) {
        Debug.Log("Native.sendJsonDataToServer");
        Debug.Log("jsonString = " + jsonString);
        #if UNITY_ANDROID
       AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null ) {
            androidObj.CallStatic( "sendJsonDataToServer", jsonString );
        }
        #endif
    }

    public static void closeUnityViewComplete( string str , BackButtonActionType type ) {
        Time.timeScale = 0f;

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null ) {
            object[] args = new object[]{
                str != null && str.Length != 0 ? str : Application.loadedLevelName , (int)type
            };
            androidObj.CallStatic( "closeUnityViewComplete" , args );
        }
        #endif
    }

    public static void initComplete( LaunchMode mode ) { 
        
        if ( !Property.release ) { return; }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "onUnityInitComplete" , ImageCache.IMAGECACHE_PATH , (int)mode );
        }
        #endif
    }

    public static void openUnityViewComplete()
    {
        if ( !Property.release ) { return; }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "openUnityViewComplete" , Application.loadedLevelName  );
        }
        #endif
    }

    public static int playNativeSE( int id , int loopCount ) {
        
        if ( !Property.release ) { return 0; }

        #if UNITY_ANDROID
        AndroidJavaClass  androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            int result = androidObj.CallStatic<int>( "playSE" , id , loopCount);
            return result;
        }
        #endif

        return 0;
    }

    public static void playNativeBGM( string name , int seekTimeMsec , bool loop ) {
        if ( !Property.release ) { return; }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "playBGM" , name , seekTimeMsec , loop );
        }
        #endif
    }

    public static bool stopNativeSE( int handle )
    {
        if ( !Property.release ) 
        { return false; }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "stopSE" , handle );
            return true;
        }
        #endif

        return false;
    }

    public static void stopNativeBGM()
    {
        if ( !Property.release )
        {
            return ;
        }

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "stopBGM" );
        }
        #endif
    }

    private static string m_url = null;
    public static string getBaseUrl()
    {
       // *Don't comment out this code.
        if ( m_url != null ) return m_url;
        
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            m_url = androidObj.CallStatic<string>("getBaseUrl");
        }
        #endif

        return m_url;
    }

    public static void setBaseUrl( string url )
    {
        m_url = url;
    }

    public static string getImageBaseUrl()
    {
        // * Don't comment out this code.
        if ( m_imageUrl != null ) return m_imageUrl;

        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            m_imageUrl = androidObj.CallStatic<string>( "getImageBaseUrl" );
        }
        #endif

        return m_imageUrl;
    }

    public static void setImageBaseUrl( string url )
    {
        m_imageUrl = url;
    }

    public static void unityViewLongClicked()
    {
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            androidObj.CallStatic( "unityViewLongClicked" );
        }
        #endif
    }

    public static int getVersionCode()
    {
        #if UNITY_ANDROID
        AndroidJavaClass androidObj = new AndroidJavaClass( Property.BundleIdentifier + ".AppHelper" );
        if ( androidObj != null )
        {
            return androidObj.CallStatic<int>( "getVersionCode" );
        }
        #endif
        
        return 0;
    }
}
