/*
 * On each enable, picks a random index into spriteNames, shows that sprite and keeps the Android
 * URL at the same index for clicks. A missing icon, an empty list or mismatched list sizes hide
 * the object instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpenURL : MonoBehaviour {

	public List<string> androidURLs;
	public List<string> iOSURLs;
	public List<string> spriteNames;

	public UISprite icon;

	private int banner;

	private string url;

	void OnEnable () {
		NewBanner();
	}

	void OnClick () {
		Application.OpenURL(url);
	}

	void NewBanner () {
		if (icon == null || androidURLs.Count == 0 || spriteNames.Count != androidURLs.Count) {
			NGUITools.SetActive(this.gameObject, false);
			return;
		}
		banner = Random.Range(0, spriteNames.Count);
		icon.spriteName = spriteNames [banner];
		url = androidURLs[banner];
	}
}
