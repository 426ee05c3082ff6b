using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Finds the domain of the page hosting the player and requests pre-roll banner content for that
/// domain. GetDomainUrl reads _idnet.name, so it throws if called before Initialize has set _idnet.
/// </summary>
public class IdnetPreloaderAd : MonoBehaviour {
    private const string TRAFFICFLUX_URL = "http://rpc.trafficflux.com/json/pre_roll-1/";

    /// <summary>
    ///     Most recently returned referer domain for current Iframe context.
    /// </summary>
    public string RefererDomain { get; private set; }

    private Idnet _idnet;

    public void Initialize(Idnet idnet) {
        _idnet = idnet;
        GetDomainUrl();
    }

    /// <summary>
    ///     Get URL of main browser window.	 This is important because the Unity player's window
    ///     URL may not be accurate (it could be an embedded Iframe, and therefore the referrer lost).
    /// </summary>
    public void GetDomainUrl() {
        // The page script prefers the top window's URL. Reading it across origins throws, so it
        // falls back to document.referrer and then to the frame's own URL. The answer goes back
        // through SendMessage to the GameObject named by _idnet.name, so this component must sit
        // on that object to receive GetDomainResult. The helper is declared after its call, which
        // works because JavaScript hoists function declarations.
        Application.ExternalEval(@"
 			    function idnetGetWindowUrl()
			    {
				  var url; 
			    try { url = window.top.location.href; } catch(error) { url = document.referrer;} if (!url) {  url = window.location.href;  }				    
				return url;
			    }

			    SendUnityMessage('GetDomainResult', idnetGetWindowUrl());

          	    function SendUnityMessage(functionName, message)
                {
                    var unity = UnityObject2.instances[0].getUnity();
                    unity.SendMessage('" + _idnet.name + @"', functionName, message);
                }
            ");
    }

    /// <summary>
    ///     This function is called remotely by Unity javascript onto MonoBehaviors
    /// </summary>
    public void GetDomainResult(string response) {
        try {
            RefererDomain = response.Replace("http://", string.Empty).Replace("https://", string.Empty).Replace("file://", string.Empty);
            // Keeps the text before the first slash, giving "example.com". With no slash left,
            // IndexOf returns -1, Substring throws, the catch below logs it, and no banner request
            // is made.
            RefererDomain = RefererDomain.Substring(0, RefererDomain.IndexOf("/", StringComparison.Ordinal));

            CallTrafficFluxApi(RefererDomain, (Ad, TrafficFluxAPIException) => {
                if (TrafficFluxAPIException != null) {
                    Debug.LogError("TrafficFluxAPI failed.");
                    Debug.LogException(TrafficFluxAPIException);
                } else {
                    Debug.Log("TrafficFluxAPI Success.");
                }
            });
        } catch (Exception e) {
            Debug.Log(this + " exception, failed to Get DomainURL " + e);
            Debug.LogException(e);
        }
    }

    /// <summary>
    ///     Call traffic flux api to cache banners.
    /// </summary>
    /// <param name="referrerDomain"></param>
    /// <param name="callback">called with the current session object.</param>
    private void CallTrafficFluxApi(string referrerDomain, Action<BannersData, Exception> callback = null) {
        Debug.Log(this + "  CallTrafficFluxApi: " + referrerDomain);

        // Checks if tracker id is in local storage if not make a HTTP GET request for content
        WWW www;
        try {
            // The tracker id is stored per app id. Until one is stored, the tracker segment of the
            // URL stays empty, which leaves the triple slash.
            if (!PlayerPrefs.HasKey("tracker_id" + Idnet.AppId)) {
                var url = TRAFFICFLUX_URL + "//games/idnet-" + Idnet.AppId + "/" + referrerDomain + "/content.json";
                www = new WWW(url);
            } else {
                var url = TRAFFICFLUX_URL + PlayerPrefs.GetString("tracker_id" + Idnet.AppId) + "//games/idnet-" + Idnet.AppId + "/" + referrerDomain + "/content.json";
                www = new WWW(url);
            }

            _idnet.StartCoroutine(_idnet.CR_ProcessAsync(www, dataResult => {
                // Only the first response's tracker id is kept, and later responses never
                // overwrite it. An empty id is not stored, so the next call asks again without
                // one.
                if (!PlayerPrefs.HasKey("tracker_id" + Idnet.AppId)) {
                    var trackerId = Idnet.RemoveQuotes(dataResult["tracker_id"].ToString());
                    if (!string.IsNullOrEmpty(trackerId)) {
                        PlayerPrefs.SetString("tracker_id" + Idnet.AppId, trackerId);
                    }
                }

                // Parses the raw text again into the typed model, separately from dataResult.
                var trafficFluxResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<BannersData>(www.text);

                // Uses only the first banner of the first group. An empty list throws here.
                var bannerData = trafficFluxResponse.banners[0][0];
                var myExtraStrings = new extrastrings.extrastringsclass();
                myExtraStrings.extra_strings_webplayer(bannerData.banner, bannerData.url);

                return trafficFluxResponse;
            }, callback));
        } catch (Exception e) {
            // Without a callback the error is rethrown with its stack trace kept. With one, it
            // receives null data and the exception.
            if (callback != null) {
                callback(null, e);
            } else {
                throw;
            }
        }
    }

    /// <summary>
    /// Property names match the JSON keys one to one. banners is a list of groups, each a list of
    /// banners.
    /// </summary>
    public class BannersData {
        public string tracker_id { get; set; }
        public List<List<BannerData>> banners { get; set; }

        public class BannerData {
            public string banner { get; set; }
            public string url { get; set; }
        }
    }
}
