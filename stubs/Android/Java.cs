// Stands in for Android's Java.Lang, Java.IO and Java.Util bindings (Mono.Android).
namespace Java.Lang
{
	public class Object
	{
		internal object Value;
		public Object() { }
		public static implicit operator Object(int v) => new Object { Value = v };
		public static implicit operator Object(string v) => v == null ? null : new Object { Value = v };
		public static explicit operator int(Object o) => System.Convert.ToInt32(o.Value);
		/// <summary>
		/// Bare type name here; Java's toString adds @ and a hash code.
		/// </summary>
		public override string ToString() => Value != null ? Value.ToString() : GetType().Name;
	}

	public interface ICharSequence { }
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public string Path { get; }
	}
}

namespace Java.Util { internal class ImportedOnly { } }
