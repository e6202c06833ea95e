/*
 * On each change, removes every character except ASCII letters, digits, hyphen, comma, period and
 * whitespace, e.g. "a_b!" becomes "ab".
 */
using UnityEngine;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class InputMemo : MonoBehaviour {

	private InputField inputField = null;

	// 正規表現用
	private Regex disallowedChars = new Regex( @"[^0-9a-zA-Z\-\,\.\s]" );

	// Use this for initialization
	void Start () {
		inputField = GetComponent<InputField>();
		inputField.onValueChanged.AddListener( t => OnValueChange() );
	}

	public void OnValueChange()
	{
		inputField.text = disallowedChars.Replace( inputField.text, "" );
	}
}
