using System;
using GenericUtilities;
using Xunit;

namespace WelmeRa.Tests
{
    public class GenericUtilitiesTests
    {
        [Fact]
        public void TranslateTextReplacesEnvironmentAndUserSymbols()
        {
            Utilities.SetUserSymbol("Who", "world");
            string text = Utilities.TranslateText("${env:HOME}/${Who}");
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/world", text);
        }
    }
}
