/*
 * Pairs a ProgressInfo with a flag saying whether the reporter is still alive.
 */
namespace Jaltavan.Core
{
	public class ProgressUpdateArgument
	{
		public readonly ProgressInfo Info;

		public readonly bool IsAlive;

		
		public ProgressUpdateArgument(bool isAlive, ProgressInfo info)
		{
			IsAlive = isAlive;
			Info = info;
		}
	}
}
