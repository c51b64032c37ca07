/*
 * Holds one customer tab's tag, display name and lazily created fragment.
 */
namespace VirtualFidelityCard
{
	public class Tab
	{
		public string Name;
		public string Tag;
		public FragmentTab fragment;

		public Tab(string tag, string name, FragmentTab frag = null)
		{
			Tag = tag;
			Name = name;
			fragment = frag;
		}
	}
}
