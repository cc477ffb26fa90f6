/*
 * Forces a text field to decimal input and clamps the value into min to max when editing ends.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class InputFieldFloatLimiter : MonoBehaviour
{
	public float min;

	public float max;

	private InputField inputField;

	private void Awake()
	{
		inputField = base.gameObject.GetComponent<InputField>();
		inputField.contentType = InputField.ContentType.DecimalNumber;
		inputField.onEndEdit.AddListener(delegate
		{
			float result = float.MinValue;
			// Commas become dots before invariant parsing. With min 0 and max 10, "12,5" becomes
			// "10"; text that does not parse is left alone.
			if (float.TryParse(inputField.text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out result) && (result < min || result > max))
			{
				result = Mathp.Clamp(result, min, max);
				inputField.text = result.ToString().Replace(",", ".");
			}
		});
	}
}
