using System;

// The help text shown for a key binding of InputControls (next to its KeyInfo).
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
public sealed class KeyInformationAttribute : Attribute
{
	readonly string information;

	public string Information
	{
		get { return information; }
	}

	public KeyInformationAttribute(string information)
	{
		this.information = information;
	}
}
