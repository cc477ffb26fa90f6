/*
 * Forces a text field to integer input, clamps it into min to max when editing ends, and exposes
 * the parsed value, which is 0 when the text does not parse.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class InputFieldIntLimiter : MonoBehaviour
{
	public int min;

	public int max;

	private InputField inputField;

	private bool init;

	public InputField InputField
	{
		get
		{
			if (inputField == null)
			{
				Awake();
			}
			return inputField;
		}
	}

	public int Value
	{
		get
		{
			int result = 0;
			int.TryParse(inputField.text, out result);
			return result;
		}
	}

	private void Awake()
	{
		// The init flag lets the InputField getter run Awake early without a second listener being
		// added when the engine later calls Awake.
		if (!init)
		{
			init = true;
			inputField = base.gameObject.GetComponent<InputField>();
			inputField.contentType = InputField.ContentType.IntegerNumber;
			inputField.onEndEdit.AddListener(delegate
			{
				int result = int.MinValue;
				if (int.TryParse(inputField.text, out result) && (result < min || result > max))
				{
					result = Mathp.Clamp(result, min, max);
					inputField.text = result.ToString();
				}
			});
		}
	}
}
