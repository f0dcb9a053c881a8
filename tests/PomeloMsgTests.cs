/*
 * Checks that a request built from a message type pairs its route's parameter names with the given
 * arguments in order, and that a wrong argument count throws.
 */
using System;
using Xunit;

namespace Shearing.Tests
{
    // Every request pairs its route's parameter names with the arguments by position.
    public class PomeloMsgTests
    {
        [Fact]
        public void PairsNamesWithArgumentsByPosition()
        {
            var msg = new PomeloMsg(MessageType.LOGIN, "Test_1", "secret");
            Assert.Equal("connector.userHandler.login", msg.GetMethodName());
            Assert.Equal("Test_1", msg.GetParams()["account"]);
            Assert.Equal("secret", msg.GetParams()["password"]);
        }

        [Fact]
        public void ThrowsWhenTheArgumentCountDiffers()
        {
            // Assert.Throws matches the exact type, so the constructor must throw a plain
            // Exception for the missing password.
            Assert.Throws<Exception>(() => new PomeloMsg(MessageType.LOGIN, "Test_1"));
        }
    }
}
