/*
 * SetData_id stores a list button's ids and memo and shows the date and memo in TextDate and
 * TextMemo under the root object; the date is not kept. OnClick copies the values into static
 * MainCs fields, where each click overwrites the last.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemButtonClick : MonoBehaviour {

	string data_id = "";
	string user_id = "";
	string memo = "";

	string buttonId = "";
	
	public void SetData_id( string user_id,string data_id, string date, string memo, string buttonId )
	{
		this.user_id = user_id;
		this.data_id = data_id;
		this.memo = memo;

		GameObject root = transform.root.gameObject;
		Text date_txt = ComCs.GetFindCompornent( root.transform, "TextDate", "Text") as Text;
		Text memo_txt = ComCs.GetFindCompornent( root.transform, "TextMemo", "Text") as Text;
		
		date_txt.text = date;
		memo_txt.text = memo;

		this.buttonId = buttonId;
		GetComponent<Button>().onClick.AddListener( OnClick );
	}


	// 押すと、ボタンＩＤを埋め込む
	// 削除ボタンか、ダウンロードボタンかで動作を変更
	public void OnClick()
	{
		MainCs.ClickedTag		= buttonId;	// ボタン固有のIDを格納しタグとする
		MainCs.downLoadUserId	= user_id;	// 第1要素
		MainCs.downLoadDataId	= data_id;	// 第2要素
		MainCs.downLoadMemo		= memo;		// 第3要素
	}
}
