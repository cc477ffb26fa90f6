// A game version major.minor.patch.build; written as "0.33.14.0" and read back from such text.
public struct VersionNum
{
	public readonly int major;
	public readonly int minor;
	public readonly int patch;
	public readonly int build;

	public VersionNum(int major, int minor, int patch, int build = 0)
	{
		this.major = major;
		this.minor = minor;
		this.patch = patch;
		this.build = build;
	}

	// Missing parts count as 0 and only the digits of each part are read ("Alpha 0.33.10" is 0.33.10.0)
	public VersionNum(string version)
	{
		int[] parts = new int[4];
		string[] split = string.IsNullOrEmpty(version) ? new string[0] : version.Split('.');
		for (int i = 0; i < split.Length && i < 4; i++)
		{
			foreach (char c in split[i])
			{
				if (c >= '0' && c <= '9')
				{
					parts[i] = parts[i] * 10 + (c - '0');
				}
			}
		}
		this = new VersionNum(parts[0], parts[1], parts[2], parts[3]);
	}

	private static int Compare(VersionNum a, VersionNum b)
	{
		if (a.major != b.major) return a.major.CompareTo(b.major);
		if (a.minor != b.minor) return a.minor.CompareTo(b.minor);
		if (a.patch != b.patch) return a.patch.CompareTo(b.patch);
		return a.build.CompareTo(b.build);
	}

	public static bool operator <(VersionNum a, VersionNum b) => Compare(a, b) < 0;
	public static bool operator >(VersionNum a, VersionNum b) => Compare(a, b) > 0;

	public override string ToString() => major + "." + minor + "." + patch + "." + build;
}
