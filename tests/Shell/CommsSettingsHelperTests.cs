using System;
using Elrivia.OptiToolsStudio.Comms_Setting;
using Xunit;

namespace Tests.Shell
{
    public class CommsSettingsHelperTests
    {
        // The fifth character from the end of the stick's full name tells whether it asks for a PIN:
        // an odd character code means pairing is required.
        [Fact]
        public void PairingIsRequiredWhenTheFifthCharacterFromTheEndIsOdd()
        {
            Assert.True(CommsSettingsHelper.IsPairingRequired("Stick 12345"));
            Assert.False(CommsSettingsHelper.IsPairingRequired("Stick 22345"));
        }

        [Fact]
        public void NameShorterThanFiveCharactersThrows()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => CommsSettingsHelper.IsPairingRequired("1234"));
        }
    }
}
