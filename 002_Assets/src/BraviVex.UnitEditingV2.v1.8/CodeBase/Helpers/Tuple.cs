/*
 * Generic tuples of two to eight public fields that can be changed after construction; the panel
 * above relies on this when it rewrites counts in place. XML serialization writes each item as an
 * attribute named Item1 to ItemN and uses the parameterless constructors. The four- and five-item
 * types implement ISerializable under the same names. The four-, five- and six-item types convert
 * implicitly from shorter tuples and fill the added trailing items with defaults.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

public class Tuple<T1, T2>
{
	[XmlAttribute("Item1")]
	public T1 item1;

	[XmlAttribute("Item2")]
	public T2 item2;

	public Tuple(T1 item1, T2 item2)
	{
		this.item1 = item1;
		this.item2 = item2;
	}

	/// <summary>
	/// Leaves both items at their defaults; XmlSerializer needs this constructor to create
	/// instances.
	/// </summary>
	public Tuple()
	{
	}
}

public class Tuple<T1, T2, T3>
{
	[XmlAttribute("Item1")]
	public T1 item1;

	[XmlAttribute("Item2")]
	public T2 item2;

	[XmlAttribute("Item3")]
	public T3 item3;

	public Tuple(T1 item1, T2 item2, T3 item3)
	{
		this.item1 = item1;
		this.item2 = item2;
		this.item3 = item3;
	}

	public Tuple()
	{
	}

	/// <summary>
	/// Calls ToString on each item directly, so a null reference-type item throws
	/// NullReferenceException; (1, 2, "a") gives "[Tuple: item1(1), item2(2), item3(a)]".
	/// </summary>
	public override string ToString()
	{
		return $"[Tuple: item1({item1.ToString()}), item2({item2.ToString()}), item3({item3.ToString()})]";
	}
}

[Serializable]
public class Tuple<T1, T2, T3, T4> : ISerializable
{
	[XmlAttribute("Item1")]
	public T1 item1;

	[XmlAttribute("Item2")]
	public T2 item2;

	[XmlAttribute("Item3")]
	public T3 item3;

	[XmlAttribute("Item4")]
	public T4 item4;

	public Tuple(T1 item1, T2 item2, T3 item3, T4 item4)
	{
		this.item1 = item1;
		this.item2 = item2;
		this.item3 = item3;
		this.item4 = item4;
	}

	public Tuple()
	{
	}

	/// <summary>
	/// Copies the three items into a new object and sets item4 to default(T4), such as 0 for int or
	/// null for a class; a null input throws because its fields are read.
	/// </summary>
	public static implicit operator Tuple<T1, T2, T3, T4>(Tuple<T1, T2, T3> input)
	{
		return new Tuple<T1, T2, T3, T4>(input.item1, input.item2, input.item3, default(T4));
	}

	/// <summary>
	/// Deserialization constructor: reads the values GetObjectData stored under Item1 to Item4 and
	/// casts each one; the names must stay the same in both methods.
	/// </summary>
	protected Tuple(SerializationInfo info, StreamingContext context)
	{
		item1 = (T1)info.GetValue("Item1", typeof(T1));
		item2 = (T2)info.GetValue("Item2", typeof(T2));
		item3 = (T3)info.GetValue("Item3", typeof(T3));
		item4 = (T4)info.GetValue("Item4", typeof(T4));
	}

	/// <summary>
	/// Stores each item under the same name its XML attribute uses.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("Item1", item1);
		info.AddValue("Item2", item2);
		info.AddValue("Item3", item3);
		info.AddValue("Item4", item4);
	}
}

[Serializable]
public class Tuple<T1, T2, T3, T4, T5> : ISerializable
{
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

	public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
	{
		this.item1 = item1;
		this.item2 = item2;
		this.item3 = item3;
		this.item4 = item4;
		this.item5 = item5;
	}

	public Tuple()
	{
	}

	/// <summary>
	/// Same widening as the four-item type, adding default(T5) as item5.
	/// </summary>
	public static implicit operator Tuple<T1, T2, T3, T4, T5>(Tuple<T1, T2, T3, T4> input)
	{
		return new Tuple<T1, T2, T3, T4, T5>(input.item1, input.item2, input.item3, input.item4, default(T5));
	}

	/// <summary>
	/// Reads the five values GetObjectData wrote, under matching names.
	/// </summary>
	protected Tuple(SerializationInfo info, StreamingContext context)
	{
		item1 = (T1)info.GetValue("Item1", typeof(T1));
		item2 = (T2)info.GetValue("Item2", typeof(T2));
		item3 = (T3)info.GetValue("Item3", typeof(T3));
		item4 = (T4)info.GetValue("Item4", typeof(T4));
		item5 = (T5)info.GetValue("Item5", typeof(T5));
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("Item1", item1);
		info.AddValue("Item2", item2);
		info.AddValue("Item3", item3);
		info.AddValue("Item4", item4);
		info.AddValue("Item5", item5);
	}
}

/// <summary>
/// Marked [Serializable] and has the same constructor and GetObjectData pair, but does not
/// implement ISerializable, so a formatter serializes its fields directly and never calls them.
/// </summary>
[Serializable]
public class Tuple<T1, T2, T3, T4, T5, T6>
{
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

	public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6)
	{
		this.item1 = item1;
		this.item2 = item2;
		this.item3 = item3;
		this.item4 = item4;
		this.item5 = item5;
		this.item6 = item6;
	}

	public Tuple()
	{
	}

	/// <summary>
	/// Three conversions widen three-, four- and five-item tuples, filling missing trailing items
	/// with defaults: an int tuple (1, 2, 3) becomes (1, 2, 3, 0, 0, 0).
	/// </summary>
	public static implicit operator Tuple<T1, T2, T3, T4, T5, T6>(Tuple<T1, T2, T3> input)
	{
		return new Tuple<T1, T2, T3, T4, T5, T6>(input.item1, input.item2, input.item3, default(T4), default(T5), default(T6));
	}

	public static implicit operator Tuple<T1, T2, T3, T4, T5, T6>(Tuple<T1, T2, T3, T4> input)
	{
		return new Tuple<T1, T2, T3, T4, T5, T6>(input.item1, input.item2, input.item3, input.item4, default(T5), default(T6));
	}

	public static implicit operator Tuple<T1, T2, T3, T4, T5, T6>(Tuple<T1, T2, T3, T4, T5> input)
	{
		return new Tuple<T1, T2, T3, T4, T5, T6>(input.item1, input.item2, input.item3, input.item4, input.item5, default(T6));
	}

	protected Tuple(SerializationInfo info, StreamingContext context)
	{
		item1 = (T1)info.GetValue("Item1", typeof(T1));
		item2 = (T2)info.GetValue("Item2", typeof(T2));
		item3 = (T3)info.GetValue("Item3", typeof(T3));
		item4 = (T4)info.GetValue("Item4", typeof(T4));
		item5 = (T5)info.GetValue("Item5", typeof(T5));
		item6 = (T6)info.GetValue("Item6", typeof(T6));
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("Item1", item1);
		info.AddValue("Item2", item2);
		info.AddValue("Item3", item3);
		info.AddValue("Item4", item4);
		info.AddValue("Item5", item5);
		info.AddValue("Item6", item6);
	}
}

/// <summary>
/// The seven- and eight-item forms have only fields and the two constructors: no widening, ToString
/// or custom serialization.
/// </summary>
public class Tuple<T1, T2, T3, T4, T5, T6, T7>
{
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

	public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7)
	{
		this.item1 = item1;
		this.item2 = item2;
		this.item3 = item3;
		this.item4 = item4;
		this.item5 = item5;
		this.item6 = item6;
		this.item7 = item7;
	}

	public Tuple()
	{
	}
}

public class Tuple<T1, T2, T3, T4, T5, T6, T7, T8>
{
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

	public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8)
	{
		this.item1 = item1;
		this.item2 = item2;
		this.item3 = item3;
		this.item4 = item4;
		this.item5 = item5;
		this.item6 = item6;
		this.item7 = item7;
		this.item8 = item8;
	}

	public Tuple()
	{
	}
}
