namespace Jaltavan.Plugins.PostProcess {

	/// <summary>
	/// The kind of a documented member; the char value is the prefix of the member's name in the
	/// documentation file ("T:", "M:", "P:").
	/// </summary>
	internal enum MemberType : ushort {
		Type = 'T',
		Method = 'M',
		Property = 'P'
	}
}
