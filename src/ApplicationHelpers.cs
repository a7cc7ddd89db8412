/*
 * Returns the app's bundle identifier by reflection, preferring Application.identifier over
 * bundleIdentifier, or an empty string when neither property exists.
 */
using UnityEngine;

internal class ApplicationHelpers {

	public static string GetBundleID(){
		if(typeof(Application).GetProperty("identifier") != null){
			return typeof(Application).GetProperty("identifier").GetValue(null, null) as string;
		} else if (typeof(Application).GetProperty("bundleIdentifier") != null){
			return typeof(Application).GetProperty("bundleIdentifier").GetValue(null, null) as string;
		} else {
			return "";
		}
	}

}
