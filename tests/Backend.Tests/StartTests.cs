using Xunit;

namespace ZALRELIN.Tests
{
	public class StartTests
	{
		[Fact]
		public void UnknownCommandExitsNonZero()
		{
			// An unknown command must return a non-zero code instead of throwing.
			Assert.NotEqual(0, Program.Main(new[] { "no-such-command", "." }));
		}
	}
}
