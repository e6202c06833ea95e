/*
 * Slides a side panel between a shown and a hidden place on its own side of the screen; Init must
 * run first, since it sets the RectTransform and start position both moves use.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelCs : MonoBehaviour {
	Vector2 initPos = Vector2.zero;
	bool leftPanel;

	RectTransform rt;
	Vector3 startPos;

	void Start () {
	
	}
	
	void Update () {
	}

	public void Init(float WidthHalfSize){
		rt = GetComponent(typeof(RectTransform)) as RectTransform;
		startPos = rt.transform.localPosition;

		if (startPos.x < 0) {
			leftPanel = true;
			initPos.x = WidthHalfSize;
		} else {
			leftPanel = false;
			initPos.x = -WidthHalfSize;
		}

		rt.sizeDelta = new Vector2(rt.sizeDelta.x, Screen.height + 4);
		ShowPanel ();
	}

	public void ShowPanel(){
		rt.transform.localPosition = new Vector3 (startPos.x + initPos.x, 
			startPos.y + initPos.y,
			startPos.z);
	}

	public void HidePanel(){
		float x = 0;
		if (leftPanel) {
			// E.g. start x -400, half width 100, width 200: shown at -300, hidden at -500.
			x = startPos.x + initPos.x - rt.sizeDelta.x;
		} else {
			x = startPos.x + initPos.x + rt.sizeDelta.x;
		}
		rt.transform.localPosition = new Vector3 (x,
			startPos.y + initPos.y,
			startPos.z);
	}




}
