/*
 * Holds nine values of independent types in public fields. XmlSerializer writes each field as an
 * XML attribute named Item1 through Item9. The fields are set together by the full constructor or
 * left at their defaults.
 */
using System.Xml.Serialization;
public class Tuple<T1, T2, T3, T4, T5, T6, T7, T8, T9> {
	[XmlAttribute("Item1")]
	public T1 item1;

	[XmlAttribute("Item2")]
	public T2 item2;

	[XmlAttribute("Item3")]
	public T3 item3;

	[XmlAttribute("Item4")]
	public T4 item4;

	[XmlAttribute("Item5")]
	public T5 item5;

	[XmlAttribute("Item6")]
	public T6 item6;

	[XmlAttribute("Item7")]
	public T7 item7;

	[XmlAttribute("Item8")]
	public T8 item8;

	[XmlAttribute("Item9")]
	public T9 item9;

	public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9) {
		this.item1 = item1;
		this.item2 = item2;
		this.item3 = item3;
		this.item4 = item4;
		this.item5 = item5;
		this.item6 = item6;
		this.item7 = item7;
		this.item8 = item8;
		this.item9 = item9;
	}

	/// <summary>
	/// Kept empty because XmlSerializer creates instances through a public parameterless
	/// constructor.
	/// </summary>
	public Tuple() {
	}
}
