/*
 * Gives a per-install identifier: a random GUID made on the first call, saved in PlayerPrefs and
 * returned unchanged on later calls.
 */
using System;
using UnityEngine;

class DeviceUtils
{
    public static string GetIFA()
    {
        string IFA = "IFA";
        if(PlayerPrefs.HasKey(IFA))
        {
            return PlayerPrefs.GetString(IFA);
        }

        var newIFA = Guid.NewGuid().ToString();
        PlayerPrefs.SetString(IFA, newIFA);
        PlayerPrefs.Save();
        return newIFA;
    }
}
