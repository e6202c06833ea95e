/*
 * On each change, removes every character except ASCII letters, digits, hyphen, comma, period and
 * whitespace, e.g. "a_b!" becomes "ab".
 */
using UnityEngine;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class InputMemo : MonoBehaviour {

	private InputField inputField1 = null;

	// 正規表現用
	private Regex notIntReg1 = new Regex( @"[^0-9a-zA-Z\-\,\.\s]" );

	// Use this for initialization
	void Start () {
		inputField1 = GetComponent<InputField>();
		inputField1.onValueChanged.AddListener( t => OnValueChange() );
	}

	public void OnValueChange()
	{
		inputField1.text = notIntReg1.Replace( inputField1.text, "" );
	}
}
