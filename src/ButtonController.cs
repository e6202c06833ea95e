/*
 * Sets up a square UI button that can act as a toggle and reports clicks by storing its id in
 * MainCs.ClickedTag. init must run first, because it caches backColorRect, which SetCheck resizes
 * to show or hide a yellow backing behind the icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonController: MonoBehaviour
{

    private string buttonId = "";//ボタンの種別
    private bool checkedOn;
    private bool toggle;
    private RectTransform imageRect;
    private RectTransform backColorRect;

    //contructor
    public void init(string buttonId,Sprite sprite, Vector3 position, Transform parent,bool toggle)
    {

        this.buttonId = buttonId;
        this.transform.Translate(position);
        // SetParent with false keeps the local transform values, so the translated position ends
        // up relative to parent.
        this.transform.SetParent(parent, false);
        this.toggle = toggle;
        this.checkedOn = false;
        this.GetComponent<Button>().onClick.AddListener(OnClick);

        var buttonRect = this.GetComponent(typeof(RectTransform)) as RectTransform;
        buttonRect.sizeDelta = new Vector2(64, 64);

        var backColor = this.transform.Find("ImageBackColor").gameObject;

        backColor.GetComponent<Image>().color = new Color(1, 1, 0, 1);
        this.backColorRect = backColor.GetComponent(typeof(RectTransform)) as RectTransform;

        SetCheck(false);

        //ImageのSprite属性にseleceで選択している画像を挿入する
        var buttonSprite = backColor.transform.Find("ButtonSprite").gameObject;
        buttonSprite.GetComponent<Image>().sprite = sprite;
        this.imageRect = buttonSprite.GetComponent(typeof(RectTransform)) as RectTransform;

    }


    public void SetCheck(bool arg)
    {

        this.checkedOn = arg;
        // 74 is larger than the 64-pixel button, which leaves a yellow rim visible when checked; 0
        // hides it.
        var size = this.checkedOn ? 74 : 0;
        this.backColorRect.sizeDelta = new Vector2(size, size);

    }


    public void OnClick()
    {
        var clicked = false;
        // Clicks are ignored while the button's own Image is disabled.
        if (this.GetComponent<Image>().enabled)
        {
            clicked = true;
            if (this.toggle)
            {

                SetCheck(!this.checkedOn);
            }

        }
        if (clicked)
        {
            MainCs.ClickedTag = this.buttonId;
        }
    }
}
