/*
 * Fills a scrolling list with one row per saved drawing and grows the content height by a fixed
 * row height for each row added.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListViewController : MonoBehaviour
{
    public RectTransform itemRect;
    public GameObject itemPrefab;
	const float itemHight = 84.0f;

    public void ClearItem()
    {
        if (0 < itemRect.transform.childCount)
        {
            foreach (Transform child in itemRect.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
        // Destroy is deferred, so the children are also detached at once to make childCount read 0
        // for the next AddItem.
        itemRect.transform.DetachChildren();
    }

	public void AddItem(string date, string memo, string user_id, string data_id, string buttonId)
    {
		// The height counts the new row. For example, with 2 rows present it becomes 3 × 84 = 252.
		float height = itemRect.transform.childCount * itemHight + itemHight;
		itemRect.sizeDelta = new Vector2( itemRect.sizeDelta.x,height);

		GameObject item = Instantiate( itemPrefab );
		GameObject buttonDrawing = ComCs.GetRectTransform(item.transform, "BackGround").gameObject; 
	    GameObject buttonDownLoad = ComCs.GetRectTransform(buttonDrawing.transform, "ButtonDownLoad").gameObject;
        // The label shows data_id padded to six characters, in brackets, followed by the date.
        buttonDownLoad.GetComponent<ItemButtonClick>().SetData_id(user_id, data_id,"[ " + data_id.PadLeft(6, ' ') + " ]  " + date, memo,  buttonId);

        item.transform.SetParent(this.itemRect,false) ;
    }
}
