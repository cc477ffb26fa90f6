/*
 * Holds two number formats that differ only in their decimal separator: a dot or a comma.
 */
using System.Globalization;

public static class ParseSettings
{
	private static NumberFormatInfo dotDecimalNumberFormat = new NumberFormatInfo
	{
		NumberDecimalSeparator = "."
	};

	private static NumberFormatInfo commaDecimalNumberFormat = new NumberFormatInfo
	{
		NumberDecimalSeparator = ","
	};
}
