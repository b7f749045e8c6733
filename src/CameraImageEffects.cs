/*
 * Switches the camera's image effects on or off from the Settings flags, and sets bloom intensity
 * between values stored on day and night camera prefabs loaded from Resources. SetupEffects reads
 * the effect components from the same object on each call, so it can be rerun after settings
 * change; Awake runs it once, and again 0.1 s later on the main menu.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityStandardAssets.CinematicEffects;

public class CameraImageEffects : MonoBehaviour {
	public bool loadFromDefaultAtStartup;
	AmbientOcclusion ssao;
	Bloom bloom;
	ContrastEnhance contrastEnhance;
	CameraMotionBlur motionBlur;
	SunShafts sunShafts;
    GameObject nightCameraPrefab;
    GameObject dayCameraPrefab;

	void Awake () {
        nightCameraPrefab = Resources.Load<GameObject>("Prefabs/CameraSettings/NightCamera");
        dayCameraPrefab = Resources.Load<GameObject>("Prefabs/CameraSettings/Main Camera");
		SetupEffects();
		if(GameManager.IsMainMenu)Invoke("SetupEffects", 0.1f);
	}

	public void SetupEffects () {
		ssao = gameObject.GetComponent<AmbientOcclusion>();
		bloom = gameObject.GetComponent<Bloom>();
		contrastEnhance = gameObject.GetComponent<ContrastEnhance>();
		motionBlur = gameObject.GetComponent<CameraMotionBlur>();
		sunShafts = gameObject.GetComponent<SunShafts>();

		if(Settings.screenSpaceAmbientOcclusion) {if(ssao != null)ssao.enabled = true;}
		else {if(ssao != null)ssao.enabled = false;}

		if(Settings.bloom) {if(bloom != null)bloom.enabled = true;}
		else {if(bloom != null)bloom.enabled = false;}

		if(Settings.highQualityContrast) {if(contrastEnhance != null)contrastEnhance.enabled = true;}
		else {if(contrastEnhance != null)contrastEnhance.enabled = false;}

		// Motion blur is allowed only on an unparented camera; once the camera is a child of
		// something, such as a head bone, it is forced off whatever the setting.
		if(gameObject.transform.parent == null) {
			if(Settings.motionBlur) {if(motionBlur != null)motionBlur.enabled = true;}
			else {if(motionBlur != null)motionBlur.enabled = false;}
		}
		else {if(motionBlur != null)motionBlur.enabled = false;}

		if(Settings.sunShafts) {
			if(sunShafts != null) {
				sunShafts.enabled = true;
				// The sun is found by object name; if none is found, shafts stay enabled with
				// their previous sun transform.
				GameObject sun = GameObject.Find("Directional Light");
				if(sun != null) {
					sunShafts.sunTransform = sun.transform;
				}
			}
		}
		else {if(sunShafts != null)sunShafts.enabled = false;}

		if(loadFromDefaultAtStartup) {
			AdjustSettings(0f);
		}
	}

	/// <summary>
	/// night is the blend weight passed to Mathp.Lerp between the day prefab's and night prefab's
	/// bloom intensity; the startup path passes 0.
	/// </summary>
	public void AdjustSettings (float night) {
		bloom.bloomIntensity = Mathp.Lerp(dayCameraPrefab.GetComponent<Bloom>().bloomIntensity, nightCameraPrefab.GetComponent<Bloom>().bloomIntensity, night);
	}

	/// <summary>
	/// Copies every public field of source onto target by name through reflection, and does nothing
	/// if either is null or their types differ.
	/// </summary>
	void copyComponent (Component source, Component target) {
		if(source == null || target == null)
			return;
		if(source.GetType() != target.GetType())
			return;
		System.Reflection.FieldInfo[] sourceFields = source.GetType().GetFields();
		for(int i = 0; i < sourceFields.Length; i++) {
			System.Reflection.FieldInfo targetField = target.GetType().GetField(sourceFields[i].Name);
			if(targetField != null)
				targetField.SetValue(target, sourceFields[i].GetValue(source));
		}
	}

}
