/*
 * Keeps one integer value, a Slider and an InputField in step. InitSlider runs on the slider's
 * object and picks the MainCs call to make; InitInput runs on the field's object. 100 is both the
 * start value and the fallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldSliderCs : MonoBehaviour {

	/*
	 * 一つの要素のUIを見出しにも操作にも使いたいので操作パーツとしてのコンポーネンツメソッドを用意
	 */
	private MainCs mainCs	= null;
	private int value = 100;
	public int Value{ get{ return value; } }
	private InputField inputField = null;
	private Slider slider = null;
	public enum SLIDER_TYPE
	{
		RESIZE,
		SPRITE
	};
	private SLIDER_TYPE sliderType;

	// 画像編集時の幅高さ入力専用
	public void InitSlider( MainCs mainCs, InputField inputField, SLIDER_TYPE sliderType )
	{
		this.mainCs = mainCs;
		this.inputField = inputField;
		slider = GetComponent<Slider>();
		// 百分率の範囲（シーンで設定されていた値）
		slider.minValue = 1;
		slider.maxValue = 200;
		slider.wholeNumbers = true;
		slider.value = value;
		slider.onValueChanged.AddListener( v => OnSliderValueChange() );
		this.sliderType = sliderType;
	}

	// 見出し名称にくっついているので分けるために取得分
	public void InitInput( Slider slider )
	{
		this.slider = slider;
		inputField = GetComponent<InputField>();
		inputField.onValueChanged.AddListener( t => OnTextValueChange() );
		inputField.onEndEdit.AddListener( t => OnTextEndEdit() );
	}

	// Use this for initialization
	void Start () {
	
	}

	// スライダーが変化したとき
	public void OnSliderValueChange()
	{
		// The slider value is parsed from its text form. The field is rewritten only when its text
		// differs.
		value = int.Parse( slider.value.ToString() );

		// テキストボックスへ反映(渡されている)
		if( inputField.text != value.ToString() )
		{
			inputField.text = value.ToString();
		}

		// mainCs stays null when only InitInput ran, so that side syncs without calling MainCs.
		if( null != mainCs )
		{
			switch( sliderType )
			{
			case SLIDER_TYPE.RESIZE:
				mainCs.EditResizeSizeInput();
				break;
			case SLIDER_TYPE.SPRITE:
				mainCs.ResizeSpriteSize();
				break;
			}
		}
	}

	// テキストボックスが書き変わったら
	public void OnTextValueChange()
	{
		// 整数として読めれば (empty text, a lone minus sign and the like keep the value)
		int parsed;
		if( int.TryParse( inputField.text, out parsed ) )
		{
			value = parsed;
		}

		// 制限値を超えているならずらす
		if( slider.maxValue < value
			|| value < slider.minValue
		  )
		{
			// Empty text keeps the previous value; out-of-range values reset, e.g. with maxValue
			// 200, typing 250 gives 100.
			value = 100;
		}

		// スライダーに違う値なら反映
		if( value != slider.value )
		{
			slider.value = value;
		}
	}

	// テキストボックスから変更確定、ボタンを押した
	public void OnTextEndEdit()
	{
		// 空なら100へ
		if( "" == inputField.text )
		{
			inputField.text = "100";
			value = 100;
		}

		// 制限値を超えていれば100へ
		if( slider.maxValue < value
			|| value < slider.minValue
		  )
		{
			inputField.text = "100";
			value = 100;
		}

		// 制限値が変わっていなくても出力を自前で行う
		if( value != slider.value )
		{
			slider.value = value; 
		}
		// The field is always rewritten from the value, so "050" becomes "50".
		inputField.text = value.ToString(); 
	}
}
