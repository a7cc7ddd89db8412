/*
 * Fetches a VAST XML response over WWW and follows each wrapper's VASTAdTagURI until it reaches a
 * document without one. From that document it picks a media file URL and collects the error,
 * impression, quartile and complete tracking URLs. Each Request*Track method sends one of those
 * lists as fire-and-forget WWW requests, run by a coroutine on a temporary GameObject that is
 * destroyed once the list has been sent. Start has to finish and find a video URL before tracking
 * is requested, because only then are the lists filled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Xml;

namespace BellaVan {

	internal class VastController {
		string _type;
		string _videoUrl;
		
		/// <summary>
		/// Filled by LoadVastAd from the matching VAST elements in document order, and only when a
		/// video URL was found; on a fresh instance they stay null until then.
		/// </summary>
		string[] _errorTrackingUrlList;
		string[] _impressionTrackingUrlList;
		string[] _firstQuartileTrackingUrlList;
		string[] _midpointTrackingUrlList;
		string[] _thirdQuartileTrackingUrlList;
		string[] _completeTrackingUrlList;

		/// <summary>
		/// LoadVastAd resets all of these to false, and nothing else in this class sets them, so
		/// the caller records which events it has already sent.
		/// </summary>
		bool _isAlreadyTrackImpression;
		bool _isAlreadyTrackFirstQuartile;
		bool _isAlreadyTrackMidpoint;
		bool _isAlreadyTrackThirdQuartile;
		bool _isAlreadyTrackComplete;
		bool _isRunningVast;

		public string type {
			get {
				return this._type;
			}
			set {
				this._type = value;
			} 
		}
		
		public string videoUrl {
			get {
				return this._videoUrl;
			}
			set {
				this._videoUrl = value;
			} 
		}

		public string[] errorTrackingUrlList {
			get {
				return this._errorTrackingUrlList;
			}
			set {
				this._errorTrackingUrlList = value;
			} 
		}

		public string[] impressionTrackingUrlList {
			get {
				return this._impressionTrackingUrlList;
			}
			set {
				this._impressionTrackingUrlList = value;
			} 
		}

		public string[] firstQuartileTrackingUrlList {
			get {
				return this._firstQuartileTrackingUrlList;
			}
			set {
				this._firstQuartileTrackingUrlList = value;
			} 
		}

		public string[] midpointTrackingUrlList {
			get {
				return this._midpointTrackingUrlList;
			}
			set {
				this._midpointTrackingUrlList = value;
			} 
		}

		public string[] thirdQuartileTrackingUrlList {
			get {
				return this._thirdQuartileTrackingUrlList;
			}
			set {
				this._thirdQuartileTrackingUrlList = value;
			} 
		}

		public string[] completeTrackingUrlList {
			get {
				return this._completeTrackingUrlList;
			}
			set {
				this._completeTrackingUrlList = value;
			} 
		}

		public bool isAlreadyTrackImpression {
			get {
				return this._isAlreadyTrackImpression;
			}
			set {
				this._isAlreadyTrackImpression = value;
			} 
		}

		public bool isAlreadyTrackFirstQuartile {
			get {
				return this._isAlreadyTrackFirstQuartile;
			}
			set {
				this._isAlreadyTrackFirstQuartile = value;
			} 
		}
		
		public bool isAlreadyTrackMidpoint {
			get {
				return this._isAlreadyTrackMidpoint;
			}
			set {
				this._isAlreadyTrackMidpoint = value;
			} 
		}

		public bool isAlreadyTrackThirdQuartile {
			get {
				return this._isAlreadyTrackThirdQuartile;
			}
			set {
				this._isAlreadyTrackThirdQuartile = value;
			} 
		}

		public bool isAlreadyTrackComplete {
			get {
				return this._isAlreadyTrackComplete;
			}
			set {
				this._isAlreadyTrackComplete = value;
			} 
		}

		public bool isRunningVast {
			get {
				return this._isRunningVast;
			}
			set {
				this._isRunningVast = value;
			} 
		}

		#region Public Methods
		/// <summary>
		/// A coroutine that the caller runs with StartCoroutine. onSuccess gets null in every
		/// outcome (failed request, unparsable XML or loaded ad), so it only marks the end of
		/// resolution; check videoUrl to tell whether an ad was found.
		/// </summary>
		public IEnumerator Start(string vastUrl, Action<string> onSuccess) {
			Logger.DebugLog("VRAd", "VastController->vastUrl: " + vastUrl);
			var request = new WWW(vastUrl);
			yield return request;
			
			if (request.error != null) {
				if (onSuccess != null) {
					onSuccess(null);
				}
				yield break;
			}
			
			string vastResponseStr = request.text;
			Logger.DebugLog("VRAd", "VastController->vastResponseStr: " + vastResponseStr);
			
			var xmlDoc = new XmlDocument();
			// With no resolver, the parser does not fetch external DTDs or entities that the
			// response refers to.
			xmlDoc.XmlResolver = null;
			// A body that is no XML document ends the resolution as a failed request does.
			try {
				xmlDoc.LoadXml(vastResponseStr);
			} catch (XmlException) {
				if (onSuccess != null) {
					onSuccess(null);
				}
				yield break;
			}
			
			string adResponseUri = null;
			// Each pass loads the wrapper's target into the same xmlDoc, so a chain of wrappers A
			// to B to C ends with C's inline content. The loop stops only when the loaded document
			// has no VASTAdTagURI.
			do
			{
				// Check for VASTAdTagURI - Wrapper case
				adResponseUri = GetVASTAdTagURIFromXMLDoc(xmlDoc);
				
				if (adResponseUri != null) {
					request = new WWW(adResponseUri);
					
					yield return request;
					
					if (request.error != null) {
						if (onSuccess != null) {
							onSuccess(null);
						}
						yield break;
					}
					
					string responseUriStr = request.text;
					try {
						xmlDoc.LoadXml(responseUriStr);
					} catch (XmlException) {
						if (onSuccess != null) {
							onSuccess(null);
						}
						yield break;
					}
				}
			} while (adResponseUri != null);
			
			// Extract the ads and save into VastController instance
			LoadVastAd(xmlDoc);
			
			if (onSuccess != null) {
				onSuccess(null);
			}
		}

		public void LoadVastAd(XmlDocument xmlDoc) 
		{
			// When no MediaFile exists, videoUrl becomes null and the lists and flags keep their
			// earlier values, so stale tracking URLs from a previous ad can remain.
			videoUrl = GetVideoUrlFromXMLDoc(xmlDoc);
			
			if (videoUrl == null) {
				Logger.DebugLog("VRAd", "Can't find video url from VAST");
			} else {
				Logger.DebugLog("VRAd", "videoUrl: " + videoUrl);
				errorTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Error");
				impressionTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Impression");
				firstQuartileTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='firstQuartile']");
				midpointTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='midpoint']");
				thirdQuartileTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='thirdQuartile']");
				completeTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='complete']");

				isAlreadyTrackImpression = false;
				isAlreadyTrackFirstQuartile = false;
				isAlreadyTrackMidpoint = false;
				isAlreadyTrackThirdQuartile = false;
				isAlreadyTrackComplete = false;
				isRunningVast = false;
			}
		}


		public void RequestErrorTrack() 
		{
			RequestTrackFromUrlList ( errorTrackingUrlList );
		}

		public void RequestImpressionTrack () 
		{
			RequestTrackFromUrlList ( impressionTrackingUrlList );
		}
		
		public void RequestFirstQuartileTrack () 
		{
			RequestTrackFromUrlList ( firstQuartileTrackingUrlList );
		}

		public void RequestMidpointTrack () 
		{
			RequestTrackFromUrlList ( midpointTrackingUrlList );
		}

		public void RequestThirdQuartileTrack () 
		{
			RequestTrackFromUrlList ( thirdQuartileTrackingUrlList );
		}

		public void RequestCompleteTrack () 
		{
			RequestTrackFromUrlList ( completeTrackingUrlList );
		}
		#endregion
		
		#region Helpers
		private void RequestTrackFromUrlList(string[] urlList) 
		{
			// StartCoroutine needs a MonoBehaviour, and this class is not one, so a new GameObject
			// hosts the coroutine; the completion callback destroys that object.
			EmptyScript emptyObj = new GameObject().AddComponent<EmptyScript>();
			emptyObj.StartCoroutine(RequestTrackFromUrlListCoroutine(urlList,(string str) => {
				GameObject.Destroy(emptyObj.gameObject);
			}));
		}
		
		private IEnumerator RequestTrackFromUrlListCoroutine(string[] urlList, Action<string> onSuccess) 
		{
			// Waits one frame before sending, so the host GameObject is fully set up before the
			// requests start.
			yield return null;

			Logger.DebugLog("VRAd", "urlList.Length: "+urlList.Length);
			
			int requestTrackCounter = 1;
			
			foreach (string url in urlList) {
				try 
				{
					Logger.DebugLog("VRAd", requestTrackCounter + ".) " + "requestTrackfromUrlList: " + url );
					
					// The request is started but never yielded on, so responses and HTTP errors
					// are ignored. The counter only advances when the constructor returns without
					// throwing.
					new WWW(url);
					
					requestTrackCounter++;
				} catch (System.Net.WebException wex) 
				{
					Logger.DebugLog("VRAd", wex.Message);
				}

			}
			
			if (onSuccess != null) {
				onSuccess(null);
			}
		}
		
		/// <summary>
		/// Returns the InnerText of every matching node in document order, or an empty array when
		/// nothing matches; for example, two Impression elements give a two-element array.
		/// </summary>
		private static string[] GetTrackingUrlListFromXPathXMLDoc(XmlDocument xmlDoc, string xpath) {
			XmlNodeList trackingNodeList = xmlDoc.SelectNodes(xpath);
			string[] trackingUrlArr = new string[trackingNodeList.Count];

			int index = 0;
			foreach (XmlNode tagNode in trackingNodeList) {
				trackingUrlArr[index] = tagNode.InnerText;
				index++;
			}
			
			return trackingUrlArr;
		}
		
		private static string GetVideoUrlFromXMLDoc(XmlDocument xmlDoc) 
		{
			XmlNodeList xmlMediaFileNodeList = xmlDoc.SelectNodes("//MediaFile");
			
			// get max screen width or height (for landscape and portrait modes)
			
			int screenResolution = 0;
			// Uses the longer side so portrait and landscape compare alike; a 1080x1920 screen
			// gives 1920.
			if (Screen.width > Screen.height) {
				screenResolution = Screen.width;
			} else {
				screenResolution = Screen.height;
			}
			
			
			
			string videoUrl = null;
			int selectedVideoWidth = 0;
			
			foreach (XmlNode mediaFileNode in xmlMediaFileNodeList) 
			{
				// A MediaFile without a width attribute, or with a non-numeric one, throws here
				// and ends the whole selection.
				int mediaVideoWidth = int.Parse(mediaFileNode.Attributes["width"].Value);
				
				
				// Picks the widest file that is still narrower than the screen, whatever the order;
				// with a 1920 screen and widths 2560, 640 and 1280, 1280 wins. The first file is
				// kept only while none fits.
				if ( (mediaVideoWidth > selectedVideoWidth || selectedVideoWidth >= screenResolution) && mediaVideoWidth < screenResolution) {
					videoUrl = mediaFileNode.InnerText;
					
					selectedVideoWidth = mediaVideoWidth;
				}
				else if(selectedVideoWidth == 0 )
				{
					videoUrl = mediaFileNode.InnerText;
					
					selectedVideoWidth = mediaVideoWidth;
				}
			}
			
			return videoUrl;
		}
		
		private static string GetVASTAdTagURIFromXMLDoc(XmlDocument xmlDoc) 
		{
			// Only the first VASTAdTagURI in the document counts, and its text is used as the next
			// URL as it stands.
			XmlNode vastAdTagURI = xmlDoc.SelectSingleNode("//VASTAdTagURI");
			if (vastAdTagURI != null) {
				return vastAdTagURI.InnerText;
			} else {
				return null;
			}
		}
		#endregion
	}
}
