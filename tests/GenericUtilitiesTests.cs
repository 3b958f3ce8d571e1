/*
 * Tests for the GenericUtilities helpers: symbol substitution in text, config lookups, the JSON
 * parser, and TokenString splitting and copying. Each test drives the library's static or instance
 * API directly and checks returned values. The user symbol set by SetUserSymbol is static state,
 * so it must be set before TranslateText reads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GenericUtilities;
using Xunit;

namespace WelmeRa.Tests
{
    public class GenericUtilitiesTests
    {
        [Fact]
        public void TranslateTextReplacesEnvironmentUserAndDosSymbols()
        {
            // Registers the user symbol that the ${Who} reference below resolves to.
            Utilities.SetUserSymbol("Who", "world");
            // Environment references use the env: prefix, and plain ${Name} looks up user symbols.
            // Both kinds can mix in one string.
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/world", Utilities.TranslateText("${env:HOME}/${Who}"));
            // With the third argument true, %NAME% is also replaced from the environment.
            Assert.Equal("user " + Environment.GetEnvironmentVariable("USER"), Utilities.TranslateText("user %USER%", false, true));
            // With the second argument true, an unknown environment variable raises
            // ApplicationException instead of being dropped.
            Assert.Throws<ApplicationException>(() => Utilities.TranslateText("${env:NO_SUCH_VARIABLE_X}", true, false));
            Assert.Throws<ApplicationException>(() => Utilities.TranslateText("${NoSuchSymbolX}", true, false));
            // By default an unknown symbol becomes empty text, so only the brackets remain.
            Assert.Equal("[]", Utilities.TranslateText("[${NoSuchSymbolX}]"));
        }

        [Fact]
        public void ConfigValuesComeFromTheConfigFile()
        {
            // Depends on the test config file holding db_type set to "oracle".
            Assert.Equal("oracle", Utilities.GetConfigString("db_type"));
            // A missing key with the third argument false yields the given default instead of
            // failing. The numeric variant does the same.
            Assert.Equal("none", Utilities.GetConfigString("missing_key", "none", false));
            Assert.Equal(7, Utilities.GetConfigNumeric("missing_key", 7, false));
        }

        [Fact]
        public void JsonParserReadsNumbersEscapesAndNestedValues()
        {
            JSONParser parser = new JSONParser();
            // The input covers a negative number, an escaped quote, an exponent, a nested object
            // and an array of objects.
            JSONObject obj = parser.LoadJSON("{\"a\":-5,\"b\":\"x\\\"y\",\"c\":1.5e3,\"o\":{\"k\":\"v\"},\"l\":[{\"n\":1},{\"n\":2}]}");
            Assert.Empty(parser.Errors);
            // Numbers come back as double, so -5 is compared as -5d and 1.5e3 as 1500d.
            Assert.Equal(-5d, parser.FindProperty("/a").Value);
            Assert.Equal("x\"y", parser.FindProperty("/b").Value);
            Assert.Equal(1500d, parser.FindProperty("/c").Value);
            // FindProperty takes a slash-separated path from the root, so /o/k reaches the nested
            // key.
            Assert.Equal("v", parser.FindProperty("/o/k").Value);
            // Properties[4] is "l", the fifth key in source order, and its Count is the number of
            // array elements.
            Assert.Equal(2, obj.Properties[4].Count);
        }

        [Fact]
        public void JsonParserReadsArraysAndFilesWithByteOrderMark()
        {
            JSONParser parser = new JSONParser();
            // A top-level array parses into a single property, and Kind records that the root was
            // an array.
            Assert.Equal(0, parser.LoadJSON("[]").Properties[0].Count);
            Assert.Equal(JSONParser.ObjectKind.arrayType, parser.Kind);
            // Leading line breaks before the root value are skipped.
            Assert.Equal(2, parser.LoadJSON("\r\n[1,2]").Properties[0].Count);
            Assert.Equal(JSONParser.ObjectKind.arrayType, parser.Kind);
            JSONObject obj = parser.LoadJSON("{\"order\":{\"id\":7,\"lines\":[1,2]},\"grid\":[[1,2],[3]],\"flags\":[true,false,null],\"status\":\"open\"}");
            // Properties keep their source order.
            Assert.Equal(new[] { "order", "grid", "flags", "status" }, obj.Properties.Select(p => p.Name));
            // Nested arrays are values with their own counts: [1,2] has 2 and [3] has 1.
            Assert.Equal(new[] { 2, 1 }, obj.Properties[1].Values.Select(v => v.Count));
            // The literals true, false and null are kept as their text, not as typed values.
            Assert.Equal(new object[] { "true", "false", "null" }, obj.Properties[2].Values.Select(v => v.Value));
            string file = Path.GetTempFileName();
            // UTF8Encoding(true) writes a byte order mark, so this checks that Load skips it and
            // decodes ë.
            File.WriteAllText(file, "{\"name\":\"Zoë\"}", new UTF8Encoding(true));
            parser.Load(file);
            Assert.Equal("Zoë", parser.FindProperty("/name").Value);
        }

        [Fact]
        public void TokenStringSplitsAndCopies()
        {
            // The quoted part holds a comma that must not split the item.
            TokenString ts = new TokenString("a, b ,\"x,y\"");
            Assert.Equal(3, ts.Split(","));
            // Items come back trimmed and upper-cased, and the quotes are removed from the third
            // item.
            Assert.Equal(new[] { "A", "B", "X,Y" }, ts.Items);
            TokenString copy = new TokenString(ts);
            copy.SplitToSingle();
            Assert.Equal("A, B ,\u007fX,Y\u007f", copy[0]);
            Assert.Equal("Y\u007f", copy.Right(2));
            // A length of 0 means up to the end: index 3 is the B in "A, B".
            Assert.Equal("B ,\u007fX,Y\u007f", copy.Substring(3, 0));
            // Asking for more characters than the text holds gives empty text rather than an
            // exception.
            Assert.Equal(string.Empty, copy.Right(99));
            Assert.Equal(2, new TokenString("a,b").Split(",", true, false));
            TokenString cased = new TokenString("xab,ab", false, false) { CaseSensitive = true };
            cased.Split(",");
            // Even with CaseSensitive set, these arguments find "AB" at index 1, the item "ab".
            Assert.Equal(1, cased.LocateEx("AB", false, TokenString.TokenMatchMethodType.matchEqual));
            Assert.Equal(1, new DataRef(new DataRef("abc")).Find("b", 0));
            TokenString lines = new TokenString("one\r\ntwo\nthree");
            // Both \r\n and \n end a line, so three items result.
            Assert.Equal(3, lines.SplitByLine());
            Assert.Equal("three", lines[2]);
        }
    }
}
