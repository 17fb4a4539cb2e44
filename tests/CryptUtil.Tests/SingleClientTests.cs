/*
 * Checks that a SingleClient reports existingClient while an earlier instance of the same name
 * holds it, and stops doing so only after that first holder calls releaseMutex.
 */
using System;
using CryptUtil;
using Xunit;

namespace CryptUtil.Tests
{
    public class SingleClientTests
    {
        [Fact]
        public void SecondClientOfANameIsExistingUntilTheFirstReleases()
        {
            string name = "SingleClientTest" + Guid.NewGuid().ToString("N");
            var first = new SingleClient(name);
            var second = new SingleClient(name);
            var otherProgram = new SingleClient(name + "Other");

            Assert.False(first.existingClient);
            Assert.True(second.existingClient);
            Assert.False(otherProgram.existingClient);

            // The second instance never held the name, so releasing it leaves the first still
            // holding it.
            second.releaseMutex();
            Assert.True(new SingleClient(name).existingClient);

            first.releaseMutex();
            Assert.False(new SingleClient(name).existingClient);
        }
    }
}
