/*
 * Provides one shared warning popup, loaded from resources and created on first access, then
 * refitted to the loader camera on every access.
 */
using UnityEngine;
using JsonFx.Json;
using TelreVo;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class UIWarningDisplay : MonoBehaviour 
{
	static private UIWarningPopup mPopup = null;
	static public UIWarningPopup popup
	{
		get
		{
			// Unity's null check also treats a destroyed popup as null, so a new one is created
			// after the old one is destroyed.
			if (mPopup == null)
			{
				GameObject go = Resources.Load("UI/WarningPopup") as GameObject;
				go = GameObject.Instantiate(go) as GameObject;
				mPopup = go.GetComponent<UIWarningPopup>();
			}

			GameObject cameraGo = GameObject.Find("Loader/Camera");
			if (cameraGo != null)
			{
				Camera cam = cameraGo.camera;
				if (cam != null && cam.orthographic == true)
				{
					// Scale follows the camera's visible height measured against 1380 units,
					// reduced to 85%: an orthographic size of 690 gives 1 times 0.85.
					float resScale = cam.orthographicSize * 2.0f / 1380;
					float resScaleWithZoomRatio = resScale * 0.85f;
					mPopup.transform.localScale = new Vector3(resScaleWithZoomRatio, resScaleWithZoomRatio, resScaleWithZoomRatio);
					mPopup.transform.localPosition = new Vector3(0, 0, -2);

					mPopup.currentCamera = cam;
					string[] preferredLayerToCheck = {
						"Default",
						"LYRGUI",
						"LYRLOADING",
					};
					int preferredLayer = LayerMask.NameToLayer("Default");
					// Takes the first listed layer that the camera renders, falling back to
					// Default. Since Default is listed first, it wins whenever the camera draws
					// it.
					for (int i = 0; i < preferredLayerToCheck.Length; ++i)
					{
						int layer = LayerMask.NameToLayer(preferredLayerToCheck[i]);
						if ((1 << layer & cam.cullingMask) != 0)
						{
							preferredLayer = layer;
							break;
						}
					}

					// Only active children, plus the popup root, are moved to the chosen layer.
					Transform[] children = mPopup.transform.GetComponentsInChildren<Transform>();
					foreach (var child in children) 
						child.gameObject.layer = preferredLayer;
				}
			}
			return mPopup;
		}
	}
}
