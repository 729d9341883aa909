namespace Jaltavan.Core
{
	/// <summary>
	/// How a solution file is encrypted when saved: not at all, with the program's own key, or
	/// with a key the user types.
	/// </summary>
	public enum EncryptionMode
	{
		NoEncryption,
		IntegratedKey,
		UserKey
	}
}
