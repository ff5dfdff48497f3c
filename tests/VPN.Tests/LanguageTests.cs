/*
 * Loads each offered language's XAML string dictionary from the Languages folder beside the test
 * binary and checks that its sorted x:Key set equals the English one.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VPN.common;
using Xunit;

namespace VPN.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void EveryOfferedLanguageHasADictionaryWithTheEnglishKeys()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            string[] Keys(string code) => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Languages", "Strings." + code + ".xaml"))
                .Root.Elements().Select(e => (string)e.Attribute(x + "Key")).OrderBy(k => k).ToArray();

            string[] english = Keys("en");
            // English has exactly 29 keys, so a new key means raising this count.
            Assert.Equal(29, english.Length);
            foreach (string code in LanguageHelper.Instance().GetLanguageList().Keys)
            {
                Assert.Equal(english, Keys(code));
            }
        }
    }
}
